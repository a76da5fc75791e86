using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using HBASMC;
using libSmartCard;
using libSmartCard.UI;
using libSmartCard.Utility;

namespace CardManager
{
    /// <summary>
    /// Hauptfenster: Leserauswahl und die PIN-Verwaltung der Karte im gewählten Leser
    /// </summary>
    public class frmMain : Form
    {
        private CardFactory myFactory;
        private ReaderSelectButton myReaderButton;
        private ToolStrip myToolStrip;
        private Panel myCardPanel;
        private ucManageCard myCardControl;
        private mL myLanguage = new mL(Languages.German);
        private DataSet myPinDefinitions = new DataSet();

        public frmMain()
        {
            Text = "CardManager";
            ClientSize = new Size(645, 310);
            myPinDefinitions.ReadXml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PinDefinitions.xml"));
            // The factory watches the readers, so the button learns when the card is taken out.
            myFactory = new CardFactory(true);
            myReaderButton = new ReaderSelectButton(myFactory, onReaderChanged, onReaderRemoved);
            myToolStrip = new ToolStrip();
            myToolStrip.Items.Add(myReaderButton);
            myCardPanel = new Panel() { Dock = DockStyle.Fill };
            Controls.Add(myCardPanel);
            Controls.Add(myToolStrip);
            FormClosed += (s, e) => myFactory.CleanUp();
        }

        /// <summary>
        /// A reader was chosen: an HBA or SMC-B in it is shown with its PINs; any other card,
        /// or none, shows nothing.
        /// </summary>
        private void onReaderChanged(object sender, ReaderChangeArgs e)
        {
            removeCard();
            SmartCard card = myFactory.Connect(e.Reader);
            if (card == null || !card.isHBA())
                return;
            Applications[] apps = ((SmartCard_ISO7816)card).ListApplications(0x2F00) ?? new Applications[0];
            GlobalPins pins = new GlobalPins(myPinDefinitions, apps, card.getMajorVersion(), card.getMinorVersion());
            myCardControl = new ucManageCard(myLanguage, pins);
            myCardPanel.Controls.Add(myCardControl);
            myCardControl.Card = card;
        }

        /// <summary>
        /// The card was taken out (reported on the factory's thread).
        /// </summary>
        private void onReaderRemoved(object sender, ReaderChangeArgs e)
        {
            BeginInvoke(new MethodInvoker(removeCard));
        }

        private void removeCard()
        {
            if (myCardControl != null)
            {
                myCardPanel.Controls.Remove(myCardControl);
                myCardControl.Dispose();
                myCardControl = null;
            }
        }
    }
}
