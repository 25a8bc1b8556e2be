/*
 * Supplies one-way WPF value converters. One turns a bound height into a corner radius. Two turn a
 * nullable checked flag into Visible or Hidden, with opposite mappings.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace UltraStation.UserControls
{
    /// <summary>
    /// Halves the bound height so the corners are fully round: a height of 40 gives 20, 12.5 gives
    /// 6.25. An unset (NaN) height gives 0.
    /// </summary>
    public class HeightCornerRadiusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A boxed number or numeric string is read with the binding culture; a null value
            // converts to 0 and so yields a radius of 0.
            double height = System.Convert.ToDouble(value, culture);
            return double.IsNaN(height) ? 0 : 0.5 * height;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// True gives Hidden; false or null gives Visible, so the target shows only while unchecked.
    /// </summary>
    public class CheckedToVisbilityConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) { return Visibility.Visible; }
            return ((bool)value) ? Visibility.Hidden : Visibility.Visible;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// True or null gives Visible and false gives Hidden; a value that is not a bool makes the cast
    /// throw.
    /// </summary>
    public class CheckedToHidenConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) { return Visibility.Visible; }
            return ((bool)value == true) ? Visibility.Visible : Visibility.Hidden;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
