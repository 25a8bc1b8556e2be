/*
 * Code-behind with no behaviour beyond loading its XAML layout.
 */
using System.Windows.Controls;

namespace UltraStation.Views.Dialogs
{
    public partial class StandardWave : UserControl
    {
        public StandardWave()
        {
            InitializeComponent();
        }
    }
}
