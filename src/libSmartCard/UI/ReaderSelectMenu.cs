using System;
using System.Collections.Generic;

namespace libSmartCard.UI
{
    /// <summary>
    /// <para>The ReaderSelectMenu will automatically check for reader-changes and update itself accordingly</para>
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ReaderSelectMenu: System.Windows.Forms.ToolStripMenuItem
    {
        /// <summary>
        /// Set by the constructor, which rejects null, and rebuilt in OnDropDownShow after a
        /// SmartCardException.
        /// </summary>
        private CardFactory myFactory;

        /// <summary>
        /// ReaderChanged with a CardReader with a card
        /// <example>rsmnuReader.ReaderChanged+=new EventHandler(rsmnuReader_ReaderChanged);</example>
        /// </summary>
        public event EventHandler<ReaderChangeArgs> ReaderChanged;

        /// <summary>
        /// works only in GUI (sorry)
        /// </summary>
        public event EventHandler<ReaderChangeArgs> CurrentReaderRemoved;

        /// <summary>
        /// Raised by onReaderChange only when no automatic selection took place.
        /// </summary>
        public event EventHandler<libPCSC.ReaderChangedArgs> MenuUpdate;

        /// <summary>
        /// Name of the selected reader. An empty string means none is selected, and that lets
        /// onReaderChange pick one automatically.
        /// </summary>
        private string CurrentReader = "";

        /// <summary>
        /// German until a language is passed in or Language is set. Every constructor sets Text
        /// from it.
        /// </summary>
        private uiLang myLanguage = new uiLang(Languages.German);

        /// <summary>
        /// creates a Menu to choose a Reader with a Card
        /// </summary>
        /// <param name="Factory">CardFactory used in the Appliation to get the CardReader</param>
        /// <param name="Changed">Event if Reader changed with a Card - will give back the Reader as String</param>
        /// <param name="ReaderRemoved">Event Reader with Card not avaliable anymore - will give back the Reader as String</param>
        /// <param name="UpdateMenu">Event if Readerlist Changed - normal only needed in GUI</param>
        public ReaderSelectMenu(CardFactory Factory, EventHandler<ReaderChangeArgs> Changed, EventHandler<ReaderChangeArgs> ReaderRemoved, EventHandler<libPCSC.ReaderChangedArgs> UpdateMenu, Languages ml) : this(Factory, Changed, ReaderRemoved, UpdateMenu)
        {
            // The chained constructor already set Text in the default language, so Text is set
            // again after switching.
            this.myLanguage.Language = ml;
            this.Text = this.myLanguage.get("ReaderMenu");
        }

        /// <summary>
        /// creates a Menu to choose a Reader with a Card
        /// </summary>
        /// <param name="Factory">CardFactory used in the Appliation to get the CardReader</param>
        /// <param name="Changed">Event if Reader changed with a Card - will give back the Reader as String</param>
        /// <param name="ReaderRemoved">Event Reader with Card not avaliable anymore - will give back the Reader as String</param>
        /// <param name="UpdateMenu">Event if Readerlist Changed - normal only needed in GUI</param>
        public ReaderSelectMenu(CardFactory Factory, EventHandler<ReaderChangeArgs> Changed, EventHandler<ReaderChangeArgs> ReaderRemoved, EventHandler<libPCSC.ReaderChangedArgs> UpdateMenu):this(Factory, Changed, ReaderRemoved)
        {
            this.MenuUpdate += UpdateMenu;
        }

        /// <summary>
        /// creates a Menu to choose a Reader with a Card
        /// </summary>
        /// <param name="Factory">CardFactory used in the Appliation to get the CardReader</param>
        /// <param name="Changed">Event if Reader changed with a Card - will give back the Reader as String</param>
        /// <param name="ReaderRemoved">Event Reader with Card not avaliable anymore - will give back the Reader as String</param>
        /// <remarks>this normal used in a GUI. If used in a console/service version UpdateMenu(int) will not be executed</remarks>
        public ReaderSelectMenu(CardFactory Factory, EventHandler<ReaderChangeArgs> Changed, EventHandler<ReaderChangeArgs> ReaderRemoved):this(Factory)
        {
            // On Mono neither handler is attached, so ReaderChanged and CurrentReaderRemoved get
            // no subscribers from here.
            if (! libPCSC.HelperClass.IsRunningOnMono()) //UI will crash on MacOS
            {
                this.ReaderChanged += Changed;
                this.CurrentReaderRemoved += ReaderRemoved;
            }
        }

        /// <summary>
        /// creates a Menu to choose a Reader with a Card
        /// </summary>
        /// <param name="Factory">CardFactory used in the Appliation to get the CardReader</param>
        public ReaderSelectMenu(CardFactory Factory)
        {
            this.myFactory = Factory;
            // Checked before subscribing, so a null factory fails with this Exception rather than
            // a NullReferenceException.
            if (this.myFactory == null)
            {
                throw new Exception("Error initiating Reader: myFactory is null");
            }
            // On Mono the factory's reader changes are not followed, so there is no automatic
            // selection or MenuUpdate there.
            if (! libPCSC.HelperClass.IsRunningOnMono()) //UI will crash on MacOS
            {
                this.myFactory.ReaderChanged += new System.EventHandler<libPCSC.ReaderChangedArgs>(onReaderChange);
            }
            this.Text = this.myLanguage.get("ReaderMenu");
            libPCSC.HelperClass.DebugMac("ReaderSelectMenu created");
        }

        /// <summary>
        /// Setting the language refreshes the caption at once. The items take it up the next time
        /// they are built.
        /// </summary>
        public Languages Language
        {
            get
            {
                return this.myLanguage.Language;
            }
            set
            {
                this.myLanguage.Language = value;
                this.Text = this.myLanguage.get("ReaderMenu");
            }
        }

        /// <summary>
        /// automatically called if Button pressed
        /// </summary>
        protected override void OnDropDownShow(EventArgs e)
        {
            // Rebuilds the items from the factory every time the list opens. SelectFirst and
            // SelectFirstNoEvent call this with null to fill the list without showing it.
            List<ReaderListItem> lReader = null;
            libPCSC.HelperClass.DebugMac("OnDropDownShow");
            try
            {
                if (this.myFactory.validContext)
                {
                    lReader = this.myFactory.ListReaders();
                    libPCSC.HelperClass.DebugMac("valid context list readers");
                }
                else
                {
                    libPCSC.HelperClass.DebugMac("OnDropDownShow invalid context");
                }
            }
            catch (SmartCardException)
            {
                try
                {
                    // After a SmartCardException the factory is replaced. A MICROSD token on the
                    // command line, in any case, selects the microSD configuration, otherwise the
                    // default one is built. A second failure is shown in a dialog and leaves
                    // lReader null, so only the placeholder item appears.
                    this.myFactory = null;

                    string[] parms = System.Environment.CommandLine.Split(' ');
                    foreach (string s in parms)
                    {
					    if (s.ToUpper() == "MICROSD")
                        {
						    this.myFactory = new CardFactory(new libPCSC.pcscWrapper.microSdConfiguration(""));
						    break;
					    }
				    }
                    if (this.myFactory == null)
                    {
                        this.myFactory = new CardFactory(!libPCSC.HelperClass.IsRunningOnMono()); //MacOS crashes in UI
                        libPCSC.HelperClass.DebugMac("myFactory was null");
                    }
                    if (this.myFactory == null)
                    {
                        throw new SmartCardException("ReaderSelectMenu", "myFactory is null");
                    }
                    // The new factory is followed like the one handed to the constructor.
                    if (! libPCSC.HelperClass.IsRunningOnMono()) //UI will crash on MacOS
                    {
                        this.myFactory.ReaderChanged += new System.EventHandler<libPCSC.ReaderChangedArgs>(onReaderChange);
                    }
                    lReader = this.myFactory.ListReaders();
                    libPCSC.HelperClass.DebugMac("finally list readers");
                }
                catch (SmartCardException ex)
                {
                    using (frmSmartcardException frm = new frmSmartcardException(ex))
                        frm.ShowDialog();
                }
            }
            // Old items go first, so the list shows only this read.
            this.DropDownItems.Clear();
            libPCSC.HelperClass.DebugMac("dropdown clear");
            if ((lReader != null) && (lReader.Count > 0))
            {
                libPCSC.HelperClass.DebugMac("readers found");
                foreach (ReaderListItem item in lReader)
                {
                    System.Windows.Forms.ToolStripMenuItem mnu = new System.Windows.Forms.ToolStripMenuItem();
                    // No card: terminal image, enabled as IsAvailable says, with a tooltip. Card
                    // present and available: enabled, chip image. Card present but not available:
                    // disabled, question-mark image.
                    if (item.IsEmpty)
                    {
                        mnu.Text = item.ReaderName + " | " + this.myLanguage.getOrNot("ReaderEmpty");
                    }
                    else
                    {
                        mnu.Text = item.ReaderName + " | " + item.ATRasString;
                    }
                    // The Tag carries the ReaderListItem, which onReaderSelect, SelectFirstNoEvent
                    // and updateItems read back.
                    mnu.Tag = item;

                    mnu.Click += new System.EventHandler(this.onReaderSelect);
                    mnu.Enabled = item.IsAvailable;
                    mnu.Image = images.Card_terminal;
                    if (! item.IsEmpty)
                    { //card in Reader
                        mnu.Image = images.Question2;
                        if (item.IsAvailable)
                        {
                            mnu.Enabled = true;
                            mnu.Image = images.EEPROM_chip;
                        }
                    }
                    else
                    { //reader empty or no TCOS
					    mnu.ToolTipText = this.myLanguage.getOrNot("ErrorReaderEmptyOrNoTCOS");
				    }
                    libPCSC.HelperClass.DebugMac("reader add " + mnu.Text);
                    this.DropDownItems.Add(mnu);
                }
            }
            else
            { //no Reader found
                // The placeholder has no Tag. It must stay disabled because the select methods
                // cast the Tag of every enabled item.
                this.DropDownItems.Add(UIlanguage.get("rmNotAvailable"));
                this.DropDownItems[0].Enabled = false;
            }
            base.OnDropDownShow(e);
        }

        protected override void OnDropDownHide(EventArgs e)
        {
            base.OnDropDownHide(e);
            // Items exist only while the list is open, or after SelectFirst or SelectFirstNoEvent
            // has filled it.
            this.DropDownItems.Clear();
        }

        /// <summary>
        /// selects the first Reader with Card
        /// </summary>
        public void SelectFirst()
        {
            // Takes the first enabled item in list order. ReaderChanged fires only if the factory
            // accepts the card in that reader.
            this.OnDropDownShow(null);
            if (this.DropDownItems.Count > 0)
            {
                for (int i = 0; i < this.DropDownItems.Count; i++)
                {
                    if (this.DropDownItems[i].Enabled)
                    {
                        onReaderSelect(this.DropDownItems[i], null);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// will list the selectedItem without sending an Event (sometimes useful in MCmediator)
        /// </summary>
        /// <returns>Reader or null</returns>
        public string SelectFirstNoEvent()
        {
            // Marks the first enabled reader as current without checking its card or raising
            // ReaderChanged. Returns null when no item is enabled.
            this.OnDropDownShow(null);
            if (this.DropDownItems.Count > 0)
            {
                for (int i = 0; i < this.DropDownItems.Count; i++)
                {
                    if (this.DropDownItems[i].Enabled)
                    {
                        this.CurrentReader = ((ReaderListItem)(this.DropDownItems[i].Tag)).ReaderName;
                        return this.CurrentReader;
                    }
                }
            }
            return null;
        }


        private void ManualSelect(string sReader)
        {
            // A reader without a valid card is ignored. CurrentReader keeps its old value and no
            // event is raised.
            if(!myFactory.ReaderValidCard(sReader))
            {
                return;
            }
            this.CurrentReader = sReader;
            libPCSC.HelperClass.DebugMac("Manual Select " + this.CurrentReader);
            if (ReaderChanged != null)
            {
                libPCSC.HelperClass.DebugMac("Manual Select ReaderChanged");
                ReaderChanged(this, new ReaderChangeArgs(this.CurrentReader));
            }
            else
            {
                libPCSC.HelperClass.DebugMac("Manual Select ReaderChanged NULL");
            }
        }

        /// <summary>
        /// only used for the event onClick a Menuitem 
        /// </summary>
        public void onReaderSelect(object Sender, EventArgs e)
        {
			libPCSC.HelperClass.DebugMac("onReaderSelect");
			// Sender must be an item built in OnDropDownShow, whose Tag is a ReaderListItem.
			System.Windows.Forms.ToolStripMenuItem mnu = ((System.Windows.Forms.ToolStripMenuItem)(Sender));
			string newReader = ((ReaderListItem)mnu.Tag).ReaderName;
			libPCSC.HelperClass.DebugMac("onReaderSelect " + newReader);
            ManualSelect(newReader);
        }


        public void updateItems()
        {
            // Refreshes text, image and state of the items already in the list from their tags. It
            // adds no readers; the placeholder without a Tag stays as it is.
            foreach (System.Windows.Forms.ToolStripMenuItem mnu in this.DropDownItems)
            {
                ReaderListItem item = mnu.Tag as ReaderListItem;
                if (item == null)
                    continue;
                if (item.IsEmpty)
                {
                    mnu.Text = item.ReaderName + " | " + myLanguage.getOrNot("ReaderEmpty");
                }
                else
                {
                    mnu.Text = item.ReaderName + " | " + item.ATRasString;
                }

                // OnDropDownShow attached the handler already; it is attached once.
                mnu.Click -= new EventHandler(onReaderSelect);
                mnu.Click += new EventHandler(onReaderSelect);
                mnu.Enabled = item.IsAvailable;
                mnu.Image = images.Card_terminal;
                if (! item.IsEmpty)
                { //card in Reader
                    mnu.Image = images.Question2;
                    if (item.IsAvailable)
                    {
                        mnu.Enabled = true;
                        mnu.Image = images.EEPROM_chip;
                    }
                }
                else
                { //reader empty or no TCOS
                    mnu.ToolTipText = myLanguage.getOrNot("ErrorReaderEmptyOrNoTCOS");
                }
            }
        }

        private delegate void updateItemsDelegate(libPCSC.ReaderChangedArgs e);

        private void onReaderChange(object sender, libPCSC.ReaderChangedArgs e)
        {
            libPCSC.HelperClass.DebugMac("onReaderChange");
            // A removal is acted on only when CurrentReaderRemoved has subscribers. Otherwise
            // CurrentReader keeps the removed name and the automatic selection below is skipped.
            if ((e.Reader == this.CurrentReader) && (e.CardRemoved))
            {
                if (this.CurrentReaderRemoved != null)
                {
                    // Cleared before the args are built, so the event carries an empty reader
                    // name.
                    this.CurrentReader = "";
                    this.CurrentReaderRemoved(this, new ReaderChangeArgs(this.CurrentReader));
                }
            }
            // With no current reader, the changed reader is tried first, and failing that a lone
            // available reader is taken. Both paths return without raising MenuUpdate.
            if (this.CurrentReader == "")
            {
                libPCSC.HelperClass.DebugMac("onReaderChange CurrentReader empty");
                List<ReaderListItem> lReaders = this.myFactory.ListReaders();
                int wCount = 0;
                string wReadername = "";
                foreach (ReaderListItem item in lReaders)
                {
                    if (item.IsAvailable)
                    {
                        wCount++;
                        wReadername = item.ReaderName;
                    }
                    // A listed changed reader ends the search even if ManualSelect rejects it, so
                    // wCount matters only when it is not listed. Example: A and B are available
                    // and the event names an unlisted C; wCount is 2 and nothing is selected.
                    if (item.ReaderName.Equals(e.Reader))
                    {
                        libPCSC.HelperClass.DebugMac("onReaderChange Manual Select");
                        ManualSelect(e.Reader);
                        return;
                    }
                }
                if (wCount == 1)
                {
                    libPCSC.HelperClass.DebugMac("onReaderChange Manual Select only 1");
                    ManualSelect(wReadername);
                    return;
                }
            }
            // Reached when a current reader is kept or no automatic selection applied.
            if (this.MenuUpdate != null)
            {
                this.MenuUpdate(this, e);
            }
        }
    }

    /// <summary>
    /// Data for one reader as returned by CardFactory.ListReaders, kept in the Tag of each menu
    /// item.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ReaderListItem
    {
        public string ReaderName { get; set; }
        public bool IsTCOS { get; set; }
        public bool IsHBA { get; set; }
        public bool IsEmpty { get; set; }
        public byte[] ATR { get; set; }
        public string ATRasString { get; set; }
        public bool IsAvailable { get; set; }
    }

    /// <summary>
    /// Carries a reader name, which is empty when the current reader was removed.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ReaderChangeArgs:EventArgs
    {
        private string reader = "";
        public ReaderChangeArgs(string sReader)
        {
            this.reader = sReader;
        }

        public string Reader
        {
            get
            {
                return this.reader;
            }
        }
    }
}
