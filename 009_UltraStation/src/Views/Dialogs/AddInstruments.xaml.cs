/*
 * Code-behind with no logic; the constructor just loads the XAML markup.
 */
using System.Windows.Controls;

namespace UltraStation.Views.Dialogs
{
    public partial class AddInstruments : UserControl
    {
        public AddInstruments()
        {
            InitializeComponent();
        }
    }
}
