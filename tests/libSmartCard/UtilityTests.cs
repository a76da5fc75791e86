/*
 * xUnit tests that drive the smart card utility classes end to end against a connected card and
 * check the results they report. The script runner, the CSP container helpers and the tcosVFS file
 * helpers each talk to a SmartCard from CardFactory in a class that shares a TCOS3Card class
 * fixture. PinVerify reads its rules from a temporary XML file. GlobalPins is built from an
 * in-memory XML catalogue loaded into a DataSet, and ECParams is checked through its two static
 * curves.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using libPCSC;
using libSmartCard;
using libSmartCard.Utility;
using Xunit;

namespace Tests.libSmartCard
{
    public class SmartAPDUTests : IClassFixture<TCOS3Card>
    {
        /// <summary>
        /// xUnit builds a new test class instance for every Fact, so each test opens its own
        /// connection through this initializer.
        /// </summary>
        private readonly SmartCard card = new CardFactory().Connect(StandIn.Reader);

        /// <summary>
        /// Runs the script lines in order and collects every OutputAdd event. It asserts that
        /// SendCommands returns bExpected and hands back the events so that callers can check them
        /// by index.
        /// </summary>
        private List<SmartAPDUEventArgs> run(bool bExpected, params string[] script)
        {
            List<SmartAPDUEventArgs> output = new List<SmartAPDUEventArgs>();
            SmartAPDU apdu = new SmartAPDU(script, card);
            // The handler must be attached before SendCommands runs, or the events raised while
            // sending are lost.
            apdu.OutputAdd += (s, e) => output.Add(e);
            Assert.Equal(bExpected, apdu.SendCommands());
            return output;
        }

        [Fact]
        public void RunsAScript()
        {
            List<SmartAPDUEventArgs> output = run(true,
                "# the NKS application", "", "clearlog", "timer_start:select",
                "s: 00A4040C XX D2760000030102, 9000",
                "send:00A4040CXXDEAD,6A82,9000",
                "s:00A4020CXX4531", "s:00B0000004", "bogus", "timer_stop:select took ");
            Assert.Equal(OutputType.Comment, output[0].OutputType);
            Assert.Equal("# the NKS application", output[0].Message);
            Assert.Equal(OutputType.ClearLog, output[2].OutputType);
            Assert.Equal("select", output[3].Message);
            Assert.Contains(output, o => o.Message == "Sent: 00A4040C07D2760000030102");
            Assert.Contains(output, o => o.Message == "Response SW ok: 6A82");
            Assert.Contains(output, o => o.Message == "Recieved (4+2 bytes): 7F4981889000");
            Assert.Contains(output, o => o.Message == "Invalid Command in line 9" && o.OutputType == OutputType.ResponseError);
            Assert.StartsWith("select took 00:00:", output.Last().Message);
        }

        [Fact]
        public void StopsOnAWrongStatusWord()
        {
            // Only 9000 is accepted here, so the failing select stops the script, and the 3F00
            // select is never sent. An empty script also makes SendCommands return false.
            List<SmartAPDUEventArgs> output = run(false, "s:00A4040CXXDEAD,9000", "s:00A4000C023F00");
            Assert.Equal("Response failure !!", output[output.Count - 2].Message);
            Assert.Equal("Invalid Response, stop scripting !", output.Last().Message);
            Assert.DoesNotContain(output, o => o.Message.Contains("3F00"));
            Assert.False(new SmartAPDU(new string[0], card).SendCommands());
        }
    }

    public class CSPTests : IClassFixture<TCOS3Card>
    {
        private readonly SmartCard card = new CardFactory().Connect(StandIn.Reader);

        [Fact]
        public void BuildsTheCSPFilesAndItsContainers()
        {
            // 8080 is deleted first so that cleanUp has to rebuild the CSP files from scratch; the
            // checks below depend on that fresh state.
            card.SelectApplicationbyAppID(CSP.AIDCSP);
            card.deleteFile("8080");
            Assert.True(CSP.cleanUp(card));
            Assert.True(card.SelectFilebyID("8080").Success);
            Assert.Equal(new[] { "cardid", "cardcf", "cardapps", "cmapfile" }, CSP.ListCSPFiles(card));
            card.SelectFilebyID(CSP.CARDID);
            Assert.Equal(HelperClass.HexStringToByte("001004350000000000000089490100001234567890"), card.readBinaryFile().Response);

            // activateContainer returns the slot it filled, and getNextFreeID then reports the
            // next unused slot, 2.
            Assert.Equal(0, CSP.activateContainer(0, card, 2048, false));
            Assert.Equal(1, CSP.activateContainer(1, card, 1024, true));
            Assert.Equal(2, CSP.getNextFreeID(card));
            Assert.True(CSP.setDefaultContainer(1, card));
            Assert.True(CSP.createLinkFile(card, 0x1101, HelperClass.HexStringToByte("D2760000030C01"), 0x4331));
            Assert.Contains("kxc01", CSP.ListCSPFiles(card));
            // Of the files listed, only the link file made by createLinkFile counts as deleteable.
            Assert.Equal(new[] { "kxc01" }, CSP.ListDeleteableCSPFiles(card));

            // All 16 slots are returned, used or not; an unused slot has Id 0xFF. Slot 0 reports
            // the AID given to createLinkFile.
            List<ContainerInfo> containers = ContainerInfo.readContainerInfo(card);
            Assert.Equal(16, containers.Count);
            ContainerInfo first = containers[0];
            Assert.True(first.Valid);
            Assert.False(first.Default);
            Assert.Equal(2048, first.KeyExchangeKeySize);
            Assert.Equal("D2760000030C01", first.AIDAsString);
            Assert.Equal("00", first.PinIDAsString);
            Assert.True(containers[1].Default);
            Assert.Equal(1024, containers[1].SigKeySize);
            Assert.Equal(0xFF, containers[2].Id);

            Assert.True(CSP.invalidateContainer(0, card));
            Assert.False(ContainerInfo.readContainerInfo(card)[0].Valid);
            // Once slot 0 is invalidated it is free again, and getNextFreeID returns it ahead of
            // slot 2.
            Assert.Equal(0, CSP.getNextFreeID(card));
            Assert.True(CSP.deleteLinkFile(card, 0x1101));
            Assert.True(CSP.updateCacheFile(card));
        }
    }

    public class TcosVFSTests : IClassFixture<TCOS3Card>
    {
        private readonly SmartCard card = new CardFactory().Connect(StandIn.Reader);

        [Fact]
        public void ListsReadsAndUpdatesFiles()
        {
            // ListMFiles gives the top-level entries and ListFiles the entries of a named
            // directory. A FileEntry carries its size and secret ID, so readFile on it returns all
            // 256 bytes.
            Assert.Equal(new[] { "mscp", "cardid", "cardcf" }, tcosVFS.ListMFiles(card).Select(f => f.Filename).ToArray());
            FileEntry secret = tcosVFS.ListFiles(card, "mscp").Single(f => f.Filename == "ksec00");
            Assert.Equal(256, secret.FileSize);
            Assert.Equal(0x0901, secret.SecretID);
            Assert.True(secret.isSecured);
            Assert.Equal(256, tcosVFS.readFile(card, secret).Length);
            Assert.True(tcosVFS.ListMFiles(card)[0].isDirectory);
            Assert.Equal(6, tcosVFS.ListAllFileEntries(card).Count);

            Assert.Equal(HelperClass.HexStringToByte("308203A0A003020102"), tcosVFS.readFile(card, "mscp", "kxc00"));
            // An empty directory name addresses the top-level files. Updating a name that does not
            // exist returns false and writes nothing.
            Assert.True(tcosVFS.updateFile(card, "", "cardcf", new byte[] { 1, 2, 3, 4, 5, 6 }));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, tcosVFS.readFile(card, "", "cardcf"));
            Assert.False(tcosVFS.updateFile(card, "", "nofile", new byte[1]));
            Assert.Single(tcosVFS.readCMAPEntries(card));
            // The single container's secret ID matches ksec00's 0x0901.
            Assert.Equal(0x0901, tcosVFS.readContainerInfo(card).Single().myInfo.wTcosSecretID);
            // CSPUniCard lists a different set than CSP.ListCSPFiles, taking in the key files
            // under mscp.
            Assert.Equal(new[] { "cardid", "cardcf", "cmapfile", "kxc00", "ksec00" }, CSPUniCard.ListCSPFiles(card));
        }
    }

    public class PinVerifyTests
    {
        /// <summary>
        /// Each call uses a fresh, uniquely named directory with a trailing separator, so tests
        /// never share a rules file. With null, no file is written and Init must still succeed.
        /// </summary>
        private static PinVerify rules(string sRules)
        {
            string dir = Path.Combine(Path.GetTempPath(), "rules" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            if (sRules != null)
                File.WriteAllText(dir + "libPinVerifyRules.xml", "<rules>" + sRules + "</rules>");
            PinVerify v = new PinVerify();
            Assert.True(v.Init(dir));
            return v;
        }

        /// <summary>
        /// ruletype 0 carries a regular expression in expression, ruletype 1 leaves it empty, and
        /// enabled 0 switches a rule off.
        /// </summary>
        private static string rule(int id, int type, string expression, int enabled)
        {
            return "<VerifyRule><id>" + id + "</id><ruletype>" + type + "</ruletype><expression>" + expression + "</expression><enabled>" + enabled + "</enabled></VerifyRule>";
        }

        [Fact]
        public void ChecksAPinAgainstItsRules()
        {
            // Length is checked first: 5 digits gives ToShort and 9 gives ToLong against the
            // bounds 6 and 8. Rule 7 rejects 975310 because it matches ^97. Rule 8 is disabled, so
            // 190870 passes although it contains 0870.
            PinVerify v = rules(rule(1, 1, "", 1) + rule(2, 1, "", 1) + rule(7, 0, "^97", 1) + rule(8, 0, "0870", 0));
            PinRuleReturnValue rv;
            Assert.Equal(PinVerifyReturn.Ok, v.Verify("135790", 6, 8, out rv));
            Assert.Equal(PinVerifyReturn.ToShort, v.Verify("13579", 6, 8, out rv));
            Assert.Equal(PinVerifyReturn.ToShort, rv.Value);
            Assert.Equal(PinVerifyReturn.ToLong, v.Verify("135791357", 6, 8, out rv));
            Assert.Equal(PinVerifyReturn.RuledOut, v.Verify("135550", 6, 8, out rv));
            Assert.Equal(1, rv.Rule.Id);
            Assert.Equal(PinVerifyReturn.RuledOut, v.Verify("194567", 6, 8, out rv));
            Assert.Equal(2, rv.Rule.Id);
            Assert.Equal(PinVerifyReturn.RuledOut, v.Verify("975310", 6, 8, out rv));
            Assert.Equal(7, rv.Rule.Id);
            Assert.Equal(PinVerifyReturn.Ok, v.Verify("190870", 6, 8, out rv));
        }

        [Fact]
        public void HasNoRulesWithoutAFile()
        {
            PinRuleReturnValue rv;
            Assert.Equal(PinVerifyReturn.NoRules, rules(null).Verify("1", 6, 8, out rv));
            Assert.Equal(PinVerifyReturn.NoRules, rv.Value);
            Assert.True(new PinVerify().Init(null));
            string dir = Path.Combine(Path.GetTempPath(), "broken" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            File.WriteAllText(dir + "libPinVerifyRules.xml", "<rules><VerifyRule><id>x</id></VerifyRule></rules>");
            Assert.False(new PinVerify().Init(dir));
        }
    }

    public class GlobalPinsTests
    {
        /// <summary>
        /// DataSet.ReadXml infers Product, Pin and CRKey tables from this nesting and links each
        /// Pin and CRKey row to its Product row.
        /// </summary>
        private const string Catalogue =
            "<products>" +
            "<Product aid=\"D27600014601\" tcos=\"3\" minor=\"0\" name=\"HBA\" global=\"true\">" +
            "<Pin id=\"01\" name=\"PIN.CH\" minlen=\"6\" maxlen=\"8\" resetby=\"02\" />" +
            "<Pin id=\"02\" name=\"PUK.CH\" minlen=\"8\" maxlen=\"8\" pukfile=\"0001\" />" +
            "<CRKey id=\"05\" keylen=\"24\" name=\"CR.KEY\" keydfile=\"0013\" keyfile=\"0014\" />" +
            "</Product>" +
            "<Product aid=\"D2760000030102\" tcos=\"3\" minor=\"1\" name=\"NKS\" nullpin=\"00000\">" +
            "<Pin id=\"81\" name=\"PIN.NKS\" minlen=\"6\" maxlen=\"8\" resetbycr=\"06\" />" +
            "<CRKey id=\"06\" keylen=\"24\" name=\"CR.NKS\" keydfile=\"0013\" keyfile=\"0015\" />" +
            "</Product>" +
            "<Product aid=\"D2760000030C01\" tcos=\"3\" minor=\"0\" name=\"SIG\">" +
            "<Pin id=\"01\" name=\"PIN.SIG\" minlen=\"6\" maxlen=\"8\" resetby=\"02\" />" +
            "<Pin id=\"02\" name=\"PUK.SIG\" minlen=\"8\" maxlen=\"8\" pukfile=\"0002\" />" +
            "<Pin id=\"03\" name=\"PIN.X\" minlen=\"6\" maxlen=\"8\" resetby=\"09\" />" +
            "</Product>" +
            "</products>";

        private static DataSet data()
        {
            DataSet ds = new DataSet();
            ds.ReadXml(new StringReader(Catalogue));
            return ds;
        }

        [Fact]
        public void CollectsThePinsOfTheCardsApplications()
        {
            // The lowercase AID still matches, so AIDs are compared without regard to case. With
            // no nullpin attribute, the NullPin falls back to twelve zeros.
            GlobalPins pins = new GlobalPins(data(), new[] { new Applications("d27600014601", "HBA") }, 3, 0);
            Assert.Equal(new[] { "01", "02" }, pins.Pins.Select(p => p.ID).ToArray());
            Assert.Equal(0x01, pins.Pins[0].IDAsByte);
            Assert.Equal("PUK.CH", pins.Pins[0].ResetbyName);
            Assert.True(pins.Pins[1].isPuk);
            Assert.True(pins.Pins[0].GlobalPin);
            Assert.Equal("000000000000", pins.Pins[0].NullPin);
            Assert.Same(pins.Pins[1], pins.getPinInfoByPinName("PUK.CH"));
            Assert.Null(pins.getPinInfoByPinId("81"));
            Assert.Equal((short)0x0013, pins.getCRKeyInfoByKeyName("CR.KEY").KeyDFileAsShort);

            GlobalPins nks = new GlobalPins(data(), new[] { new Applications("D2760000030102", "NKS") }, 3, 1);
            Assert.Equal("CR.NKS", nks.getPinInfoByPinId("81").ResetbyCRName);
            Assert.Equal("00000", nks.Pins[0].NullPin);
            Assert.Same(nks.GlobalCRKeys[0], nks.getCRKeyInfoByKeyId("06"));
            // The NKS product is listed for minor 1, so asking for minor 0 yields no pins.
            Assert.Empty(new GlobalPins(data(), new[] { new Applications("D2760000030102", "NKS") }, 3, 0).Pins);

            // Pins follow the application order: HBA 01 and 02, then SIG 01, 02 and 03. Index 2 is
            // SIG's PIN, whose resetby 02 resolves within its own product to PUK.SIG. Index 4's
            // resetby 09 matches no pin and gives an empty name.
            GlobalPins both = new GlobalPins(data(), new[] { new Applications("D27600014601", "HBA"), new Applications("D2760000030C01", "SIG") }, 3, 0);
            Assert.Equal("PUK.SIG", both.Pins[2].ResetbyName);
            Assert.Equal("", both.Pins[4].ResetbyName);
        }
    }

    public class ECParamsTests
    {
        [Fact]
        public void KnowsItsTwoCurves()
        {
            ECParams p256 = ECParams.secp256r1;
            ECParams brainpool = ECParams.brainpoolP256r1;
            // An uncompressed 256-bit point takes 1 + 32 + 32 = 65 bytes.
            Assert.Equal(HelperClass.HexStringToByte("2A8648CE3D030107"), p256.OID);
            Assert.Equal(65, p256.BasePointG.Length);
            Assert.True(p256.EqualCurve(p256.PrimeModulus, p256.FirstCoefficient, p256.SecondCoefficient, p256.BasePointG, p256.OrderN, p256.CofactorH));
            Assert.False(p256.EqualCurve(brainpool.PrimeModulus, brainpool.FirstCoefficient, brainpool.SecondCoefficient, brainpool.BasePointG, brainpool.OrderN, brainpool.CofactorH));
            // Changing only the order makes the comparison fail, so EqualCurve compares each
            // parameter.
            Assert.False(p256.EqualCurve(p256.PrimeModulus, p256.FirstCoefficient, p256.SecondCoefficient, p256.BasePointG, brainpool.OrderN, p256.CofactorH));
        }
    }
}
