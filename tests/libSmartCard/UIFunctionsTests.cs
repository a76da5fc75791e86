/*
 * Runs UIFunctions' PIN login, change and reset flows against the HBA card with scripted dialog
 * answers and checks the LoginReturn of each. The login helper opens a User holding the answers
 * for one doPinLogin call. Steps build on each other: PIN and counter changes made early decide
 * what later calls return.
 */
using libPCSC;
using libSmartCard;
using libSmartCard.UI;
using libSmartCard.Utility;
using Xunit;

namespace Tests.libSmartCard
{
    /// <summary>
    /// The PIN dialogs against the HBA stand-in (PIN.CH 123456, PUK 12345678), answered as a
    /// user would.
    /// </summary>
    public class UIFunctionsTests : IClassFixture<HBACard>
    {
        private readonly SmartCard card = new CardFactory().Connect(StandIn.Reader);
        /// <summary>
        /// Receives the out value of each flow; only RefusesANewPinThatBreaksTheRules reads it.
        /// </summary>
        private PinRuleReturnValue rv;

        private UIFunctions.LoginReturn login(params string[] answers)
        {
            using (new User(answers))
                return UIFunctions.doPinLogin(0x01, "PIN.CH", card, 6, 8, null, true, out rv);
        }

        [Fact]
        public void ChangesAndUnlocksThePin()
        {
            Assert.Equal(UIFunctions.LoginReturn.LoggedIn, login("123456"));
            Assert.Equal(UIFunctions.LoginReturn.WrongTry, login("111111"));
            // A null answer cancels the dialog, giving Cancelled.
            Assert.Equal(UIFunctions.LoginReturn.Cancelled, login(new string[] { null }));

            // Old PIN, new PIN, a mismatching confirmation, then new PIN and confirmation again:
            // the mismatch makes the dialog ask for both once more, so five prompts are seen.
            using (User user = new User("123456", "654321", "999999", "654321", "654321"))
            {
                Assert.Equal(UIFunctions.LoginReturn.LoggedIn, UIFunctions.doPinChange(0x01, "PIN.CH", card, 6, 8, false, null, true, out rv));
                Assert.Contains("Geben Sie die bisherige PIN.CH ein:", user.Seen[0]);
                Assert.Equal(5, user.Seen.Count);
            }
            Assert.Equal(UIFunctions.LoginReturn.LoggedIn, login("654321"));

            // After the successful login the count is 3; two wrong tries leave 1, the third locks,
            // and after that even the right PIN returns Locked.
            login("000000"); login("000000");
            Assert.Equal(UIFunctions.LoginReturn.Locked, login("000000"));
            Assert.Equal(UIFunctions.LoginReturn.Locked, login("654321"));
            // With true as last argument only the PUK is asked for and the counter goes back to 3;
            // with false a new PIN is asked for twice.
            using (new User("12345678"))
                Assert.Equal(UIFunctions.LoginReturn.LoggedIn, UIFunctions.doPinResetHBA(0x01, "PIN.CH", "PUK", card, 6, 8, 6, 8, false, null, true, out rv, true));
            Assert.Equal(3, card.getPinStatus(0x01).RetryCount);
            using (new User("11111111"))
                Assert.Equal(UIFunctions.LoginReturn.WrongTry, UIFunctions.doPinResetHBA(0x01, "PIN.CH", "PUK", card, 6, 8, 6, 8, false, null, true, out rv, true));
            using (new User("12345678", "13579135", "13579135"))
                Assert.Equal(UIFunctions.LoginReturn.LoggedIn, UIFunctions.doPinResetHBA(0x01, "PIN.CH", "PUK", card, 6, 8, 6, 8, false, null, true, out rv, false));
            Assert.Equal(UIFunctions.LoginReturn.LoggedIn, login("13579135"));
            // Cancelling the new PIN after a correct PUK returns Cancelled.
            using (new User("12345678", null))
                Assert.Equal(UIFunctions.LoginReturn.Cancelled, UIFunctions.doPinResetHBA(0x01, "PIN.CH", "PUK", card, 6, 8, 6, 8, false, null, true, out rv, false));
        }

        [Fact]
        public void RefusesANewPinThatBreaksTheRules()
        {
            PinVerify rules = new PinVerify();
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rules" + System.Guid.NewGuid().ToString("N")) + System.IO.Path.DirectorySeparatorChar;
            System.IO.Directory.CreateDirectory(dir);
            // ^(\d)\1+$ matches a digit repeated to the end, so 111111 matches and the change ends
            // in PinVerifyError with RuledOut.
            System.IO.File.WriteAllText(dir + "libPinVerifyRules.xml", "<rules><VerifyRule><id>1</id><ruletype>0</ruletype><expression>^(\\d)\\1+$</expression><enabled>1</enabled></VerifyRule></rules>");
            Assert.True(rules.Init(dir));
            using (new User("123456", "111111", "111111"))
                Assert.Equal(UIFunctions.LoginReturn.PinVerifyError, UIFunctions.doPinChange(0x01, "PIN.CH", card, 6, 8, false, rules, true, out rv));
            Assert.Equal(PinVerifyReturn.RuledOut, rv.Value);
        }
    }

    public class UIFunctionsTransportTests : System.IDisposable
    {
        /// <summary>
        /// Created per test and removed in Dispose; this class uses no fixture.
        /// </summary>
        private readonly StandIn myCard = new StandIn("HBA-transport");

        [Fact]
        public void ActivatesTheTransportPin()
        {
            SmartCard card = new CardFactory().Connect(StandIn.Reader);
            PinRuleReturnValue rv;
            using (User user = new User("000000", "246810", "246810"))
            {
                // The transport overload takes 000000 as current PIN under a Transport-PIN prompt,
                // then the new PIN twice.
                Assert.Equal(UIFunctions.LoginReturn.LoggedIn, UIFunctions.doPinChange(0x01, "PIN.CH", card, 6, 8, false, "transport", null, true, out rv));
                Assert.Contains("Transport-PIN", user.Seen[0]);
            }
            Assert.False(card.getPinStatus(0x01).NullPin);
        }

        public void Dispose()
        {
            myCard.Remove();
        }
    }
}
