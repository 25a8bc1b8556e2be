/*
 * A WPF binding converter between OxyPlot colours and WPF brushes that goes through each colour's
 * text form. OxyColor.ToString is parsed by the WPF ColorConverter, and Brush.ToString is parsed
 * by OxyColor.Parse. Wrong-typed input or any exception yields a transparent brush or
 * OxyColors.Automatic instead of throwing.
 */
using OxyPlot;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace UltraStation.Converters
{
    /// <summary>
    /// OxyColor 颜色转换为Brush
    /// </summary>
    [ValueConversion(typeof(OxyColor), typeof(Brush))]
    public class OxyColorToBrushConverter : IValueConverter
    {
        /// <summary>
        /// 从OxyColor转换到Brush
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The exact type check accepts only a boxed OxyColor; any other object, including
                // null, gives a transparent brush.
                if (value == null || value.GetType() != typeof(OxyColor))
                {
                    return new SolidColorBrush(Colors.Transparent);
                }

                // A new SolidColorBrush is built on every call.
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString(((OxyColor)value).ToString()));
            }
            catch
            {
                return new SolidColorBrush(Colors.Transparent);
            }
        }

        /// <summary>
        /// 从Brush转换到OxyColor
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (!(value is Brush))
                {
                    return OxyColors.Automatic;
                }

                // Only brushes whose text form OxyColor.Parse accepts convert. A failed parse ends
                // in the catch below.
                return OxyColor.Parse(((Brush)value).ToString());
            }
            catch
            {
                return OxyColors.Automatic;
            }
        }
    }
}
