/*
 * Code-behind that does nothing but load its XAML-defined content.
 */
using System.Windows.Controls;

namespace UltraStation.Views.Dialogs
{
    public partial class SaveHeaderCheck : UserControl
    {
        public SaveHeaderCheck()
        {
            InitializeComponent();
        }
    }
}
