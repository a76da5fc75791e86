using System;
using System.Windows.Forms;
using libSmartCard.Utility;

namespace libSmartCard.UI
{
    /// <summary>
    /// The PIN dialogs: each asks for the PINs it needs (PinEnter, or the reader's PIN pad), runs
    /// the card command and says how it went.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public static class UIFunctions
    {
        public enum LoginReturn
        {
            Success,
            LoggedIn,
            Cancelled,
            WrongTry,
            Locked,
            CardRemoved,
            ConnError,
            PinVerifyError
        }

        /// <summary>
        /// Asks for one PIN; null when the user cancels.
        /// </summary>
        private static byte[] askPin(string sTextKey, string sPinName, int iMinLen, int iMaxLen, bool bDigitsOnly)
        {
            using (PinEnter pe = new PinEnter(MessageBoxes.myLanguage.get(sTextKey).Replace("%%%", sPinName), iMinLen, iMaxLen, true, bDigitsOnly))
            {
                if (pe.ShowDialog() != DialogResult.OK)
                    return null;
                return pe.MyPin;
            }
        }

        /// <summary>
        /// Asks for the new PIN and its repetition until both agree, and checks it against the
        /// rules. Null when the user cancels or the rules refuse it (result says which).
        /// </summary>
        private static byte[] askNewPin(string sPinName, int iMinLen, int iMaxLen, PinVerify Verifier, bool bDigitsOnly, out PinRuleReturnValue ReturnValue, out LoginReturn result)
        {
            ReturnValue = new PinRuleReturnValue(null, PinVerifyReturn.NoRules);
            result = LoginReturn.Cancelled;
            byte[] bNew, bRepeat;
            do
            {
                bNew = askPin("uf_newpin", sPinName, iMinLen, iMaxLen, bDigitsOnly);
                if (bNew == null)
                    return null;
                bRepeat = askPin("uf_repeatpin", sPinName, iMinLen, iMaxLen, bDigitsOnly);
                if (bRepeat == null)
                    return null;
            } while (!libPCSC.HelperClass.EqualArray(bNew, bRepeat));
            if (Verifier != null)
            {
                PinVerifyReturn verified = Verifier.Verify(libPCSC.HelperClass.HexValuesToString(bNew), iMinLen, iMaxLen, out ReturnValue);
                if (verified != PinVerifyReturn.Ok && verified != PinVerifyReturn.NoRules)
                {
                    result = LoginReturn.PinVerifyError;
                    return null;
                }
            }
            return bNew;
        }

        /// <summary>
        /// 9000 logged in; 63C0 or 6983 locked; 63Cx a wrong PIN with x tries left; no answer at
        /// all means the card is gone.
        /// </summary>
        private static LoginReturn fromCard(CardResponse r)
        {
            if (r == null)
                return LoginReturn.ConnError;
            if (r.Success)
                return LoginReturn.LoggedIn;
            int sw = r.SW & 0xFFFF;
            if (sw == 0x63C0 || sw == 0x6983)
                return LoginReturn.Locked;
            if ((sw & 0xFFF0) == 0x63C0)
                return LoginReturn.WrongTry;
            if (sw == 0)
                return LoginReturn.CardRemoved;
            return LoginReturn.ConnError;
        }

        public static LoginReturn doPinLogin(byte bPinID, string sPinName, SmartCard Card, int iMinLen, int iMaxLen, PinVerify Verifier, bool bDigitsOnly, out PinRuleReturnValue ReturnValue)
        {
            ReturnValue = new PinRuleReturnValue(null, PinVerifyReturn.NoRules);
            try
            {
                byte[] bPin = askPin("uf_pin", sPinName, iMinLen, iMaxLen, bDigitsOnly);
                if (bPin == null)
                    return LoginReturn.Cancelled;
                return fromCard(Card.Login(bPinID, bPin));
            }
            catch (Exception)
            {
                return LoginReturn.ConnError;
            }
        }

        public static LoginReturn doPinChange(byte bPinID, string sPinName, SmartCard Card, int iMinLen, int iMaxLen, bool bPinPad, PinVerify Verifier, bool bDigitsOnly, out PinRuleReturnValue ReturnValue)
        {
            return doPinChange(bPinID, sPinName, Card, iMinLen, iMaxLen, bPinPad, "", Verifier, bDigitsOnly, out ReturnValue);
        }

        /// <summary>
        /// Changes the PIN; with sMode "transport" the old PIN asked for is the transport PIN, and
        /// the change activates the PIN.
        /// </summary>
        public static LoginReturn doPinChange(byte bPinID, string sPinName, SmartCard Card, int iMinLen, int iMaxLen, bool bPinPad, string sMode, PinVerify Verifier, bool bDigitsOnly, out PinRuleReturnValue ReturnValue)
        {
            ReturnValue = new PinRuleReturnValue(null, PinVerifyReturn.NoRules);
            try
            {
                if (bPinPad)
                    return fromCard(sMode == "transport" ? Card.initPinPinPad(bPinID, null, iMinLen, iMaxLen) : Card.ChangePinPinPad(bPinID, iMinLen, iMaxLen));
                byte[] bOld = askPin(sMode == "transport" ? "uf_transportpin" : "uf_oldpin", sPinName, iMinLen, iMaxLen, bDigitsOnly);
                if (bOld == null)
                    return LoginReturn.Cancelled;
                LoginReturn result;
                byte[] bNew = askNewPin(sPinName, iMinLen, iMaxLen, Verifier, bDigitsOnly, out ReturnValue, out result);
                if (bNew == null)
                    return result;
                return fromCard(Card.ChangePin(bPinID, bOld, bNew));
            }
            catch (Exception)
            {
                return LoginReturn.ConnError;
            }
        }

        /// <summary>
        /// Unlocks the PIN with the PUK and sets a new PIN; with bUseFBZ only the retry counter
        /// is reset and the PIN stays as it was.
        /// </summary>
        public static LoginReturn doPinResetHBA(byte bPinID, string sPinName, string sPukName, SmartCard Card, int iPinMinLen, int iPinMaxLen, int iPukMinLen, int iPukMaxLen, bool bPinPad, PinVerify Verifier, bool bDigitsOnly, out PinRuleReturnValue ReturnValue, bool bUseFBZ)
        {
            ReturnValue = new PinRuleReturnValue(null, PinVerifyReturn.NoRules);
            try
            {
                if (bPinPad)
                    return fromCard(Card.resetPinPinPad(bPinID, iPinMinLen, iPinMaxLen));
                byte[] bPuk = askPin("uf_pin", sPukName, iPukMinLen, iPukMaxLen, bDigitsOnly);
                if (bPuk == null)
                    return LoginReturn.Cancelled;
                byte[] bNew = null;
                if (!bUseFBZ)
                {
                    LoginReturn result;
                    bNew = askNewPin(sPinName, iPinMinLen, iPinMaxLen, Verifier, bDigitsOnly, out ReturnValue, out result);
                    if (bNew == null)
                        return result;
                }
                return fromCard(Card.resetPin(bPinID, bPuk, bNew));
            }
            catch (Exception)
            {
                return LoginReturn.ConnError;
            }
        }
    }
}
