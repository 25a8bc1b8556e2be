/*
 * Code-behind that only loads the XAML-defined layout in its constructor.
 */
using System.Windows.Controls;

namespace UltraStation.Views.Dialogs
{
    public partial class FormulaEditor : UserControl
    {
        public FormulaEditor()
        {
            InitializeComponent();
        }
    }
}
