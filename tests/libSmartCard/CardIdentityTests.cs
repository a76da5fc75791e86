/*
 * Checks what CardFactory.Connect reports about the card in StandIn.Reader under three card
 * fixtures: number, type, version, chip and flags, plus, for the TCOS3 card, its application list,
 * directory contents and raw APDU exchange. xUnit builds a new test class instance for each test,
 * so the card field connects afresh each time. The casts to SmartCard_TCOS3 and SmartCard_HBA_Base
 * also fail the test unless the factory returned that subclass.
 */
using System.Linq;
using libPCSC;
using libSmartCard;
using Xunit;

namespace Tests.libSmartCard
{
    public class TCOS3IdentityTests : IClassFixture<TCOS3Card>
    {
        private readonly SmartCard card = new CardFactory().Connect(StandIn.Reader);

        [Fact]
        public void ReadsWhatTheCardIs()
        {
            Assert.Equal("8949010000123456789", card.getCardNumber());
            Assert.Equal("NetKey 3.0", card.getCardType());
            Assert.Equal(3, card.getMajorVersion());
            Assert.Equal(1, card.getMinorVersion());
            Assert.True(card.TCOS);
            Assert.False(card.isECC);
            Assert.False(card.isHBA());
            Assert.Equal("Infineon SLE 66CX642P", card.getChipType());
            SmartCard_TCOS3 tcos3 = (SmartCard_TCOS3)card;
            // Single() fails the test unless the list read through file id 0x2F00 has exactly one
            // entry.
            Assert.Equal("D2760000030102", tcos3.ListApplications(0x2F00).Single().AID);
            Assert.Equal("NKS V3.0", tcos3.ListApplications(0x2F00).Single().Name);
        }

        [Fact]
        public void ListsTheFilesOfTheSelectedDF()
        {
            Assert.True(card.SelectMF().Success);
            // ListFiles gives the file ids of the currently selected DF as hex strings, so the
            // result changes once the application is selected below.
            Assert.Equal(new[] { "2F00", "2F02", "0013" }, card.ListFiles());
            Assert.True(card.SelectApplicationbyAppID("D2760000030102").Success);
            Assert.Equal(new[] { "4531", "C000" }, card.ListFiles());
            // 0x2F05 is not among the files listed under the MF, and ListApplications is expected
            // to return null for it rather than throw.
            Assert.Null(((SmartCard_TCOS3)card).ListApplications(0x2F05));
        }

        [Fact]
        public void RawCommandsGoThroughInATransaction()
        {
            // Begin is called twice and End three times; the last assertion checks that a plain
            // Transmit still works afterwards. Status words follow ISO 7816-4: 9000 success, 6A82
            // file not found, 6D00 instruction not supported.
            card.BeginTransaction();
            card.BeginTransaction();
            byte[] answer = card.Transmit(HelperClass.HexStringToByte("00A4040C07D2760000030102"));
            card.EndTransaction();
            byte[] missing = card.Transmit(HelperClass.HexStringToByte("00A4040C02DEAD"));
            card.EndTransaction();
            card.EndTransaction();
            Assert.Equal(new byte[] { 0x90, 0x00 }, answer);
            Assert.Equal(new byte[] { 0x6A, 0x82 }, missing);
            Assert.Equal(new byte[] { 0x6D, 0x00 }, card.Transmit(new byte[] { 0x00, 0x99, 0x00, 0x00 }));
        }
    }

    public class TCOS4IdentityTests : IClassFixture<TCOS4Card>
    {
        [Fact]
        public void TakesTheVersionFromTheCardInfo()
        {
            SmartCard card = new CardFactory().Connect(StandIn.Reader);
            // Major and minor come from the card information, so they read 3.4 although the type
            // string names version 4.
            Assert.Equal(3, card.getMajorVersion());
            Assert.Equal(4, card.getMinorVersion());
            Assert.True(card.isECC);
            Assert.Equal("TCOS 4 IDLM", card.getCardType());
            Assert.Equal("Infineon SLE 78CLX1440P", card.getChipType());
        }
    }

    public class HBAIdentityTests : IClassFixture<HBACard>
    {
        [Fact]
        public void NamesTheCardAndItsPins()
        {
            SmartCard_HBA_Base card = (SmartCard_HBA_Base)new CardFactory().Connect(StandIn.Reader);
            Assert.Equal("80276001081234567890", card.getCardNumber());
            Assert.Equal("elektronischer Arztausweis", card.getCardType());
            Assert.True(card.TCOS);
            Assert.True(card.isHBA());
            // The name depends on card number and AID together: AID D27600014601 yields PIN.CH for
            // this card's number but PIN.SMC for another, and true asks for the PUK's name.
            Assert.Equal("PIN.CH", card.getPinName(card.getCardNumber(), "D27600014601", false));
            Assert.Equal("PIN.QES", card.getPinName(card.getCardNumber(), "D27600006601", false));
            Assert.Equal("PUK", card.getPinName(card.getCardNumber(), "D27600006601", true));
            Assert.Equal("PIN.SMC", card.getPinName("80276001731234567890", "D27600014601", false));
            Assert.Equal(StandIn.Reader, card.Reader);
        }
    }
}
