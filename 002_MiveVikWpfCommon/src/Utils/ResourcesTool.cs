/*
 * Looks up string values in the WPF application's resource dictionary through one lazily created
 * shared instance, returning a caller-supplied default when the key is empty or missing.
 */
using System.Windows;//读取资源类

namespace MiveVik.WpfCommon.Utils
{
    public class ResourcesTool
    {
        /// <summary>
        /// Created on the first GetInstance call and reused on later calls.
        /// </summary>
        private static volatile ResourcesTool _instance;
        
        public static ResourcesTool GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ResourcesTool();
            }

            return _instance;
        }

        public string GetResourcesString(string resourcesKey, string defRes = "")
        {
            if (string.IsNullOrEmpty(resourcesKey))
            {
                return defRes;
            }

            // A missing key or a null value gives defRes; any other resource object is returned
            // through ToString. Application.Current must exist when this runs.
            if (Application.Current.Resources.Contains(resourcesKey) && Application.Current.Resources[resourcesKey] != null)
            {
                return Application.Current.Resources[resourcesKey].ToString();
            }
            else
            {
                return defRes;
            }
        }
    }
}
