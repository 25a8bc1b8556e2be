// Stand-in for Fluent.Ribbon's Backstage, BackstageTabControl and BackstageTabItem as plain WPF
// controls: the backstage is the ribbon's "File" tab, holding a tab control with its tabs on the left.
using System.Windows.Controls;

namespace Fluent
{
    public class Backstage : TabItem
    {
        public Backstage()
        {
            this.Header = "File";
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
