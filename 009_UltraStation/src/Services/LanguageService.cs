/*
 * Switches the application's UI language by swapping merged resource dictionaries, and reads
 * localized strings from the merged resources. LanguageInit adds the chosen language dictionary,
 * removes the other one, then asks every window's ViewModelBase to reload its language source.
 * GetLanguageString resolves keys against whatever dictionaries are merged at that moment.
 */
using System.Windows;
using System.Windows.Controls;
using UltraStation.ViewModels.Base;

namespace UltraStation.Services
{
    public class LanguageService
    {
        private static readonly string _languageCNPATH = "pack://Application:,,,/UltraStation;component/Resources/Languages/zh-cn.xaml";
        private static readonly string _languageENPATH = "pack://Application:,,,/UltraStation;component/Resources/Languages/en-us.xaml";
        private static volatile LanguageService _instance = null;

        /// <summary>
        /// Lazily created shared instance; the service holds no state of its own besides the path
        /// constants.
        /// </summary>
        public static LanguageService GetInstance()
        {
            if (_instance == null)
            {
                _instance = new LanguageService();
            }

            return _instance;
        }

        /// <summary>
        /// GetLanguageString
        /// </summary>
        /// <param name="languageKey">The key in resource.</param>
        public string GetLanguageString(string languageKey, string defRes = "")
        {
            if (string.IsNullOrEmpty(languageKey))
            {
                return defRes;
            }

            // Looks the key up through Application.Current.Resources, merged dictionaries
            // included, and returns its ToString(); a missing or null resource gives defRes.
            if (Application.Current.Resources.Contains(languageKey) && Application.Current.Resources[languageKey] != null)
            {
                return Application.Current.Resources[languageKey].ToString();
            }
            return defRes;
        }

        /// <summary>
        /// LanguageInit
        /// </summary>
        /// <param name="languageType">The type of language: zh-cn,en-us.</param>
        public void LanguageInit(string languageType)
        {
            if (Application.Current.Resources == null)
            {
                Application.Current.Resources = new ResourceDictionary();
            }
            string targetLanguagePath = _languageCNPATH;
            string removePath = _languageENPATH;
            // Only the exact lowercase "en-us" selects English; any other value, null included,
            // loads Chinese.
            if ("en-us".Equals(languageType))
            {
                targetLanguagePath = _languageENPATH;
                removePath = _languageCNPATH;
            }
            // Source paths are compared case-insensitively, so a dictionary that is already merged
            // is not added twice.
            var found = Application.Current.Resources.MergedDictionaries.FirstOrDefault(s => null != s.Source && s.Source.OriginalString.ToLower().Equals(targetLanguagePath.ToLower()));
            if (found == null)
            {
                ResourceDictionary resourceDictionary = new ResourceDictionary();
                resourceDictionary.Source = new Uri(targetLanguagePath);
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            }
            foreach (var item in Application.Current.Resources.MergedDictionaries)
            {
                if (removePath.ToLower().Equals(item.Source.OriginalString.ToLower()))
                {
                    // Stops after the first removal because the loop walks the collection it is
                    // changing.
                    Application.Current.Resources.MergedDictionaries.Remove(item);
                    break;
                }
            }
            // Windows whose DataContext is not a ViewModelBase are skipped.
            foreach (Window item in Application.Current.Windows)
            {
                if (item != null)
                {
                    ViewModelBase viewModel = item.DataContext as ViewModelBase;
                    if (viewModel != null)
                    {
                        viewModel.ReloadLanguageSource();
                    }
                }
            }
        }
    }
}
