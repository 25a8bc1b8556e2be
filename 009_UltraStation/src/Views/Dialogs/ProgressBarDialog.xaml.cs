/*
 * Code-behind whose constructor only loads the control's XAML content.
 */
using System.Windows.Controls;

namespace UltraStation.Views.Dialogs
{
    public partial class ProgressBarDialog : UserControl
    {
        public ProgressBarDialog()
        {
            InitializeComponent();
        }
    }
}
