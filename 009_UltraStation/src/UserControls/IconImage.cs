/*
 * A content control with two bindable string properties: a theme type defaulting to the saved
 * theme setting and an image source defaulting to empty; the class adds no logic of its own.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using UltraStation.Properties;

namespace UltraStation.UserControls
{
    public class IconImage : ContentControl
    {
        /// <summary>
        /// The setting is read once, when the static field initialises.
        /// </summary>
        public static DependencyProperty ThemesProperty = DependencyProperty.Register(nameof(Themes), typeof(string), typeof(IconImage), new PropertyMetadata(AppSettings.Default.Themes_type));
        public string Themes
        {
            get { return (string)GetValue(ThemesProperty); }
            set { SetValue(ThemesProperty, value); }
        }
        public static DependencyProperty ImageSourceProperty = DependencyProperty.Register(nameof(ImageSource), typeof(string), typeof(IconImage), new PropertyMetadata(String.Empty));
        public string ImageSource
        {
            get { return (string)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }
    }
}
