/*
 * Code-behind that just builds the control from its XAML markup.
 */
using System.Windows.Controls;

namespace UltraStation.Views.Dialogs
{
    public partial class MathOperation : UserControl
    {
        public MathOperation()
        {
            InitializeComponent();
        }
    }
}
