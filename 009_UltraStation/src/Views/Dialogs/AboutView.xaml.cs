/*
 * Code-behind that only builds the control from its XAML markup.
 */
using System.Windows.Controls;

namespace UltraStation.Views.Dialogs
{
    public partial class AboutView : UserControl
    {
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
