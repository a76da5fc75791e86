/*
 * Exercises SmartCard's file commands on connected cards. On the TCOS3 card a transparent file
 * goes from create through write, read, FCP read-back, deactivate and activate, resize, empty and
 * delete. The TCOS3 tests also cover selection by path and from the master file, and record files.
 * On the TCOS2 card FCPs are built and checked, a binary file, a record file and a directory are
 * created, and the flag bits of FCPs and access rules are read. Commands act on the currently
 * selected file, so each step depends on the select or create before it.
 */
using System.Linq;
using libPCSC;
using libSmartCard;
using libSmartCard.Types;
using Xunit;

namespace Tests.libSmartCard
{
    public class TCOS3FileTests : IClassFixture<TCOS3Card>
    {
        /// <summary>
        /// xUnit builds a fresh instance for each test, so each test connects anew to the card in
        /// the reader.
        /// </summary>
        private readonly SmartCard card = new CardFactory().Connect(StandIn.Reader);

        [Fact]
        public void KeepsATransparentFileFromCreateToDelete()
        {
            byte[] data = Enumerable.Range(0, 16).Select(i => (byte)i).ToArray();
            // The file is created inside this application, and later selects of C100 find it
            // there.
            Assert.True(card.SelectApplicationbyAppID("D2760000030102").Success);
            FCP fcp = card.createBinaryFCP(16, 0xC100, 0, LifeCycleStatus.OperationalActivated, InternalFileType.DataFile, false, false, ACL.Certificate_TCOS3);
            Assert.True(card.createFile(fcp).Success);
            // Creating the same ID again fails with 6A89, file already exists.
            Assert.Equal(0x6A89, (ushort)card.createFile(fcp).SW);
            Assert.True(card.writeBinaryFile(data).Success);
            Assert.Equal(data, card.readBinaryFile().Response);
            // With a count, readBinaryFile returns only the first bytes.
            Assert.Equal(new byte[] { 0, 1, 2 }, card.readBinaryFile(3).Response);

            // SelectFilebyID with FileInfo_FCP returns the FCP as its response, and getFCPFromData
            // parses it.
            FCP read = card.getFCPFromData(card.SelectFilebyID("C100", eFileInfo.FileInfo_FCP).Response);
            Assert.Equal(16, read.FileSize);
            Assert.Equal("C100", read.FileIDAsString);
            Assert.True(read.isBinaryFile);
            Assert.True(read.AccessRules.EveryOneRead());
            // deActivateFile and activateFile act on the current file. Each life-cycle state is
            // read back through a fresh select.
            Assert.True(card.deActivateFile().Success);
            Assert.Equal(LifeCycleStatus.OperationalDeactivated, card.getFCPFromData(card.SelectFilebyID("C100", eFileInfo.FileInfo_FCP).Response).LifeCycle);
            Assert.True(card.activateFile().Success);
            Assert.Equal(LifeCycleStatus.OperationalActivated, card.getFCPFromData(card.SelectFilebyID("C100", eFileInfo.FileInfo_FCP).Response).LifeCycle);

            // 600 bytes do not fit the 16-byte file. writeBinaryFileResize resizes the file with
            // the given ID before writing, and the read returns all 600 bytes; the byte cast wraps
            // i * 7.
            byte[] big = Enumerable.Range(0, 600).Select(i => (byte)(i * 7)).ToArray();
            Assert.True(card.writeBinaryFileResize(big, new byte[] { 0xC1, 0x00 }).Success);
            Assert.Equal(big, card.readBinaryFile().Response);
            // emptyFile keeps the file but sets every byte of its content to zero.
            Assert.True(card.emptyFile("C100").Success);
            Assert.All(card.readBinaryFile().Response, b => Assert.Equal(0, b));
            Assert.True(card.deleteFile("C100").Success);
            Assert.Equal(0x6A82, (ushort)card.SelectFilebyID("C100").SW);
            // After deletion, both select and delete report 6A82, file not found.
            Assert.Equal(0x6A82, (ushort)card.deleteFile("C100").SW);
        }

        [Fact]
        public void SelectsByPathAndBelowTheCurrentDF()
        {
            // The path gives slash-separated IDs starting at the master file. FileInfo_NONE asks
            // for no FCP in the response.
            Assert.True(card.SelectFilePath("3F00/4000/4531", eFileInfo.FileInfo_NONE).Success);
            Assert.Equal(0x7F, card.readBinaryFile(1).Response[0]);
            Assert.True(card.SelectMF().Success);
            Assert.True(card.SelectFilebyID(0x2F02).Success);
            // Selecting by ID from the master file finds 2F02 but not 4531, which lies under 4000.
            Assert.Equal(0x6A82, (ushort)card.SelectFilebyID(0x4531).SW);
        }

