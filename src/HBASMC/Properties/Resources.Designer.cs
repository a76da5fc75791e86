namespace HBASMC.Properties {
    /// <summary>
    ///   The status icons of HBASMC, from Properties/Resources.resx.
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    resourceMan = new global::System.Resources.ResourceManager("HBASMC.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static System.Drawing.Bitmap emblem_default {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("emblem_default")));
            }
        }
        
        internal static System.Drawing.Bitmap emblem_important_yellow {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("emblem_important_yellow")));
            }
        }
        
        internal static System.Drawing.Bitmap emblem_important_red {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("emblem_important_red")));
            }
        }
    }
}
