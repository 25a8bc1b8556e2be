using BrileLix.Commom.Utils;
using System.IO;

namespace UltraStation.Properties
{
    /// <summary>
    /// User settings kept between runs in AppSettings.json under the user's application-data
    /// folder. Default is read from that file on first use; Save writes it back.
    /// </summary>
    public class AppSettings
    {
        private static readonly string _settingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UltraStation", "AppSettings.json");
        private static AppSettings _default;

        public static AppSettings Default
        {
            get
            {
                if (_default == null)
                {
                    _default = Load();
                }
                return _default;
            }
        }

        /// <summary>
        /// "zh-cn" or "en-us".
        /// </summary>
        public string Language_Type { get; set; } = "zh-cn";

        /// <summary>
        /// "black" or "white".
        /// </summary>
        public string Themes_type { get; set; } = "black";

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_settingsPath));
            JsonFileUtil.GetInstance().WriteJson(_settingsPath, this);
        }

        private static AppSettings Load()
        {
            // A missing or unreadable file gives the defaults.
            try
            {
                if (File.Exists(_settingsPath))
                {
                    return JsonFileUtil.GetInstance().ReadJson<AppSettings>(_settingsPath) ?? new AppSettings();
                }
            }
            catch (Exception)
            {
            }
            return new AppSettings();
        }
    }
}
