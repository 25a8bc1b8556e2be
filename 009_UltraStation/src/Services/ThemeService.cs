/*
 * Switches color themes and image sets by swapping merged resource dictionaries on the
 * application, then tells each window's ViewModelBase to reload. ThemesInit and ImageInit each
 * pick a black or white dictionary, add it if it is absent, remove the opposite one and trigger
 * the matching reload. GetLanguageString reads any resource key as text from the merged resources.
 */
using System.Windows;
using UltraStation.ViewModels.Base;

namespace UltraStation.Services
{
    public class ThemeService
    {
        /// <summary>
        /// Pack URIs into the UltraStation assembly's resources; these strings are compared against
        /// each merged dictionary's Source.
        /// </summary>
        private static readonly string _themesBlackPath = "pack://Application:,,,/UltraStation;component/Resources/Themes/black/BlackColorSources.xaml";
        private static readonly string _themesWhitePath = "pack://Application:,,,/UltraStation;component/Resources/Themes/white/WhiteColorSources.xaml";
        private static readonly string _themesGeneralPath = "pack://Application:,,,/UltraStation;component/Resources/Themes/general/GeneralColorSources.xaml";

        private static readonly string _blackImagesPath = "pack://Application:,,,/UltraStation;component/Resources/Images/black/ImageSources.xaml";
        private static readonly string _whiteImagesPath = "pack://Application:,,,/UltraStation;component/Resources/Images/white/ImageSources.xaml";
        private static readonly string _generalImagesPath = "pack://Application:,,,/UltraStation;component/Resources/Images/black/ImageSources.xaml";
        private static volatile ThemeService _instance = null;

        /// <summary>
        /// Lazily created shared instance with no mutable state beyond the static path constants.
        /// </summary>
        public static ThemeService GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ThemeService();
            }

            return _instance;
        }

        /// <summary>
        /// GetLanguageString
        /// </summary>
        /// <param name="themeKey">The key in resource.</param>
        public string GetLanguageString(string themeKey, string defRes = "")
        {
            // Uses the same lookup as LanguageService: an empty key, or a missing or null
            // resource, returns defRes; otherwise the resource's ToString() is returned.
            if (string.IsNullOrEmpty(themeKey))
            {
                return defRes;
            }

            if (Application.Current.Resources.Contains(themeKey) && Application.Current.Resources[themeKey] != null)
            {
                return Application.Current.Resources[themeKey].ToString();
            }
            return defRes;
        }

        /// <summary>
        /// ThemesInit
        /// </summary>
        /// <param name="themesType">The type of themes: 多彩色，黑色，白色</param>
        public void ThemesInit(string themesType)
        {
            // Creates the application resource dictionary if none exists, so the merged-dictionary
            // work below has a target.
            if (Application.Current.Resources == null)
            {
                Application.Current.Resources = new ResourceDictionary();
            }
            string targetThemesPath = _themesBlackPath;
            
            string removePath = _themesWhitePath;
            // Only the exact string "white" selects the white theme; every other value, including
            // other theme names, loads black and unloads white.
            if ("white".Equals(themesType))
            {
                targetThemesPath = _themesWhitePath;
                removePath = _themesBlackPath;
            }
            // The case-insensitive Source comparison stops repeated calls from merging the same
            // theme dictionary twice.
            var found = Application.Current.Resources.MergedDictionaries.FirstOrDefault(s => null != s.Source && s.Source.OriginalString.ToLower().Equals(targetThemesPath.ToLower()));
            if (found == null)
            {
                ResourceDictionary resourceDictionary = new ResourceDictionary();
                resourceDictionary.Source = new Uri(targetThemesPath);
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            }
            foreach (var item in Application.Current.Resources.MergedDictionaries)
            {
                // Removes only the first dictionary whose Source matches; break ends the loop
                // before the changed collection is enumerated again.
                if (removePath.ToLower().Equals(item.Source.OriginalString.ToLower()))
                {
                    Application.Current.Resources.MergedDictionaries.Remove(item);
                    break;
                }
            }
            // Each window whose DataContext is a ViewModelBase reloads its color resources; other
            // windows are left alone.
            foreach (Window item in Application.Current.Windows)
            {
                if (item != null)
                {
                    ViewModelBase viewModel = item.DataContext as ViewModelBase;
                    if (viewModel != null)
                    {
                        viewModel.ReloadThemeColorSource();
                    }
                }
            }
        }

        /// <summary>
        /// ImageInit
        /// </summary>
        /// <param name="themesType">The type of themes: 多彩色，黑色，白色</param>
        public void ImageInit(string themesType)
        {
            // Repeats the ThemesInit steps with the image dictionaries and calls
            // ReloadThemeImageSource instead.
            if (Application.Current.Resources == null)
            {
                Application.Current.Resources = new ResourceDictionary();
            }
            string targetImagesPath = _blackImagesPath;

            string removePath = _whiteImagesPath;
            // "white" picks the white images and removes black; any other value picks black and
            // removes white.
            if ("white".Equals(themesType))
            {
                targetImagesPath = _whiteImagesPath;
                removePath = _blackImagesPath;
            }
            var found = Application.Current.Resources.MergedDictionaries.FirstOrDefault(s => null != s.Source && s.Source.OriginalString.ToLower().Equals(targetImagesPath.ToLower()));
            if (found == null)
            {
                ResourceDictionary resourceDictionary = new ResourceDictionary();
                resourceDictionary.Source = new Uri(targetImagesPath);
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            }
            // Uses the same first-match removal as ThemesInit, stopping as soon as the collection
            // changes.
            foreach (var item in Application.Current.Resources.MergedDictionaries)
            {
                if (removePath.ToLower().Equals(item.Source.OriginalString.ToLower()))
                {
                    Application.Current.Resources.MergedDictionaries.Remove(item);
                    break;
                }
            }
            // Only image resources are reloaded here, and ThemesInit touches no images, so a full
            // theme switch calls both methods.
            foreach (Window item in Application.Current.Windows)
            {
                if (item != null)
                {
                    ViewModelBase viewModel = item.DataContext as ViewModelBase;
                    if (viewModel != null)
                    {
                        viewModel.ReloadThemeImageSource();
                    }
                }
            }
        }
    }
}
