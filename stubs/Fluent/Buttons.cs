// Stand-in for Fluent.Ribbon's Button and ToggleButton as plain WPF buttons. The button shows its
// header as its content.
using System.Windows;
using System.Windows.Data;

namespace Fluent
{
    public class Button : System.Windows.Controls.Button
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(object), typeof(Button));

        public Button()
        {
            // Header shows only through this Content binding; Fluent.Ribbon's button draws Header
            // and icon through its template.
            this.SetBinding(ContentProperty, new Binding(nameof(Header)) { Source = this });
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
    }

    public class ToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(object), typeof(ToggleButton));

        public ToggleButton()
        {
            this.SetBinding(ContentProperty, new Binding(nameof(Header)) { Source = this });
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
    }
}
