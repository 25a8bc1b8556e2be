/*
 * Code-behind whose only work is building the control from XAML.
 */
using System.Windows.Controls;

namespace UltraStation.Views.Dialogs
{
    public partial class Settings : UserControl
    {
        public Settings()
        {
            InitializeComponent();
        }
    }
}
