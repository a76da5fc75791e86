/*
 * Exercises AppManager, CertificateManager and KeyManager on cards that CardFactory connects to
 * the virtual reader. Each test class takes a StandIn subclass as an xUnit class fixture. One card
 * process with that profile therefore serves all of the class's tests, and whatever they write
 * stays on the card for the tests that follow. A User answers the dialogs the code opens: its
 * answers are file paths for file dialogs, and with no answers it confirms a message box with OK.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using libInterface;
using libSmartCard;
using libSmartCard.Types;
using libSmartCard.UI;
using Xunit;

namespace Tests.libInterface
{
    public class AppManagerTests : IClassFixture<TCOS3Card>
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own connection to the
        /// shared card.
        /// </summary>
        private readonly SmartCard card = new CardFactory().Connect(StandIn.Reader);

        [Fact]
        public void PutsTheApplicationsOnTheCard()
        {
            // The first call returns true and leaves behind the application and files read below.
            // A second call on the same card returns false.
            Assert.True(AppManager.generateExternalKey(card));
            Assert.True(card.SelectApplicationbyAppID("D2760001050002").Success);
            Assert.True(card.SelectFilebyID(0x5345).Success);
            Assert.Equal("7B0E8001018A0105A406950108830100", card.readRecord(1).ResponseHexString);
            // The FCP of file 5183 is read to check that the file is record-structured.
            Assert.True(card.getFCPFromData(card.SelectFilebyID("5183", global::libPCSC.eFileInfo.FileInfo_FCP).Response).isRecord);
            Assert.False(AppManager.generateExternalKey(card));

            Assert.True(AppManager.generateP11Data(card));
            Assert.True(card.SelectApplicationbyAppID("D2760000030E01").Success);
            // generateP11Data returns true again after its application is selected explicitly.
            Assert.True(AppManager.generateP11Data(card));

            byte[] data = { 0x50, 0x31, 0x31 };
            Assert.True(card.SelectApplicationbyAppID("D2760000030E01").Success);
            // A new data file with ID 0101 holds the given bytes and is operational and activated.
            // Creating the same ID again returns false.
            Assert.True(AppManager.createDataFile(card, 0x0101, data));
            Assert.Equal(data, card.readBinaryFile().Response);
            Assert.Equal(LifeCycleStatus.OperationalActivated, card.getFCPFromData(card.SelectFilebyID("0101", global::libPCSC.eFileInfo.FileInfo_FCP).Response).LifeCycle);
            Assert.False(AppManager.createDataFile(card, 0x0101, data));
        }
    }

    public class AppManagerRefusalTests : IClassFixture<HBACard>
    {
        [Fact]
        public void RefusesAHealthProfessionalCard()
        {
            SmartCard card = new CardFactory().Connect(StandIn.Reader);
            // On the HBA profile both generators return false, and a null card gives false as
            // well.
            Assert.False(AppManager.generateExternalKey(card));
            Assert.False(AppManager.generateP11Data(card));
            Assert.False(AppManager.generateExternalKey(null));
        }
    }

    /// <summary>
    /// The TCOS 3 stand-in holds Max Muster's certificate in EF C000 for RSA key 02 (public key in
    /// EF 4531); tests/data/other.cer is a certificate for another key.
    /// </summary>
    public class CertificateManagerTests : IClassFixture<TCOS3Card>
    {
        /// <summary>
        /// The application ID passed as the first path part to most calls below.
        /// </summary>
        private const string NKS = "D2760000030102";
        private readonly SmartCard card = new CardFactory().Connect(StandIn.Reader);
        private readonly X509Certificate2 other = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "other.cer"));

        [Fact]
        public void LoadsWritesImportsAndDeletesCertificates()
        {
            CertificateManager cm = new CertificateManager(card, Languages.German, null);
            // The same certificate is loaded by application and file ID, by a slash path and by a
            // KeyInfo. A file that is absent gives null.
            X509Certificate2 own = cm.LoadCert(NKS, "C000");
            Assert.Equal("Max Muster", CertificateManager.getCNFromSubject(own.Subject));
            Assert.Equal(own.Thumbprint, cm.LoadCert("3F00/4000/C000").Thumbprint);
            Assert.Equal(own.Thumbprint, cm.LoadCert(new KeyInfo(NKS, "C000", "", "4531", "", 0, false)).Thumbprint);
            Assert.Null(cm.LoadCert(NKS, "C0FF"));

            // The FCP for the new file C100 is sized to the certificate's DER length.
            FCP fcp = card.createBinaryFCP((short)other.RawData.Length, 0xC100, 0, LifeCycleStatus.OperationalActivated, InternalFileType.DataFile, false, false, ACL.Certificate_TCOS3);
            Assert.True(cm.writeCertificateToNewFile(other, NKS, "C100", fcp).Success);
            Assert.Equal(other.Thumbprint, cm.LoadCert(NKS, "C100").Thumbprint);
            // Writing to a file that now exists fails with the Info text File exists!, while
            // writeCertificateToExistingFile replaces the file's content.
            Assert.Equal("File exists!", cm.writeCertificateToNewFile(other, NKS, "C100", fcp).Info);
            Assert.True(cm.writeCertificateToExistingFile(own, NKS, "C100").Success);
            Assert.Equal(own.Thumbprint, cm.LoadCert(NKS, "C100").Thumbprint);

            // No User runs here, so importing a certificate that matches key 4531 completes
            // without a dialog.
            Assert.True(cm.importCert(own, NKS, "C100", "4531", "", true));
            using (User user = new User())
            {
                // A certificate for another key raises a question box. The User closes it with OK,
                // yet the import returns false and C100 keeps the earlier certificate.
                Assert.False(cm.importCert(other, NKS, "C100", "4531", "", true));
                Assert.Equal("Zertifikat entspricht nicht dem Schlüssel auf der Karte ! | Dennoch installieren ?", user.Seen[0]);
            }
            Assert.Equal(own.Thumbprint, cm.LoadCert(NKS, "C100").Thumbprint);

            // The file dialog is answered with the path of other.cer, and Overwrite then writes
            // that certificate into C100.
            using (User user = new User(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "other.cer")))
                Assert.True(cm.Overwrite(NKS, "C100"));
            Assert.Equal(other.Thumbprint, cm.LoadCert(NKS, "C100").Thumbprint);

            // A new folder under the temp path with a GUID name keeps the saved file from meeting
            // an older one.
            string saved = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName, "own.crt");
            using (new User(saved))
                cm.saveCert(own);
            // saveCert writes the raw DER bytes to the path typed into the save dialog.
            Assert.Equal(own.RawData, File.ReadAllBytes(saved));

            // DeleteCert's dialog is confirmed with OK, and afterwards C100 can no longer be
            // selected.
            using (new User())
                Assert.True(cm.DeleteCert(NKS, "C100", "", true));
            Assert.False(card.SelectFilebyID("C100").Success);
        }

        [Fact]
        public void FindsTheSlotForACertificate()
        {
            KeyInfo[] slots = { new KeyInfo(NKS, "C000", "", "4531", "", 0, true), new KeyInfo(NKS, "C200", "", "4531", "", 0, true) };
            X509Certificate2 own = CertificateManager.LoadCert(card, NKS, "C000");
            // Both slots share key file 4531. C000 already holds the matching certificate, so the
            // free slot C200 is returned, while a certificate for another key finds no slot.
            Assert.Same(slots[1], CertificateManager.getFreeCertSlot(own, slots, card));
            Assert.Null(CertificateManager.getFreeCertSlot(other, slots, card));
            // The key data read without the flag lies inside the certificate's encoded public key;
            // with the flag set, the data starts with byte 0x7F.
            Assert.True(CertHelper.ContainsByteArray(own.PublicKey.EncodedKeyValue.RawData, KeyManager.getPublicKeyData(card, slots[0], false)));
            Assert.Equal(0x7F, KeyManager.getPublicKeyData(card, slots[0], true)[0]);
        }

        [Fact]
        public void TellsWhetherACertificateIsThere()
        {
            Assert.True(CertificateManager.CertThere(card, NKS, "C000"));
            Assert.False(CertificateManager.CertThere(card, NKS, "C0FF"));
            // After one found and one missing lookup, iTransactionDepth is back at 0.
            Assert.Equal(0, typeof(SmartCard).GetField("iTransactionDepth", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(card));
        }

        [Fact]
        public void TakesTheCommonNameOutOfASubject()
        {
            // A quoted CN keeps its comma and its O= part, and a subject with no CN is returned
            // unchanged.
            Assert.Equal("Erika Beispiel, O=Klinik", CertificateManager.getCNFromSubject("CN=\"Erika Beispiel, O=Klinik\", O=Klinik Beispiel"));
            Assert.Equal("Max Muster", CertificateManager.getCNFromSubject("CN=Max Muster, O=Praxis Muster"));
            Assert.Equal("O=Praxis", CertificateManager.getCNFromSubject("O=Praxis"));
        }
    }

    public class CertificateManagerTCOS2Tests : IClassFixture<TCOS2Card>
    {
        [Fact]
        public void ImportsACertificateIntoADeletableFile()
        {
            SmartCard card = new CardFactory().Connect(StandIn.Reader);
            X509Certificate2 other = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "other.cer"));
            // On the TCOS2 profile, the imported certificate's file is sized exactly to its DER
            // length and holds those bytes.
            Assert.True(CertificateManager.importCertOnly(other, Languages.German, card, "D2760000030102", "C000", "", true));
            Assert.Equal(other.RawData.Length, card.getFCPFromData(card.SelectFilebyID("C000", global::libPCSC.eFileInfo.FileInfo_FCP).Response).FileSize);
            Assert.Equal(other.RawData, card.readBinaryFile().Response);
        }
    }
}
