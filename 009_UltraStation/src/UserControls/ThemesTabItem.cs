/*
 * Gives a WPF TabItem a string Themes dependency property whose default is read from
 * AppSettings.Default.Themes_type once, at registration, not on each use.
 */
using Fluent;
using System.Runtime.CompilerServices;
using System.Windows;

namespace UltraStation.UserControls
{
    public class ThemesTabItem : System.Windows.Controls.TabItem
    {
        public string Themes
        {
            get { return (string)GetValue(ThemesProperty); }
            set { SetValue(ThemesProperty, value); }
        }

        public static DependencyProperty ThemesProperty = DependencyProperty.Register(nameof(Themes), typeof(string), typeof(ThemesTabItem), new PropertyMetadata(AppSettings.Default.Themes_type));
    }
}