        [Fact]
        public void KeepsRecords()
        {
            Assert.True(card.SelectApplicationbyAppID("D2760000030102").Success);
            FCP fcp = card.createRecordFCP(128, 0xC200, 32, 4, 0, FileDescriptor.LinearFixed, LifeCycleStatus.OperationalActivated, InternalFileType.DataFile, false, false, ACL.TCOS3_ALL);
            Assert.True(card.createFile(fcp).Success);
            Assert.True(card.getFCPFromData(card.SelectFilebyID("C200", eFileInfo.FileInfo_FCP).Response).isRecord);
            Assert.True(card.appendRecord(new byte[] { 0x01, 0x02, 0x03 }).Success);
            Assert.True(card.appendRecord(new byte[] { 0x04, 0x05, 0x06 }).Success);
            // updateRecordIntNr takes the record number as text. Record 1 is rewritten with two
            // bytes and reads back as two bytes.
            Assert.True(card.updateRecordIntNr("1", new byte[] { 0x0A, 0x0B }).Success);
            Assert.Equal(new byte[] { 0x0A, 0x0B }, card.readRecord(1).Response);
            Assert.Equal(new byte[] { 0x04, 0x05, 0x06 }, card.readRecordIntNr("2").Response);
            // searchRecord answers with the number of the matching record: 05 is in record 2.
            Assert.Equal(new byte[] { 0x02 }, card.searchRecord(new byte[] { 0x05 }).Response);
            Assert.True(card.eraseRecord("2").Success);
            // Erasing record 2 leaves zeros of its old length, three bytes.
            Assert.Equal(new byte[3], card.readRecord(2).Response);
            // Only two records were appended, so record 3 gives 6A83, record not found.
            Assert.Equal(0x6A83, (ushort)card.readRecord(3).SW);
            // Without an ID, deleteFile removes the currently selected file.
            Assert.True(card.deleteFile().Success);
        }
    }

    public class TCOS2FileTests : IClassFixture<TCOS2Card>
    {
        private readonly SmartCard card = new CardFactory().Connect(StandIn.Reader);

        [Fact]
        public void CreatesAFileFromItsFCP()
        {
            FCP fcp = card.createBinaryFCP(16, 0x4721, 0, LifeCycleStatus.OperationalActivated, InternalFileType.DataFile, false, false, ACL.TCOS2_ALL);
            // The FCP data starts with the template tag 0x62.
            Assert.Equal(0x62, fcp.DATA[0]);
            Assert.Equal("4721", fcp.FileIDAsString);
            Assert.Equal(16, fcp.FileSize);
            Assert.True(card.createFile(fcp).Success);
            Assert.True(card.SelectFilebyID(0x4721).Success);
            Assert.True(card.writeBinaryFile(new byte[] { 1, 2, 3 }).Success);
            Assert.Equal(new byte[] { 1, 2, 3 }, card.readBinaryFile(3).Response);

            // 64 bytes in 32-byte records give a RecordCount of 2.
            FCP records = card.createRecordFCP(64, 0x4723, 32, 2, 0, FileDescriptor.LinearFixed, LifeCycleStatus.OperationalActivated, InternalFileType.DataFile, false, false, ACL.TCOS2_ALL);
            Assert.True(records.isRecord);
            Assert.Equal(2, records.RecordCount);
            Assert.True(card.createFile(records).Success);
            Assert.True(card.appendRecord(new byte[] { 1, 2 }).Success);
            Assert.Equal(new byte[] { 1, 2 }, card.readRecord(1).Response);
        }

        [Fact]
        public void ReadsTheBitsOfFileTypesAndAccessModes()
        {
            // The two FCPs differ only in the last byte: C0 sets both flags, and 80 sets only the
            // password flag.
            FCP password = new FCP_TCOS2(HelperClass.HexStringToByte("6204850201C0"));
            Assert.True(password.isPasswordFile && password.isKeyFile);
            password = new FCP_TCOS2(HelperClass.HexStringToByte("620485020180"));
            Assert.True(password.isPasswordFile);
            Assert.False(password.isKeyFile);
            // The two rules differ in one byte, 01 against 10, and only the first lets everyone
            // read.
            Assert.True(new AccessRuleObject(HelperClass.HexStringToByte("AB058001019000")).EveryOneRead());
            Assert.False(new AccessRuleObject(HelperClass.HexStringToByte("AB058001109000")).EveryOneRead());
        }

        [Fact]
        public void CreatesADirectoryWithItsName()
        {
            FCP fcp = card.createDirectoryFCP(HelperClass.HexStringToByte("D2760000990001"), 0x4722, LifeCycleStatus.OperationalActivated, ACL.TCOS2_ALL);
            Assert.True(fcp.isDirectory);
            // The ACL bytes appear unchanged as the 86 child of the FCP.
            Assert.Equal(ACL.TCOS2_ALL.myBytes, new TLVObject(fcp.DATA).getSubObject(0x86).TLV);
            Assert.True(card.SelectMF().Success);
            Assert.True(card.createFile(fcp).Success);
            // Returns to the master file before selecting by name, so the new directory is found
            // by its AID.
            Assert.True(card.SelectMF().Success);
            Assert.True(card.SelectApplicationbyAppID("D2760000990001").Success);
        }
    }
}
