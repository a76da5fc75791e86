namespace libInterface.Properties {
    /// <summary>
    ///   The images of libInterface's controls, from Properties/Resources.resx.
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    resourceMan = new global::System.Resources.ResourceManager("libInterface.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static System.Drawing.Bitmap Cancel {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Cancel")));
            }
        }
        
        internal static System.Drawing.Bitmap go_down_10 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("go_down_10")));
            }
        }
    }
}
