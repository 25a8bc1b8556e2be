namespace BrileLix.WaveServiceSimple {
    /// <summary>
    ///   A strongly-typed resource class, for looking up the localized strings of Resource.resx.
    /// </summary>
    internal class Resource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resource() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BrileLix.WaveServiceSimple.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Amplitude_Get_Failed_cn {
            get {
                return ResourceManager.GetString("Amplitude_Get_Failed_cn", resourceCulture);
            }
        }
        
        internal static string Amplitude_Get_Failed_en {
            get {
                return ResourceManager.GetString("Amplitude_Get_Failed_en", resourceCulture);
            }
        }
        
        internal static string Offset_Get_Failed_cn {
            get {
                return ResourceManager.GetString("Offset_Get_Failed_cn", resourceCulture);
            }
        }
        
        internal static string Offset_Get_Failed_en {
            get {
                return ResourceManager.GetString("Offset_Get_Failed_en", resourceCulture);
            }
        }
        
        internal static string Period_Get_Failed_cn {
            get {
                return ResourceManager.GetString("Period_Get_Failed_cn", resourceCulture);
            }
        }
        
        internal static string Period_Get_Failed_en {
            get {
                return ResourceManager.GetString("Period_Get_Failed_en", resourceCulture);
            }
        }
        
        internal static string Phase_Get_Failed_cn {
            get {
                return ResourceManager.GetString("Phase_Get_Failed_cn", resourceCulture);
            }
        }
        
        internal static string Phase_Get_Failed_en {
            get {
                return ResourceManager.GetString("Phase_Get_Failed_en", resourceCulture);
            }
        }
        
        internal static string Phase_Invalid_cn {
            get {
                return ResourceManager.GetString("Phase_Invalid_cn", resourceCulture);
            }
        }
        
        internal static string Phase_Invalid_en {
            get {
                return ResourceManager.GetString("Phase_Invalid_en", resourceCulture);
            }
        }
        
        internal static string Points_Get_Failed_cn {
            get {
                return ResourceManager.GetString("Points_Get_Failed_cn", resourceCulture);
            }
        }
        
        internal static string Points_Get_Failed_en {
            get {
                return ResourceManager.GetString("Points_Get_Failed_en", resourceCulture);
            }
        }
        
        internal static string Wave_Generate_Empty_cn {
            get {
                return ResourceManager.GetString("Wave_Generate_Empty_cn", resourceCulture);
            }
        }
        
        internal static string Wave_Generate_Empty_en {
            get {
                return ResourceManager.GetString("Wave_Generate_Empty_en", resourceCulture);
            }
        }
    }
}
