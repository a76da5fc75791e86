/*
 * Shows a description with one install button, which installs the given plug-in when the plug-in
 * reports itself compatible.
 */
using System;
using System.Windows.Forms;
using libSmartCard.UI;

namespace libInterface
{
    public partial class ucInstall : ucLanguage
    {
        PlugInBase myPlugIn;

        public ucInstall(string sDescription, libSmartCard.UI.mL lng, PlugInBase p)
            : base(lng)
        {
            InitializeComponent();
            lDescription.Text = sDescription;
            myPlugIn = p; 
        }

        private void bInstall_Click(object sender, EventArgs e)
        {
            // An incompatible plug-in leaves the click without effect.
            if (myPlugIn.isCompatible())
            {
                myPlugIn.InstallApp();
            }
        }

        
    }
}
