/*
 * Code-behind whose only work is loading the control's XAML markup.
 */
using System.Windows.Controls;

namespace UltraStation.Views.Dialogs
{
    public partial class ConfirmDialog : UserControl
    {
        public ConfirmDialog()
        {
            InitializeComponent();
        }
    }
}
