/*
 * Drives the libInterface WinForms controls on a real Form, and round-trips AppParams through its
 * stored file. TestPlugIn stands in for the host's plug-in and counts the installs and removals
 * that ucDocView and ucInstall ask of it. Private buttons and menu items are reached by field name
 * through reflection, and inner controls through User.Find by their designer names. ucNotify
 * depends on timers, so its test pumps the message loop through wait until each message has
 * changed or gone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using libInterface;
using libSmartCard.UI;
using Xunit;

namespace Tests.libInterface
{
    /// <summary>
    /// A plug-in as a host hands it in, counting what the controls ask of it.
    /// </summary>
    public class TestPlugIn : PlugInBase
    {
        /// <summary>
        /// Each query returns one of these flags. Compatible and Deleteable start true, so a fresh
        /// plug-in can be installed and removed unless a test sets otherwise.
        /// </summary>
        public bool Installed, Compatible = true, Deleteable = true;
        /// <summary>
        /// Each click that reaches the plug-in adds one here, so a test can check that a button
        /// called it exactly once.
        /// </summary>
        public int Installs, Removals;
        public override bool isInstalled() { return Installed; }
        public override bool isCompatible() { return Compatible; }
        public override bool isDeleteable() { return Deleteable; }
        public override void InstallApp() { Installs++; }
        public override void UnInstallApp() { Removals++; }
    }

    public class AppParamsTests
    {
        [Fact]
        public void KeepsParametersInItsFile()
        {
            // Every setter returns true on success. Gone is written and then deleted, so the later
            // read shows that deleteParam also removed it from the stored file.
            Assert.True(AppParams.setString("HBASMC", "Reader", "Virtual PCD 00 00"));
            Assert.True(AppParams.setInt("HBASMC", "Tab", 2));
            Assert.True(AppParams.setBool("HBASMC", "Expert", true));
            Assert.True(AppParams.setString("HBASMC", "Gone", "x"));
            Assert.True(AppParams.deleteParam("HBASMC", "Gone"));
            // a fresh read from app_params.xml
            typeof(AppParams).GetField("myParams", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // After the cache is cleared, each getter parses the value read back from the file.
            Assert.Equal("Virtual PCD 00 00", AppParams.getParam("HBASMC", "Reader"));
            Assert.Equal(2, AppParams.getParamAsInt("HBASMC", "Tab"));
            Assert.True(AppParams.getParamAsBool("HBASMC", "Expert"));
            Assert.False(AppParams.hasParam("HBASMC", "Gone"));
            Assert.Equal("", AppParams.getParam("HBASMC", "Gone"));
            // The typed getters fall back instead of throwing: non-numeric text gives -1 from
            // getParamAsInt, an int value gives false from getParamAsBool, and a deleted key reads
            // as an empty string.
            Assert.Equal(-1, AppParams.getParamAsInt("HBASMC", "Reader"));
            Assert.False(AppParams.getParamAsBool("HBASMC", "Tab"));
        }
    }

    public class ucDocViewTests
    {
        [Fact]
        public void ShowsTextAndFollowsThePlugIn()
        {
            using (Form host = new Form())
            {
                UserControl caller = new UserControl();
                TestPlugIn plugIn = new TestPlugIn();
                // caller is the control that the back button later hands back through
                // UserControlChanged, and the German mL sets the starting language.
                ucDocView view = new ucDocView("Beschreibung", caller, plugIn, new mL(Languages.German));
                host.Controls.Add(view);
                host.Show();
                // The path does not exist. The box then holds the German message, and
                // updateLanguage replaces it with the English one.
                view.LoadFile("/nowhere/doc.html");
                RichTextBox text = User.Find<RichTextBox>(view, "rtbMain");
                Assert.Equal("Anzeige der Dokumentation wird derzeit nur unter Windows unterstützt!", text.Text);
                view.updateLanguage(Languages.English);
                Assert.Equal("Viewing the documentation is not supported on Unix!", text.Text);
                // setString replaces whatever is shown with the given plain text.
                view.setString("Plain text");
                Assert.Equal("Plain text", text.Text);

                ToolStripItem install = item(view, "bInstallApp"), remove = item(view, "bUnInstall"), back = item(view, "bBack");
                // With Installed false, the view offers install and back but hides uninstall.
                Assert.True(install.Visible && back.Visible && !remove.Visible);
                install.PerformClick();
                Assert.Equal(1, plugIn.Installs);
                UserControl shown = null;
                // The handler is attached only now, so shown is set by the back click and not by
                // anything earlier.
                view.UserControlChanged += (s, e) => shown = e.UserControl;
                back.PerformClick();
                Assert.Same(caller, shown);

                plugIn.Installed = true;
                // This constructor takes no caller, so back is hidden. Because Installed is now
                // true, only uninstall is offered.
                ucDocView installed = new ucDocView("Beschreibung", new mL(Languages.German), plugIn);
                host.Controls.Add(installed);
                Assert.False(item(installed, "bInstallApp").Visible);
                Assert.True(item(installed, "bUnInstall").Visible);
                Assert.False(item(installed, "bBack").Visible);
                item(installed, "bUnInstall").PerformClick();
                Assert.Equal(1, plugIn.Removals);
            }
        }

        /// <summary>
        /// Reads a private ToolStripItem field by name from the control's runtime type. A wrong
        /// name gives a null FieldInfo, and the GetValue call then throws.
        /// </summary>
        private static ToolStripItem item(Control c, string sName)
        {
            return (ToolStripItem)c.GetType().GetField(sName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c);
        }
    }

    public class ucParamsViewTests
    {
        [Fact]
        public void ShowsTranslatedKeysAndSavesValues()
        {
            using (Form host = new Form())
            {
                // The first argument is the header key; keys are shown translated where mL knows
                // them. fbz therefore becomes its German text, and ATR stays as it is.
                ucParamsView view = new ucParamsView("params_iColHeader1", new mL(Languages.German), new[] { new KeyValuePair<string, string>("fbz", "3"), new KeyValuePair<string, string>("ATR", "3B021450") });
                // Adds a third row, so the grid holds three rows.
                view.addKey("Expert", true);
                host.Controls.Add(view);
                host.Show();
                DataGridView grid = User.Find<DataGridView>(view, "dgvData");
                Assert.Equal(3, grid.Rows.Count);
                Assert.Equal("Fehlbedienungszähler", grid.Rows[0].Cells[0].Value);
                Assert.Equal("ATR", grid.Rows[1].Cells[0].Value);
                // The second column's header is the translated value label.
                Assert.Equal("Wert", grid.Columns[1].HeaderText);
                view.updateLanguage(Languages.English);
                // Switching the language re-translates the key cells already in the grid.
                Assert.Equal("tries left", grid.Rows[0].Cells[0].Value);

                // Clearing first leaves only the ATR row selected, and the menu actions below act
                // on that row.
                grid.ClearSelection();
                grid.Rows[1].Selected = true;
                // A new folder under a fresh GUID means files from an earlier run cannot satisfy
                // the reads below.
                string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
                string text = Path.Combine(dir, "value.txt"), binary = Path.Combine(dir, "value.bin");
                using (new User(text))
                    menu(view, "mSaveValue").PerformClick();
                // While a User for the path is alive, the save click writes the selected value
                // there, as the read-back shows.
                Assert.Equal("3B021450", File.ReadAllText(text));
                using (new User(binary))
                    menu(view, "mBinarySaveValue").PerformClick();
                // Binary save turns the hex text into bytes: "3B021450" gives the four bytes 3B 02
                // 14 50.
                Assert.Equal(new byte[] { 0x3B, 0x02, 0x14, 0x50 }, File.ReadAllBytes(binary));
                menu(view, "mCopyValue").PerformClick();
                Assert.Equal("3B021450", Clipboard.GetText());
            }
        }

        /// <summary>
        /// Unlike item, this looks the field up on ucParamsView itself rather than on the runtime
        /// type.
        /// </summary>
        private static ToolStripItem menu(Control c, string sName)
        {
            return (ToolStripItem)typeof(ucParamsView).GetField(sName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c);
        }
    }

    public class ucNotifyTests
    {
        [Fact]
        public void ShowsOneMessageAfterTheOther()
        {
            using (Form host = new Form() { Width = 400, Height = 300 })
            {
                ucNotify notify = new ucNotify(host);
                host.Controls.Add(notify);
                host.Show();
                // Show starts the first message at once, and Queue holds the second until the
                // first is done.
                notify.Show("Karte", new[] { "PIN geändert", "3/3" }, NotifyImages.Ok, 300);
                notify.Queue("Karte", new[] { "entfernt" }, NotifyImages.Warning, 300);
                Assert.True(notify.Visible && notify.isShowing);
                // Height follows the line count: two lines give 66 and one line gives 53, so each
                // line adds 13.
                Assert.Equal(66, notify.Height);
                Assert.Equal("PIN geändert", User.Find<TextBox>(notify, "txtMessage").Lines[0]);
                Assert.NotNull(User.Find<PictureBox>(notify, "picNotify").Image);
                // The queued message appears only after the first one times out, which needs the
                // message loop pumped.
                wait(() => User.Find<TextBox>(notify, "txtMessage").Text == "entfernt");
                Assert.Equal(53, notify.Height);
                // After the last message times out, isShowing drops and the control hides itself.
                wait(() => !notify.isShowing);
                Assert.False(notify.Visible);
            }
        }

        /// <summary>
        /// Pumps the message loop up to 100 times with 20 ms sleeps, about two seconds, so timers
        /// can fire on the test thread. The final assert turns a timeout into a test failure.
        /// </summary>
        private static void wait(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(done());
        }
    }

    public class ucInstallTests
    {
        [Fact]
        public void InstallsWhenTheCardCanTakeIt()
        {
            // The plug-in starts incompatible, so the first click must not install.
            TestPlugIn plugIn = new TestPlugIn() { Compatible = false };
            ucInstall view = new ucInstall("Installieren", new mL(Languages.German), plugIn);
            Button install = User.Find<Button>(view, "bInstall");
            install.PerformClick();
            Assert.Equal(0, plugIn.Installs);
            plugIn.Compatible = true;
            install.PerformClick();
            Assert.Equal(1, plugIn.Installs);
            // The description label shows the text that was passed to the constructor.
            Assert.Equal("Installieren", User.Find<Label>(view, "lDescription").Text);
        }
    }
}
