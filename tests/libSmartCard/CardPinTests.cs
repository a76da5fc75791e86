/*
 * Drives PIN verification, change and unblocking on HBA, SMCB and TCOS3 cards and checks the retry
 * counters after each step. Counters and states are read through getPinStatus, and PIN strings are
 * converted with HelperClass.StringToHexValues before they go to the card. The PIN-pad methods are
 * only checked for the status word they return.
 */
using libPCSC;
using libSmartCard;
using Xunit;

namespace Tests.libSmartCard
{
    public class HBAPinTests : IClassFixture<HBACard>
    {
        private readonly SmartCard card = new CardFactory().Connect(StandIn.Reader);

        private static byte[] Pin(string s) { return HelperClass.StringToHexValues(s); }

        [Fact]
        public void ChangesAndUnlocksPIN_CH()
        {
            Assert.Equal(3, card.getPinStatus(0x01).RetryCount);
            Assert.Equal(10, card.getPinStatus(0x02).RetryCount);
            CardResponse wrong = card.Login(0x01, Pin("999999"));
            // SW 63Cx carries the tries left in x, 63C2 here. The correct PIN brings the count
            // back to 3, so the three wrong logins with the old PIN below give 63C2, 63C1, 63C0
            // and lock it.
            Assert.Equal(0x63C2, (ushort)wrong.SW);
            Assert.Equal(2, card.getPinStatus(0x01).RetryCount);
            Assert.True(card.Login(0x01, Pin("123456")).Success);
            Assert.True(card.ChangePin(0x01, Pin("123456"), Pin("13572468")).Success);
            Assert.False(card.Login(0x01, Pin("123456")).Success);
            Assert.False(card.Login(0x01, Pin("123456")).Success);
            Assert.Equal(0x63C0, (ushort)card.Login(0x01, Pin("123456")).SW);
            Assert.True(card.getPinStatus(0x01).Locked);

            // A wrong PUK is refused; 0x02 reads 10 before and 9 after the wrong and the right
            // reset together, then 8 after one more.
            Assert.False(card.resetPin(0x01, Pin("11111111"), Pin("24681357")).Success);
            Assert.True(card.resetPin(0x01, Pin("12345678"), Pin("24681357")).Success);
            Assert.Equal(9, card.getPinStatus(0x02).RetryCount);
            Assert.True(card.Login(0x01, Pin("24681357")).Success);
            // A null new PIN resets the counter without setting a PIN; the QES test shows the
            // count going back to 3 this way.
            Assert.True(card.resetPin(0x01, Pin("12345678"), null).Success);
            Assert.Equal(8, card.getPinStatus(0x02).RetryCount);
        }

        [Fact]
        public void UnlocksPIN_QESWithItsPUK()
        {
            Assert.True(card.getPinStatus(0x81).Found);
            Assert.Equal(10, card.getPinStatus(0x82).RetryCount);
            card.SelectApplicationbyAppID("D27600006601");
            card.Login(0x81, Pin("000000"));
            // One wrong try drops 0x81 from 3 to 2; resetPin with null restores 3, and the two
            // resets leave 0x82 at 8 of 10.
            Assert.Equal(2, card.getPinStatus(0x81).RetryCount);
            Assert.True(card.resetPin(0x81, Pin("87654321"), null).Success);
            Assert.Equal(3, card.getPinStatus(0x81).RetryCount);
            Assert.True(card.resetPin(0x81, Pin("87654321"), Pin("11223344")).Success);
            card.SelectApplicationbyAppID("D27600006601");
            Assert.True(card.Login(0x81, Pin("11223344")).Success);
            Assert.Equal(8, card.getPinStatus(0x82).RetryCount);
        }

        [Fact]
        public void HasNoPinPadOnTheVirtualReader()
        {
            // The virtual reader answers 0x6400 to each PIN-pad method.
            Assert.Equal(0x6400, card.LoginPinPad(0x01, 6, 8).SW);
            Assert.Equal(0x6400, card.ChangePinPinPad(0x01, 6, 8).SW);
            Assert.Equal(0x6400, card.resetPinPinPad(0x01, 6, 8).SW);
        }
    }

    /// <summary>
    /// Not a class fixture: the StandIn is created per test instance and removed in Dispose, which
    /// xUnit calls after each test.
    /// </summary>
    public class HBATransportPinTests : System.IDisposable
    {
        private readonly StandIn myCard = new StandIn("HBA-transport");

        [Fact]
        public void ActivatesTheTransportPin()
        {
            SmartCard card = new CardFactory().Connect(StandIn.Reader);
            PinStatus status = card.getPinStatus(0x01);
            // A transport card starts with NullPin set; ChangePin accepts only 000000 as the old
            // value, and afterwards the PIN has 3 tries and NullPin is cleared.
            Assert.True(status.NullPin);
            Assert.False(card.ChangePin(0x01, HelperClass.StringToHexValues("111111"), HelperClass.StringToHexValues("123456")).Success);
            Assert.True(card.ChangePin(0x01, HelperClass.StringToHexValues("000000"), HelperClass.StringToHexValues("123456")).Success);
            Assert.False(card.getPinStatus(0x01).NullPin);
            Assert.Equal(3, card.getPinStatus(0x01).RetryCount);
        }

        public void Dispose()
        {
            myCard.Remove();
        }
    }

    public class SMCBPinTests : IClassFixture<SMCBCard>
    {
        [Fact]
        public void UnlocksTheLocalPinInItsOwnApplication()
        {
            SmartCard card = new CardFactory().Connect(StandIn.Reader);
            Assert.Equal("Institutionskarte", card.getCardType());
            Assert.True(card.getPinStatus(0x81).Found);
            Assert.True(card.resetPin(0x81, HelperClass.StringToHexValues("87654321"), null).Success);
            Assert.Equal(9, card.getPinStatus(0x82).RetryCount);
        }
    }

    public class TCOSPinTests : IClassFixture<TCOS3Card>
    {
        [Fact]
        public void VerifiesChangesAndUnlocksTheGlobalPin()
        {
            SmartCard card = new CardFactory().Connect(StandIn.Reader);
            Assert.Equal(3, card.getPinStatus(0x00).RetryCount);
            Assert.Equal(0x63C2, (ushort)card.Login(0x00, HelperClass.StringToHexValues("000000")).SW);
            Assert.Equal(2, card.getPinStatus(0x00).RetryCount);
            Assert.True(card.Login(0x00, HelperClass.StringToHexValues("123456")).Success);
            // A correct PIN sets the count back to 3 after the failed try left 2.
            Assert.Equal(3, card.getPinStatus(0x00).RetryCount);
            Assert.True(card.ChangePin(0x00, HelperClass.StringToHexValues("123456"), HelperClass.StringToHexValues("654321")).Success);
            Assert.True(card.resetPin(0x00, HelperClass.StringToHexValues("12345678"), HelperClass.StringToHexValues("112233")).Success);
            Assert.True(card.Login(0x00, HelperClass.StringToHexValues("112233")).Success);
            // A missing PIN 0x05 is reported through Found rather than an exception.
            Assert.False(card.getPinStatus(0x05).Found);
            Assert.Equal(0x6400, card.LoginPinPad(0x00, 6, 8).SW);
        }
    }
}
