/*
 * Toolbar drop-down that lets the user pick a card reader from a CardFactory. Each time it opens,
 * the item list is rebuilt from ListReaders plus a fixed Remote Reader entry, and clicking an item
 * raises ReaderChanged with that item's text. The button also listens to the factory's reader
 * events and raises CurrentReaderRemoved when a card is removed from the chosen reader.
 * CurrentReader is the state shared between selection and that removal handler.
 */
using System;
using System.Collections.Generic;
using System.Drawing;


namespace libSmartCard.UI
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ReaderSelectButton : System.Windows.Forms.ToolStripDropDownButton
    {
        private CardFactory myFactory;

        public event EventHandler<ReaderChangeArgs> ReaderChanged;
        public event EventHandler<ReaderChangeArgs> CurrentReaderRemoved;

        /// <summary>
        /// Chains to the single-argument constructor first, so the factory subscription exists
        /// before the caller's handlers are attached.
        /// </summary>
        public ReaderSelectButton(CardFactory Factory, EventHandler<ReaderChangeArgs> Changed, EventHandler<ReaderChangeArgs> ReaderRemoved) : this(Factory)
        {
            ReaderChanged += Changed;
            CurrentReaderRemoved += ReaderRemoved;
        }
        public ReaderSelectButton(CardFactory Factory) : base()
        {
            myFactory = Factory;
            myFactory.ReaderChanged += OnReaderChange;
            this.Image = images.Card_terminal;
            this.ImageTransparentColor = Color.Magenta;
            this.Text = "Reader";
            this.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
        }
        /// <summary>
        /// Holds the text of the selected menu item; it is empty before any selection and after a
        /// removal reset.
        /// </summary>
        private string CurrentReader = "";

        /// <summary>
        /// The factory lets go of the button when the button goes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                myFactory.ReaderChanged -= OnReaderChange;
            base.Dispose(disposing);
        }

        /// <summary>
        /// If ListReaders throws SmartCardException, the error dialog is shown and myReaderList
        /// stays null, which leads to the disabled placeholder below.
        /// </summary>
        protected override void OnDropDownShow(EventArgs e)
        {
            List<ReaderListItem> myReaderList = null;
            try
            {
                myReaderList = myFactory.ListReaders();
            }
            catch (SmartCardException ex)
            {
                using (frmSmartcardException frm = new frmSmartcardException(ex))
                    frm.ShowDialog();
            }
            DropDownItems.Clear();
            // A non-null but empty list adds nothing, so only the Remote Reader entry appears.
            if (myReaderList != null)
            {
                foreach (ReaderListItem Item in myReaderList)
                {
                    System.Windows.Forms.ToolStripMenuItem menuItem = new System.Windows.Forms.ToolStripMenuItem();
                    menuItem.Text = Item.ReaderName;
                    menuItem.Click += onReaderSelect;
                    menuItem.Image = images.Card_terminal;
                    // Entries whose IsEmpty is true are listed but cannot be clicked.
                    menuItem.Enabled = !Item.IsEmpty;
                    this.DropDownItems.Add(menuItem);
                }
            }
            else
            {
                this.DropDownItems.Add("Kein Leser verfügbar !");
                // Clear just emptied the list, so the placeholder is at index 0.
                this.DropDownItems[0].Enabled = false;
            }
            // Added after every rebuild, and it goes through the same click handler, so "Remote
            // Reader" becomes CurrentReader when chosen.
            System.Windows.Forms.ToolStripMenuItem remoteItem = new System.Windows.Forms.ToolStripMenuItem();
            remoteItem.Text = "Remote Reader";
            remoteItem.Click += onReaderSelect;
            remoteItem.Image = images.Card_terminal;
            remoteItem.Enabled = true;
            this.DropDownItems.Add(remoteItem);
            base.OnDropDownShow(e);
        }

        /// <summary>
        /// The reader is identified by the menu item's text. Choosing the already selected reader
        /// raises nothing, so ReaderChanged fires only on an actual change.
        /// </summary>
        public void onReaderSelect(Object Sender, EventArgs e)
        {
            string sReader = ((System.Windows.Forms.ToolStripMenuItem)Sender).Text;
            if (sReader == CurrentReader)
            {
                return;//Is already selected.
            }
            CurrentReader = sReader;
            if (ReaderChanged != null)
            {
                ReaderChanged(this, new ReaderChangeArgs(CurrentReader));
            }
        }
        /// <summary>
        /// Ignores events for other readers and those without CardRemoved; when a
        /// CurrentReaderRemoved handler is attached, it resets CurrentReader and passes the empty
        /// name in the event.
        /// </summary>
        void OnReaderChange(object sender, libPCSC.ReaderChangedArgs e)
        {
            if (e.Reader == CurrentReader)//Current Reader changed
            {
                if (e.CardRemoved == true)
                {
                    if (CurrentReaderRemoved != null)
                    {
                        CurrentReader = "";
                        CurrentReaderRemoved(this, new ReaderChangeArgs(CurrentReader));
                    }
                }
            }
        }
    }
}
