/*
 * Code-behind with no logic; all content comes from the XAML markup.
 */
using System.Windows.Controls;

namespace UltraStation.Views.Dialogs
{
    public partial class SaveFileDialog : UserControl
    {
        public SaveFileDialog()
        {
            InitializeComponent();
        }
    }
}
