/*
 * Drives the PIN, key and message dialogs through the test helper User and checks what they accept
 * and return. It also loads frmMacIfdInstaller's resources and runs its plist update against files
 * in a temporary folder. Non-modal forms are shown and typed into directly, while modal ones take
 * their answers from a User opened around them. The message language is shared between tests, so a
 * test that switches to English restores German in a finally block, since other assertions expect
 * German texts.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using libSmartCard;
using libSmartCard.UI;
using Xunit;

namespace Tests.libSmartCard
{
    public class PinEnterTests
    {
        [Fact]
        public void TakesAPinWithinItsRules()
        {
            using (PinEnter pe = new PinEnter("PIN.CH", 6, 8, true, true))
            {
                pe.Show();
                TextBox tb = User.Find<TextBox>(pe, "tbPin");
                Button ok = User.Find<Button>(pe, "bOK");
                // Non-digits are dropped while typing, so 12a3-45 leaves 12345; five digits are
                // below the minimum of 6, so OK stays disabled until the sixth.
                User.Type(tb, "12a3-45");
                Assert.Equal("12345", tb.Text);
                Assert.False(ok.Enabled);
                User.Type(tb, "6");
                Assert.True(ok.Enabled);
                // The maximum of 8 becomes MaxLength, and the info label states the range.
                Assert.Equal(8, tb.MaxLength);
                Assert.Equal('*', tb.PasswordChar);
                Assert.Equal("(6 - 8 Ziffern)", User.Find<Label>(pe, "lInfo").Text);
                ok.PerformClick();
                Assert.Equal("123456", pe.MyPinAsString);
                // MyPin holds the ASCII bytes of the typed digits, not their numeric values.
                Assert.Equal(Encoding.ASCII.GetBytes("123456"), pe.MyPin);
            }
            using (PinEnter pe = new PinEnter("Titel", "PUK", 4, 8, false, false))
            {
                pe.Show();
                TextBox tb = User.Find<TextBox>(pe, "tbPin");
                // ab is refused while cbZiffern is checked; once it is cleared, letters pass but
                // the hyphen is still dropped.
                User.Type(tb, "ab");
                Assert.Equal("", tb.Text);
                User.Find<CheckBox>(pe, "cbZiffern").Checked = false;
                User.Type(tb, "ab12-");
                Assert.Equal("ab12", tb.Text);
                Assert.Equal("Titel", pe.Text);
                User.Find<Button>(pe, "bCancel").PerformClick();
                // Cancel leaves MyPinAsString empty instead of returning what was typed.
                Assert.Equal("", pe.MyPinAsString);
            }
        }

        [Fact]
        public void AnswersAsAModalDialog()
        {
            // Answers are used in order: the first dialog gets 24681357 and OK, and the null
            // answer makes the second return Cancel with an empty PIN.
            using (User user = new User("24681357", null))
            {
                using (PinEnter pe = new PinEnter("PIN.QES", 6, 8, true, true))
                {
                    Assert.Equal(DialogResult.OK, pe.ShowDialog());
                    Assert.Equal("24681357", pe.MyPinAsString);
                }
                using (PinEnter pe = new PinEnter("PIN.QES", 6, 8, true, true))
                {
                    Assert.Equal(DialogResult.Cancel, pe.ShowDialog());
                    Assert.Equal("", pe.MyPinAsString);
                }
            }
        }
    }

    public class CRKeyChangeTests
    {
        [Fact]
        public void TakesA24ByteKeyTypedTwice()
        {
            // 48 hex digits in mixed case, i.e. 24 bytes; MyKey is expected in upper case.
            string key = "0123456789abcdef0123456789ABCDEF0123456789ABCDEF";
            using (CRKeyChange dlg = new CRKeyChange("CR-Key"))
            {
                dlg.Show();
                RichTextBox first = User.Find<RichTextBox>(dlg, "rtbCR");
                RichTextBox second = User.Find<RichTextBox>(dlg, "rtbCR2");
                Button ok = User.Find<Button>(dlg, "bOK");
                User.Type(first, key + "x7");
                // Input is reformatted as spaced two-digit pairs, 8 bytes to a line: 7 × 3 + 2 + 1
                // = 24 characters for the first line.
                Assert.Equal("01 23 45 67 89 AB CD EF\n", first.Text.Substring(0, 24));
                // 46 digits and a backspace leave 45, so OK stays off; adding DEF makes 48 digits
                // equal to key, whose last three are DEF.
                User.Type(second, key.Substring(0, 46) + "\b");
                Assert.False(ok.Enabled);
                User.Type(second, "DEF");
                Assert.True(ok.Enabled);
                ok.PerformClick();
                Assert.Equal(key.ToUpper(), dlg.MyKey);
                Assert.Equal("Geben Sie den Schlüssel ein", dlg.Text);
            }
        }
    }

    public class MessageTests
    {
        [Fact]
        public void SpeaksGermanAndEnglish()
        {
            mL german = new mL(Languages.German);
            mL english = new mL(Languages.English);
            Assert.Equal("Die PIN wurde geändert.", german.get("global_PinChange_Success"));
            Assert.Equal("The PIN has been changed.", english.get("global_PinChange_Success"));
            Assert.Equal("", german.get("no_such_key"));
            Assert.Equal("no_such_key", english.getOrNot("no_such_key"));
            german.Language = Languages.English;
            Assert.Equal("Unlock %%%", german.getOrNot("pin_unlock"));
        }

        [Fact]
        public void ShowsTheResultOfAPinCommand()
        {
            using (User user = new User())
            {
                MessageBoxes.setLanguage(Languages.English);
                try
                {
                    MessageBoxes.result_PinReset(UIFunctions.LoginReturn.Success);
                    MessageBoxes.result_PinReset(UIFunctions.LoginReturn.WrongTry);
                    // UIlanguage follows MessageBoxes.setLanguage as well, so Cancel comes back in
                    // English.
                    Assert.Equal("Cancel", UIlanguage.get("gnCancel"));
                }
                finally
                {
                    // Restored in finally so that a failed assertion cannot leave English in place
                    // for later tests expecting German texts.
                    MessageBoxes.setLanguage(Languages.German);
                }
                // Each of the two result_PinReset calls shows one message, both starting with
                // Information.
                Assert.Equal(2, user.Seen.Count);
                Assert.All(user.Seen, s => Assert.StartsWith("Information", s));
            }
        }

        [Fact]
        public void ShowsACardError()
        {
            using (User user = new User())
            using (frmSmartcardException dlg = new frmSmartcardException(SmartCardException.UnExpectedSW("Login()", 0x6983)))
            {
                Assert.Equal(DialogResult.OK, dlg.ShowDialog());
                Assert.Contains("Login()", user.Seen[0]);
                Assert.StartsWith("Fehler der Chipkarte", user.Seen[0]);
            }
        }
    }

    public class MacInstallerTests
    {
        [Fact]
        public void LoadsItsResources()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmMacIfdInstaller));
            ImageList il = new ImageList();
            // The image list is rebuilt from its serialized stream resource and must hold 6 status
            // images.
            il.ImageStream = (ImageListStreamer)resources.GetObject("ilStatus.ImageStream");
            Assert.Equal(6, il.Images.Count);
            Assert.IsType<Icon>(resources.GetObject("$this.Icon"));
            Assert.IsType<Bitmap>(resources.GetObject("toolStripButton3.Image"));
        }

        [Fact]
        public void WritesTheReadersIdsIntoThePlist()
        {
            // Off the Mac, the form reads C:\temp\usb.xml and writes Z:\tg\...\Info.plist; on Linux
            // these are file names in the current folder.
            string old = Environment.CurrentDirectory;
            // A fresh folder per run keeps the form's relative file names apart from earlier runs;
            // the old current directory is restored in finally.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ifd" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                new frmMacIfdInstaller().Dispose();
                File.WriteAllText(@"C:\temp\usb.xml", "<plist><dict><key>product_id</key><string>0x4711</string><key>vendor_id</key><string>0x0815  (Vendor)</string>" +
                    "<key>Media</key><array><dict><key>volumes</key><array><dict><key>_name</key><string>SD_TCOS</string></dict></array></dict></array></dict></plist>");
                string plist = @"Z:\tg\ifd_tsecscv3.bundle\Contents\Info.plist";
                File.WriteAllText(plist, "<plist>\n        <dict>\n                <key>ifdVendorID</key>\n                <string>0x0000</string>\n" +
                    "                <key>ifdProductID</key>\n                <string>0x0000</string>\n        </dict>\n</plist>\n");
                using (frmMacIfdInstaller frm = new frmMacIfdInstaller())
                {
                    DataGridView dgv = User.Find<DataGridView>(frm, "dgvDrives");
                    // OnCellDoubleClick is protected, so reflection raises the double-click on row
                    // 0; the save button is never clicked before the plist is read back.
                    typeof(DataGridView).GetMethod("OnCellDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dgv, new object[] { new DataGridViewCellEventArgs(0, 0) });
                    // Without usb.xml the refresh lists no drives and disables save.
                    File.Delete(@"C:\temp\usb.xml");
                    ToolStripItem refresh = (ToolStripItem)typeof(frmMacIfdInstaller).GetField("toolStripButton1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frm);
                    ToolStripItem save = (ToolStripItem)typeof(frmMacIfdInstaller).GetField("toolStripButton3", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frm);
                    refresh.PerformClick();
                    Assert.Equal(0, dgv.Rows.Count);
                    Assert.False(save.Enabled);
                }
                XmlDocument x = new XmlDocument();
                x.Load(plist);
                Assert.Equal("0x0815", x.SelectSingleNode("//key[.='ifdVendorID']").NextSibling.InnerText);
                Assert.Equal("0x4711", x.SelectSingleNode("//key[.='ifdProductID']").NextSibling.InnerText);
            }
            finally
            {
                Environment.CurrentDirectory = old;
            }
        }
    }
}
