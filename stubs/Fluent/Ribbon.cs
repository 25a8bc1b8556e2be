// Stand-in for Fluent.Ribbon's Ribbon, RibbonTabItem and RibbonGroupBox as plain WPF controls:
// the ribbon is a tab control whose menu (the backstage) is its first tab.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Fluent
{
    public class Ribbon : TabControl
    {
        public static readonly DependencyProperty MenuProperty = DependencyProperty.Register(nameof(Menu), typeof(FrameworkElement), typeof(Ribbon), new PropertyMetadata(null, OnMenuChanged));

        public FrameworkElement Menu
        {
            get { return (FrameworkElement)GetValue(MenuProperty); }
            set { SetValue(MenuProperty, value); }
        }

        private static void OnMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ItemCollection items = ((Ribbon)d).Items;
            if (e.OldValue != null)
            {
                items.Remove(e.OldValue);
            }
            if (e.NewValue != null)
            {
                items.Insert(0, e.NewValue);
            }
        }

        /// <summary>
        /// The first ribbon tab, not the menu, is shown at start, unless the backstage is open.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            if (this.Menu != null && this.Items.Count > 1 && !(this.Menu is Backstage backstage && backstage.IsOpen))
            {
                this.SelectedIndex = 1;
            }
        }
    }

    [ContentProperty(nameof(Groups))]
    public class RibbonTabItem : TabItem
    {
        private readonly StackPanel _groups = new StackPanel { Orientation = Orientation.Horizontal };

        public RibbonTabItem()
        {
            this.Content = _groups;
        }

        public UIElementCollection Groups => _groups.Children;
    }

    [ContentProperty(nameof(Items))]
    public class RibbonGroupBox : GroupBox
    {
        private readonly StackPanel _items = new StackPanel { Orientation = Orientation.Horizontal };

        public RibbonGroupBox()
        {
            this.Content = _items;
        }

        public UIElementCollection Items => _items.Children;
    }
}
