/*
 * Lets the user pick a language and a theme, starting from the saved AppSettings values. On OK it
 * saves both and then reapplies them through LanguageService and ThemeService; any other result
 * closes without touching the settings.
 */
using Prism.Services.Dialogs;
using UltraStation.Services;
using UltraStation.ViewModels.Base;

namespace UltraStation.ViewModels
{
    /// <summary>
    /// "Settings": language and theme. OK saves them to AppSettings and applies them at once.
    /// </summary>
    public class SettingsViewModel : DialogViewModelBase
    {
        /// <summary>
        /// The choices the view offers for the two pickers.
        /// </summary>
        public List<string> Languages { get; } = new List<string>() { "zh-cn", "en-us" };

        public List<string> Themes { get; } = new List<string>() { "black", "white" };

        /// <summary>
        /// Read once, when the view model is created, so the dialog opens on the currently saved
        /// language.
        /// </summary>
        private string _languageType = AppSettings.Default.Language_Type;
        public string LanguageType
        {
            get { return _languageType; }
            set { SetProperty(ref _languageType, value); }
        }

        private string _themesType = AppSettings.Default.Themes_type;
        public string ThemesType
        {
            get { return _themesType; }
            set { SetProperty(ref _themesType, value); }
        }

        protected override void Close(ButtonResult result)
        {
            // Cancel and other results skip this block, so choices made in the dialog are dropped.
            if (result == ButtonResult.OK)
            {
                AppSettings.Default.Language_Type = LanguageType;
                AppSettings.Default.Themes_type = ThemesType;
                AppSettings.Default.Save();
                // Reapplies the language, then the theme and its images, using the newly chosen
                // values.
                LanguageService.GetInstance().LanguageInit(LanguageType);
                ThemeService.GetInstance().ThemesInit(ThemesType);
                ThemeService.GetInstance().ImageInit(ThemesType);
            }
            // Closes in every case, after the save on OK.
            base.Close(result);
        }
    }
}
