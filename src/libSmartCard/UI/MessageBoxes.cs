/*
 * Shows the program's standard Windows Forms message boxes. Every box takes its caption from the
 * shared static language object under the key global_phrase_Info, and the fixed success and
 * unknown-error texts are fetched from it the same way. The PIN result helpers turn a LoginReturn
 * into an information box on Success and an error box for every other value, reading their text
 * through get rather than getOrNot. Because the language object is static, setLanguage affects
 * every box opened afterwards anywhere in the process.
 */
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using libSmartCard.Utility;

namespace libSmartCard.UI
{
    /* Message boxes for the UI and the main program,
     * so that the end user can see what really happened on the smart card.
     * This includes also error messages.
     */
    [ComVisible(true)]
    public class MessageBoxes
    {
        /* Make Language things. */
        public static mL myLanguage = new mL(Languages.German);

        /// <summary>
        /// Replaces the shared language object instead of changing it, so only boxes opened after
        /// this call use the new language.
        /// </summary>
        public static void setLanguage(Languages l)
        {
            myLanguage = new mL(l);
        }

        /// <summary>
        /// Messagebox for Successfullmessage.
        /// </summary>
        public static void Success()
        {
            MessageBox.Show(myLanguage.getOrNot("mb_Success"), myLanguage.getOrNot("global_phrase_Info"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Shows the caller's text as given; unlike Success and ErrorUnknown, the message itself is
        /// not passed through the language object.
        /// </summary>
        public static void Error(string ErrorMessage)
        {
            MessageBox.Show(ErrorMessage, myLanguage.getOrNot("global_phrase_Info"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Messagebox for undefined errors.
        /// </summary>
        public static void ErrorUnknown()
        {
            MessageBox.Show(myLanguage.getOrNot("mb_Error"), myLanguage.getOrNot("global_phrase_Info"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Returns the pressed button as a DialogResult, which the caller tests to decide whether
        /// to go on.
        /// </summary>
        public static DialogResult OKCancel(string Message)
        {
            return MessageBox.Show(Message, myLanguage.getOrNot("global_phrase_Info"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
        }

        public static DialogResult YesNo(string Message)
        {
            return MessageBox.Show(Message, myLanguage.getOrNot("global_phrase_Info"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }

        public static void Info(string information)
        {
            MessageBox.Show(information, myLanguage.getOrNot("global_phrase_Info"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void result_PinInit(UIFunctions.LoginReturn result)
        {
            // Every LoginReturn other than Success, whatever its reason, ends in the same error
            // text.
            if (result == UIFunctions.LoginReturn.Success)
            {
                Info(myLanguage.get("global_PinInit_Success"));
            }
            else
            {
                Error(myLanguage.get("global_PinInit_Error"));
            }
        }

        public static void result_PinChange(UIFunctions.LoginReturn result)
        {
            if (result == UIFunctions.LoginReturn.Success)
            {
                Info(myLanguage.get("global_PinChange_Success"));
            }
            else
            {
                Error(myLanguage.get("global_PinChange_Error"));
            }
        }

        public static void result_PinReset(UIFunctions.LoginReturn result)
        {
            if (result == UIFunctions.LoginReturn.Success)
            {
                Info(myLanguage.get("global_PinReset_Success"));
            }
            else
            {
                Error(myLanguage.get("global_PinReset_Error"));
            }
        }
    }
}
