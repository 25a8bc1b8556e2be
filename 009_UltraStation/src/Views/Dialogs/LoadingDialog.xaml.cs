/*
 * Code-behind with no behaviour of its own beyond InitializeComponent.
 */
using System.Windows.Controls;

namespace UltraStation.Views.Dialogs
{
    public partial class LoadingDialog : UserControl
    {
        public LoadingDialog()
        {
            InitializeComponent();
        }
    }
}
