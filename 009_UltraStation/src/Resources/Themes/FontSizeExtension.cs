/*
 * XAML markup extension that returns Size unchanged; FontSizeConverter lets XAML write the size
 * with units such as 12pt.
 */
using System.Windows.Markup;

namespace UltraStation.Resources.Themes
{
    public class FontSizeExtension : MarkupExtension
    {
        [System.ComponentModel.TypeConverter(typeof(System.Windows.FontSizeConverter))]
        public double Size { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider) => Size;
    }
}
