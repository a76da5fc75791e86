/*
 * Drives the main window as a user would, against a card process that StandIn starts for each
 * test. open starts the card with a profile and shows frmMain. It then fills the reader button's
 * drop-down through its protected OnDropDownShow and clicks the item with the given text. control
 * then looks for a ucManageCard inside the form's single Panel. press clicks a button inside a
 * User that answers each dialog in order, and returns the text of the last dialog. Dispose tears
 * down the myCard and myForm fields, so a test that opens twice must close and remove the first
 * pair itself.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CardManager;
using HBASMC;
using libPCSC.pcscWrapper;
using libSmartCard;
using libSmartCard.UI;
using libSmartCard.Utility;
using Xunit;

namespace Tests.CardManager
{
    /// <summary>
    /// The program's main window with a card stand-in in the reader, used as a user would: pick
    /// the reader, read the status lines, press the buttons and answer the dialogs.
    /// </summary>
    public class CardManagerTests : IDisposable
    {
        /// <summary>
        /// These hold the latest card process and window from open. A second open overwrites them,
        /// so Dispose reaches only the last pair.
        /// </summary>
        private StandIn myCard;
        private frmMain myForm;

        private ucManageCard open(string sProfile, string sItem = StandIn.Reader)
        {
            myCard = new StandIn(sProfile);
            myForm = new frmMain();
            myForm.Show();
            // Single throws unless the form has exactly one ToolStrip, and its first item is cast
            // to the reader button.
            ReaderSelectButton button = (ReaderSelectButton)myForm.Controls.OfType<ToolStrip>().Single().Items[0];
            // Runs the drop-down's show handling as opening it by hand would, before its items are
            // searched by text.
            typeof(ToolStripDropDownItem).GetMethod("OnDropDownShow", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty });
            // Single throws if no item, or more than one, carries sItem; the click selects that
            // reader.
            button.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == sItem).PerformClick();
            return control();
        }

        /// <summary>
        /// Returns null when the panel holds no ucManageCard, which the tests read as the card not
        /// being shown.
        /// </summary>
        private ucManageCard control()
        {
            return myForm.Controls.OfType<Panel>().Single().Controls.OfType<ucManageCard>().SingleOrDefault();
        }

        private static T find<T>(Control c, string sName) where T : Control { return User.Find<T>(c, sName); }
        private static string pinLine(ucManageCard uc) { return find<ucPinInfo>(uc, "myPinInfo").Text; }
        private static string pukLine(ucManageCard uc) { return find<ucPinInfo>(uc, "myPukInfo").Text; }

        /// <summary>
        /// The answers go, in order, to the dialogs the click opens, and Last throws if none
        /// appeared. The record is read before the User is disposed.
        /// </summary>
        private static string press(ucManageCard uc, string sButton, params string[] answers)
        {
            using (User user = new User(answers))
            {
                find<Button>(uc, sButton).PerformClick();
                return user.Seen.Last();
            }
        }

        [Fact]
        public void ShowsTheCardAndItsPins()
        {
            ucManageCard uc = open("HBA");
            ucCardInfo info = find<ucCardInfo>(uc, "myCardInfo");
            Assert.Equal("80276001081234567890", info.CardNumber);
            Assert.Equal(StandIn.Reader, info.ReaderName);
            Assert.Equal("elektronischer Arztausweis", info.CardType);
            Assert.Equal("PIN.CH: Fehlbedienungszähler 3/3", pinLine(uc));
            Assert.Equal("PUK: Nutzungszähler 10/10", pukLine(uc));
            Assert.NotNull(find<ucPinInfo>(uc, "myPinInfo").Icon);
            Assert.Equal("PIN.CH ändern", find<Button>(uc, "bPinChange").Text);
            Assert.True(find<Button>(uc, "bPinChange").Visible);
            Assert.False(find<Button>(uc, "bPinReset").Visible);
            Assert.False(find<Button>(uc, "bEnterPin").Visible);
            TabControl tabs = find<TabControl>(uc, "metroTabControlPins");
            Assert.Equal(new[] { "PIN.CH", "PIN.QES" }, new[] { tabs.TabPages[0].Text, tabs.TabPages[1].Text });

            // The one pin line follows the selected tab: index 1 shows PIN.QES and index 0 goes
            // back to PIN.CH.
            tabs.SelectedIndex = 1;
            Assert.Equal("PIN.QES: Fehlbedienungszähler 3/3", pinLine(uc));
            Assert.Equal("PIN.QES ändern", find<Button>(uc, "bPinChange2").Text);
            tabs.SelectedIndex = 0;
            Assert.Equal("PIN.CH: Fehlbedienungszähler 3/3", pinLine(uc));
        }

        /// <summary>
        /// A class of the test's own, derived from SmartCard_HBA_Base and opened on the virtual
        /// reader through pcscWrapperLocal.
        /// </summary>
        private class HBACardClass : SmartCard_HBA_Base
        {
            public HBACardClass(UIntPtr context) : base(context, StandIn.Reader, typeof(pcscWrapperLocal)) { }
        }

        [Fact]
        public void ShowsACardOfAnHBASubclass()
        {
            // Reads the private myGlobals of a control built by open, so the second control shares
            // its GlobalPins.
            object pins = typeof(ucManageCard).GetField("myGlobals", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(open("HBA"));
            using (ucManageCard uc = new ucManageCard(new mL(Languages.German), (GlobalPins)pins))
            {
                // Setting Card to the derived type is enough for the control to fill the PIN.CH
                // line.
                uc.Card = new HBACardClass(new pcscWrapperLocal().EstablishContext());
                Assert.Equal("PIN.CH: Fehlbedienungszähler 3/3", pinLine(uc));
            }
        }

        [Fact]
        public void ShowsNothingForOtherCardsOrReaders()
        {
            // A card with the TCOS3 profile yields no control.
            Assert.Null(open("TCOS3"));
            // Both are closed and removed here because the next open replaces myForm and myCard.
            myForm.Close();
            myCard.Remove();
            // With the HBA card in the virtual reader, picking the reader named Remote Reader
            // still yields no control.
            Assert.Null(open("HBA", "Remote Reader"));
        }

        [Fact]
        public void ChangesLocksAndUnlocksPIN_CH()
        {
            ucManageCard uc = open("HBA");
            // Each change takes the old PIN, the new one and its repeat. Afterwards the PIN is
            // 654321, so the old value 123456 now fails.
            Assert.EndsWith("Änderung der Pin wurde durchgeführt.", press(uc, "bPinChange", "123456", "654321", "654321"));
            Assert.EndsWith("Die PIN war falsch.", press(uc, "bPinChange", "123456", "111111", "111111"));
            // One wrong entry takes the counter from 3 to 2.
            Assert.Equal("PIN.CH: Fehlbedienungszähler 2/3", pinLine(uc));
            press(uc, "bPinChange", "123456", "111111", "111111");
            // The third wrong entry in a row locks the PIN and swaps the change button for the two
            // unlock buttons.
            Assert.EndsWith("Die PIN ist gesperrt.", press(uc, "bPinChange", "123456", "111111", "111111"));
            Assert.False(find<Button>(uc, "bPinChange").Visible);
            Assert.True(find<Button>(uc, "bPinReset").Visible && find<Button>(uc, "bPinFBZReset").Visible);

            // A wrong PUK leaves the PIN locked. The correct PUK then resets the counter to 3/3,
            // and the PUK counter stands at 9/10 after these two tries.
            Assert.EndsWith("Die PIN war falsch.", press(uc, "bPinFBZReset", "11111111"));
            Assert.True(find<Button>(uc, "bPinReset").Visible);
            Assert.EndsWith("Freischalten der Pin wurde durchgeführt.", press(uc, "bPinFBZReset", "12345678"));
            Assert.Equal("PIN.CH: Fehlbedienungszähler 3/3", pinLine(uc));
            Assert.Equal("PUK: Nutzungszähler 9/10", pukLine(uc));

            // This locks the PIN again, since it is still 654321. bPinReset then takes the PUK and
            // a new PIN twice, using the PUK once more (8/10), and the change below accepts the
            // new PIN as the old one.
            for (int i = 0; i < 3; i++) press(uc, "bPinChange", "123456", "111111", "111111");
            Assert.EndsWith("Freischalten der Pin wurde durchgeführt.", press(uc, "bPinReset", "12345678", "24681357", "24681357"));
            Assert.Equal("PUK: Nutzungszähler 8/10", pukLine(uc));
            Assert.EndsWith("Änderung der Pin wurde durchgeführt.", press(uc, "bPinChange", "24681357", "13572468", "13572468"));
        }

        [Fact]
        public void ChangesAndUnlocksPIN_QES()
        {
            ucManageCard uc = open("HBA");
            // PIN.QES has its own buttons with a 2 suffix and starts as 654321. After the change
            // to 112233, the three tries with 654321 are wrong and lock it.
            find<TabControl>(uc, "metroTabControlPins").SelectedIndex = 1;
            Assert.EndsWith("Änderung der Pin wurde durchgeführt.", press(uc, "bPinChange2", "654321", "112233", "112233"));
            for (int i = 0; i < 3; i++) press(uc, "bPinChange2", "654321", "111111", "111111");
            Assert.True(find<Button>(uc, "bPinReset2").Visible);
            // Resetting with PUK 87654321 sets 445566, which the last change then accepts as the
            // old PIN.
            Assert.EndsWith("Freischalten der Pin wurde durchgeführt.", press(uc, "bPinReset2", "87654321", "445566", "445566"));
            Assert.Equal("PIN.QES: Fehlbedienungszähler 3/3", pinLine(uc));
            Assert.EndsWith("Änderung der Pin wurde durchgeführt.", press(uc, "bPinChange2", "445566", "778899", "778899"));
        }

        [Fact]
        public void ActivatesTheTransportPin()
        {
            ucManageCard uc = open("HBA-transport");
            Assert.Equal("PIN.CH: Transport-PIN, noch nicht aktiviert", pinLine(uc));
            Assert.Equal("PIN.CH aktivieren", find<Button>(uc, "bPinChange").Text);
            // The first answer is the transport PIN 000000, followed by the new PIN twice.
            // Afterwards the line shows a normal counter and the button changes from activate to
            // change.
            Assert.EndsWith("Aktivierung der Pin wurde durchgeführt.", press(uc, "bPinChange", "000000", "123456", "123456"));
            Assert.Equal("PIN.CH: Fehlbedienungszähler 3/3", pinLine(uc));
            Assert.Equal("PIN.CH ändern", find<Button>(uc, "bPinChange").Text);
        }

        [Fact]
        public void TakesTheControlAwayWithTheCard()
        {
            open("HBA");
            myCard.Remove();
            // Polls up to 50 times, 100 ms apart (about five seconds), pumping the window's
            // message queue with DoEvents so its handling of the removal can run.
            for (int i = 0; i < 50 && control() != null; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(100);
            }
            Assert.Null(control());
        }

        /// <summary>
        /// xUnit calls this after each test, and the null checks cover a test that failed before
        /// open finished.
        /// </summary>
        public void Dispose()
        {
            myForm?.Close();
            myCard?.Remove();
        }
    }
}
