/*
 * Shows a titled document inside a language-aware user control, either as plain text through
 * setString or from a file through LoadFile. LoadFile sends HTML files to the web browser and
 * other files to the rich text box, and docks whichever one is visible so it fills the control.
 * The constructors chain together: the simplest one hides every toolbar button, and the richer
 * ones turn on install, uninstall and back according to the plug-in state and the caller. myFile
 * and bShowsString are the state updateLanguage checks to decide whether to reload the last file,
 * which also rebuilds its fallback messages.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace libInterface
{
    /// <summary>
    /// Zeigt einen Informationstext an
    /// </summary>
    public partial class ucDocView : ucLanguage
    {
		/// <summary>
		/// Control handed back through UserControlChanged when Back is clicked; it stays null when
		/// no caller was given.
		/// </summary>
		UserControl ucCaller;
		/// <summary>
		/// Plug-in that the install and uninstall buttons act on; only the constructors that
		/// receive a non-null plug-in set it.
		/// </summary>
		PlugInBase myPlugIn;

        /// <summary>
        /// bedient das zurückklicken auf die vorgängige Seite, wo dieser Dialog herkommt
        /// </summary>
        public event EventHandler<UserControlChangedArgs> UserControlChanged;
 
		/// <summary>
		/// Path of the last file that passed the existence check in LoadFile; updateLanguage loads
		/// it again.
		/// </summary>
		string myFile;

		/// <summary>
		/// True while the text comes from setString; updateLanguage then keeps it.
		/// </summary>
		bool bShowsString;

        /// <summary>
        /// Einfache Version, um Dokumentation nur mit Titel zu zeigen
        /// </summary>
		public ucDocView(string sDescription, libSmartCard.UI.mL lng) : base(lng)
        {
            InitializeComponent();
            lHeader.Text = sDescription;
            bBack.Visible = false;
            bPrint.Visible = false;
            bView.Visible = false;
			bInstallApp.Visible = false;
			bUnInstall.Visible = false;
        }

        public ucDocView(string sDescription, libSmartCard.UI.mL lng, PlugInBase p) : this(sDescription, lng)
        {
			if (p != null)
			{
				myPlugIn = p;
				// Install appears only for a compatible plug-in that is not installed, and
				// uninstall only for an installed, deletable one, so at most one of the two is
				// visible.
				bInstallApp.Visible = !myPlugIn.isInstalled() && myPlugIn.isCompatible();
				bUnInstall.Visible = myPlugIn.isInstalled() && myPlugIn.isDeleteable();

			}
            
        }

        /// <summary>
        /// etwas komplexere Version, für Dokumentation, die vorgängigen Dialog aufnimmt.
        /// </summary>
        public ucDocView(string sDescription, UserControl Back, PlugInBase p, libSmartCard.UI.mL lng)
            : this( sDescription, lng, p)
        {
            if (Back != null)
            {
                ucCaller = Back;
            }

            // Runs after the chained constructors have hidden the button, so Back shows only when
            // a caller exists.
            bBack.Visible = (ucCaller != null);

        }

        public void setString(string sData)
        {
            // Text set here stays when the language changes, until LoadFile is called.
            bShowsString = true;
            webDoc.Visible = false;
            rtbMain.Visible = true;
            rtbMain.Dock = DockStyle.Fill;
            rtbMain.Text = sData;
        }

        /// <summary>
        /// Stylesheet um CSS-Stylesheet angeben zu können
        /// </summary>
		public string getCSS()
		{
			// Because the result is empty, LoadFile puts nothing in front of the HTML text.
			return "";
		}

        /// <summary>
        /// Lädt die angegebene Datei als HTML in die Anzeigekomponente
        /// </summary>
		public void LoadFile(string sFileName)
        {
			bShowsString = false;

			// On Unix the message is set and the method returns before myFile is updated, so the
			// previous path is kept.
			if (VersionInformation.Unix)
			{
                rtbMain.Text = "Anzeige der Dokumentation wird derzeit nur unter Windows unterstützt!";
                // The German text is the default; only English replaces it, and any other language
                // keeps German.
                if (myLanguage != null && myLanguage.Language == libSmartCard.UI.Languages.English)
                {
                    rtbMain.Text = "Viewing the documentation is not supported on Unix!";
                }
				return;
			}

            
            // A null path also fails File.Exists, which is the case when updateLanguage reloads
            // before any file was ever loaded.
            if (!System.IO.File.Exists(sFileName))
               {
				rtbMain.Text = "Beschreibung nicht gefunden ...";
                if (myLanguage != null && myLanguage.Language == libSmartCard.UI.Languages.English)
                {
                    rtbMain.Text = "Documentation not found ...";
                }
				return;
			}
            
			// Extension check ignores case: ".HTML" and ".xhtml" count as HTML.
			bool isHTML = System.IO.Path.GetExtension(sFileName).ToLower().EndsWith("html") || System.IO.Path.GetExtension(sFileName).ToLower().EndsWith("htm");

			try
			{
				myFile = sFileName;
                
                if (isHTML)
				{
					webDoc.Visible = true;
					rtbMain.Visible = false;
					webDoc.Dock = DockStyle.Fill;
                    
					webDoc.DocumentText = getCSS() + System.IO.File.ReadAllText(sFileName);
                    
                }
				else
				{
					webDoc.Visible = false;
					rtbMain.Visible = true;
					rtbMain.Dock = DockStyle.Fill;
					// RichTextBox.LoadFile reads the file as RTF; a file that is not valid RTF
					// throws and ends up in the catch block below.
					rtbMain.LoadFile(sFileName);
				   
				}
               

			}
			catch (Exception ex)
			{
				// The error text names the file and the exception message, and is rebuilt in
				// English when that language is active.
				rtbMain.Text = "Laden der Plugin Beschreibung fehlgeschlagen ...\n";
				rtbMain.Text += "Datei : " + sFileName + "\n";
				rtbMain.Text += "Fehler : " + ex.Message;
                if (myLanguage != null && myLanguage.Language == libSmartCard.UI.Languages.English)
                {
                    rtbMain.Text = "Error loading plug-ins ...\n";
                    rtbMain.Text += "File : " + sFileName + "\n";
                    rtbMain.Text += "Error : " + ex.Message;
                }
			}

        }
        
    
        public void clearData()
        {
            rtbMain.Clear();
        }

		private void bBack_Click_1(object sender, EventArgs e)
		{
			if (UserControlChanged != null)
			{
				// The caller travels in the event arguments so the host can switch back to it.
				UserControlChanged(this, new UserControlChangedArgs(ucCaller));
			}
		}

        public override void updateLanguage(libSmartCard.UI.Languages l)
        {
            base.updateLanguage(l);
            // Text from setString is kept; otherwise the view is cleared and the stored file is
            // loaded again, which also renews any localized not-found or error message.
            if (bShowsString) return;
            this.clearData();
            this.LoadFile(myFile);
        }

		private void bInstallApp_Click(object sender, EventArgs e)
		{
			// Compatibility is checked again at click time instead of relying on the visibility
			// set in the constructor.
			if (myPlugIn.isCompatible())
			{
				myPlugIn.InstallApp();
			}
		}

		private void bUnInstall_Click(object sender, EventArgs e)
		{
			// Installation is checked again at click time before removing the app.
			if (myPlugIn.isInstalled())
			{
				myPlugIn.UnInstallApp();
			}
		}

        
    }
}
