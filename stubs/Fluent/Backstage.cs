// Stand-in for Fluent.Ribbon's Backstage, BackstageTabControl and BackstageTabItem as plain WPF
// controls: the backstage is the ribbon's "File" tab, holding a tab control with its tabs on the left.
using System.Windows;
using System.Windows.Controls;

namespace Fluent
{
    public class Backstage : TabItem
    {
        /// <summary>
        /// Open means shown: opening selects the backstage, closing goes back to the first ribbon
        /// tab, and the user's choice of tab opens or closes it.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(Backstage),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        public Backstage()
        {
            this.Header = "File";
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var backstage = (Backstage)d;
            if ((bool)e.NewValue)
            {
                backstage.IsSelected = true;
            }
            else if (backstage.IsSelected && backstage.Parent is Ribbon ribbon && ribbon.Items.Count > 1)
            {
                ribbon.SelectedIndex = 1;
            }
        }

        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
            this.IsOpen = true;
        }

        protected override void OnUnselected(RoutedEventArgs e)
        {
            base.OnUnselected(e);
            this.IsOpen = false;
        }
    }

    public class BackstageTabControl : TabControl
    {
        public BackstageTabControl()
        {
            this.TabStripPlacement = Dock.Left;
        }
    }

    public class BackstageTabItem : TabItem
    {
    }
}
