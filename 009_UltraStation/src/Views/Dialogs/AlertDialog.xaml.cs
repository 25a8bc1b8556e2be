/*
 * Code-behind that does nothing beyond building its content from XAML.
 */
using System.Windows.Controls;

namespace UltraStation.Views.Dialogs
{
    public partial class AlertDialog : UserControl
    {
        public AlertDialog()
        {
            InitializeComponent();
        }
    }
}
