using System;
using System.Windows.Forms;
using libSmartCard.UI;

namespace libInterface
{
    /// <summary>
    /// Basis der Steuerelemente, die ihre Texte aus der Sprachtabelle holen
    /// </summary>
    public class ucLanguage : UserControl
    {
        /// <summary>
        /// The texts of the control; may be null.
        /// </summary>
        protected mL myLanguage;

        public ucLanguage(mL lng)
        {
            myLanguage = lng;
        }

        /// <summary>
        /// Schaltet die Sprache um
        /// </summary>
        public virtual void updateLanguage(Languages l)
        {
            if (myLanguage != null)
                myLanguage.Language = l;
        }
    }

    /// <summary>
    /// An application a plug-in puts on the card: whether it is there, whether the card can take
    /// it and whether it may be removed, and how to install and remove it. The plug-in hands it to
    /// the controls.
    /// </summary>
    public abstract class PlugInBase
    {
        public abstract bool isInstalled();
        public abstract bool isCompatible();
        public abstract bool isDeleteable();
        public abstract void InstallApp();
        public abstract void UnInstallApp();
    }

    /// <summary>
    /// Names the control to show instead of the one raising the event.
    /// </summary>
    public class UserControlChangedArgs : EventArgs
    {
        public UserControlChangedArgs(UserControl uc)
        {
            UserControl = uc;
        }

        public UserControl UserControl { get; private set; }
    }

    public static class VersionInformation
    {
        /// <summary>
        /// The separator between folder and file names.
        /// </summary>
        public static string Separator
        {
            get { return System.IO.Path.DirectorySeparatorChar.ToString(); }
        }

        /// <summary>
        /// True on Linux and macOS.
        /// </summary>
        public static bool Unix
        {
            get { return Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX; }
        }
    }

    /// <summary>
    /// The images of ucNotify, in the order of its image list.
    /// </summary>
    public enum NotifyImages
    {
        Ok = 0,
        Info = 1,
        Warning = 2,
        Error = 3
    }
}
