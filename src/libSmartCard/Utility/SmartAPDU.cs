using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace libSmartCard.Utility
{
    /* Command and response management class, including coloring. */
    [ComVisible(true)]
    public class SmartAPDUEventArgs : System.EventArgs
    {

        public string Message { get; set; }
        public OutputType OutputType { get; set; }

        public SmartAPDUEventArgs(string msg, OutputType type)
        {
            Message = msg;
            OutputType = type;
        }
    }

    /// <summary>
    /// Runs a script of card commands line by line and reports each step through OutputAdd.
    /// </summary>
    [ComVisible(true)]
    public class SmartAPDU
    {

        string[] myCommands;
        SmartCard myCard;
        DateTime myTime;

        /// <summary>
        /// Command and response management class, including coloring.
        /// </summary>
        /// <param name="commands">Command to Send</param>
        /// <param name="card">SmartCard</param>
        public SmartAPDU(string[] commands, SmartCard card)
        {
            myCommands = commands;
            myCard = card;
        }

        /* Definition of the EventHandler for the UIHandling */

        public event SmartAPDUOutputHandler OutputAdd;

        private void addOutput(object sender, SmartAPDUEventArgs e)
        {
            /* If events handler was defined from outside
             * start the method that calls all the EventHandlers
             * that are registered. */
            if (OutputAdd != null)
                this.OutputAdd(sender, e);
        }

        /* Beginn of the SmartCardCommunication */

        /// <summary>
        /// Sends the commands to the SmartCard.
        /// Check in response on 9000 (extended) OFF (false)
        /// </summary>
        public bool SendCommands()
        {
            return SendCommands(false);
        }

        /// <summary>
        /// Sends the commands to the SmartCard.
        /// </summary>
        /// <param name="bCheck9000">Check in response on 9000 (extended) OFF (false)
        /// 
        /// Set to ON (true), Commands need to end there response with SW 9000.
        /// </param>
        public bool SendCommands(bool bCheck9000)
        {
            // The timer also starts here, so timer_stop without an earlier timer_start measures
            // from the start of the script.
            myTime = DateTime.Now;

            // A null or empty script returns false and sends no output.
            if (myCommands == null || myCommands.Length == 0)
            {
                return false;
            }

            int iLine = 1;
            try
            {
                /* Look for each line */
                foreach (string eachLine in myCommands)
                {
                    /* only if there are content in the string */
                    if (eachLine.Length > 0)
                    {
                        /* comment lines, start with # or ; */
                        if (eachLine[0] == '#' || eachLine[0] == ';')
                        {
                            /* Tell the EventHandler to display the comment line with the color for 'Comment'. */
                            addOutput(this, new SmartAPDUEventArgs(eachLine, OutputType.Comment));

                        }
                        /* Looking for the command 'clearlog' */
                        else if (eachLine.StartsWith("clearlog", true, null))
                        {
                            /* Tell the EventHandler to 'clear the log', thus start with an empty log. */
                            addOutput(this, new SmartAPDUEventArgs("", OutputType.ClearLog));
                        }
                        else if (eachLine.StartsWith("timer_start:", true, null))
                        {
                            myTime = DateTime.Now;

                            addOutput(this, new SmartAPDUEventArgs(eachLine.Substring("timer_start:".Length), OutputType.Timer));
                        }

                        else if (eachLine.StartsWith("timer_stop:", true, null))
                        {
                            DateTime newTime = DateTime.Now;

                            TimeSpan diffTime = newTime.Subtract(myTime);

                            // The elapsed time is appended right after the text following
                            // "timer_stop:", with no separator added.
                            addOutput(this, new SmartAPDUEventArgs(eachLine.Substring("timer_stop:".Length) + diffTime.ToString(), OutputType.Timer));
                        }

                        /* Command for APDU Sending */
                        else if (eachLine.StartsWith("send:", true, null) || eachLine.StartsWith("s:", true, null))
                        {
                            /* With help of the Method 'parseSend' the commands string gets divided and send to the card.
                             * Furthermore, it disassembles the receives and check it against the commands expected response.
                             */
                            if (!(parseSend(eachLine, bCheck9000)))
                            {
                                /* If 'parseSend' set an error, then stop the processing and return. */
                                addOutput(this, new SmartAPDUEventArgs("Invalid Response, stop scripting !", OutputType.ResponseError));
                                // The script stops at the first failed send; lines after it are
                                // never run.
                                return false;
                            }
                        }
                        else
                        {
                            /* Other unrecognizable commands */
                            addOutput(this, new SmartAPDUEventArgs("Invalid Command in line " + iLine, OutputType.ResponseError));
                        }
                    }
                    else
                    {
                        // Empty lines are passed on as empty comments so the log keeps the
                        // script's line layout.
                        addOutput(this, new SmartAPDUEventArgs("", OutputType.Comment));
                    }
                    iLine++;
                }

                return true;
            }
            catch (SmartCardException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Method disassembles the commands string to send it to the card.
        /// It sends to the Card and checks the response.
        /// It also controls the EventHandling for the UI to display the results.
        /// </summary>
        /// <returns>True if the command/response was successfully, otherwise false.</returns>
        private bool parseSend(string sSend)
        {
            return parseSend(sSend, false);
        }

        /// <summary>
        /// Method disassembles the commands string to send it to the card.
        /// It sends to the Card and checks the response.
        /// It also controls the EventHandling for the UI to display the results.
        /// </summary>
        /// <param name="bCheck9000">Check in response on 9000 (extended) OFF (false)
        /// 
        /// Set to ON (true), Commands need to end there response with SW 9000.
        /// </param>
        /// <returns></returns>
        private bool parseSend(string sSend, bool bCheck9000)
        {
            /* Returns true by default, make sure that all went wrong and then state a false.
             * Not an efficient way but simpler in handling.
             */
            bool success = true;

            /* -------------------------
             * This part disassembles the string.
             * -------------------------
             */
            /* Defines the splitter by : and , for :00A40000023F00 or :00A40000,02,3F00 */
            char[] splitter = { ':', ',' };
            /* Controls the input for whitespaces */
            sSend = sSend.Replace(" ", "");
            /* Splits the string into several string objects. */
            string[] commands = sSend.Split(splitter);

            /* If 'commands' is NULL, or the command dont is a 'send' or 's' command or the commandlength is odd     */
            if (commands == null || ((!commands[0].StartsWith("send", true, null)) && (!commands[0].StartsWith("s", true, null)) || (commands.Length <= 1 || (commands[1].Length % 2 != 0))))
            {
                addOutput(this, new SmartAPDUEventArgs("Invalid Command in line ", OutputType.CommandError));
                // A malformed send line is only reported and returns true, so the script does not
                // stop.
                return true;
            }

            /* Controls the input and transforms all letters to uppercase
             * It is required for the HexStringToByte function
             */
            commands[1] = commands[1].ToUpper();

            int cmdPos;
            int numBytes;

            /* Special placeholders:
             * 
             * 'XX' = Number of characters to next end.  2 Chars = (2/2)-1 = 0
             * 'YY' = Number of characters to second end. 2 Chars = 0
             * -----
             */
            while (true)
            {
                /* Count all characters from XX to end. result/2-1
                 *  :00,02,3F,XX is 4/2-1 = 1
                 */
                if (commands[1].Contains("XX"))
                {
                    cmdPos = commands[1].IndexOf("XX");
                    // The placeholder and the two characters after it are counted off. For
                    // "00A4XX3F00", XX is at 4 and the length 10 gives (10-4)/2-1 = 2, so "02" is
                    // written in.
                    numBytes = (commands[1].Length - cmdPos) / 2 - 1;
                    commands[1] = commands[1].Remove(cmdPos, 2);
                    commands[1] = commands[1].Insert(cmdPos, numBytes.ToString("X2"));
                }
                /* Count all characters from YY to end. result/2-2
                 *  :00,02,3F,YY is 4/2-2 = 0
                 */
                else if (commands[1].Contains("YY"))
                {
                    cmdPos = commands[1].IndexOf("YY");
                    // Same as XX, but two more bytes are counted off. For "YY1234" the length 6
                    // gives 6/2-2 = 1, so "01" is written in.
                    numBytes = (commands[1].Length - cmdPos) / 2 - 2;
                    commands[1] = commands[1].Remove(cmdPos, 2);
                    commands[1] = commands[1].Insert(cmdPos, numBytes.ToString("X2"));
                }
                else
                {
                    break;
                }
            }

            // Letters were made upper case above for this conversion.
            byte[] command = SBConvert.HexStringToByte(commands[1]);

            /* -------------------------
             * End of disassembling the string to the commands.
             * ------------------------- 
             */
            if (command != null)
            {
                byte[] response;

                /* -------------------------
                 * This part Send the commands to the card.
                 * -------------------------
                 */
                try
                {
                    response = myCard.Transmit(command);

                    /* -------------------------
                     * End of sending the commands to the card.
                     * ------------------------- 
                     */

                    if (response == null)
                    {
                        /* When the response is NULL, something goes wrong.
                         * Tell the user and return false. 
                         */
                        addOutput(this, new SmartAPDUEventArgs("Response failure !!", OutputType.CommandError));
                        return false;
                    }

                    /* Present the sent commands to the user. */
                    addOutput(this, new SmartAPDUEventArgs("Sent: " + commands[1], OutputType.Resonse));
                    /* Present the received response to the user. */
                    addOutput(this, new SmartAPDUEventArgs("Recieved (" + (response.Length - 2) + "+2 bytes): " + SBConvert.HexValuesToHexString(response), OutputType.Resonse));

                    /* -------------------------
                     * This part checks the response.
                     * -------------------------
                     */

                    /* At the beginning count 0 changes to 1 at the first run in the loop.
                     * It acts as a marker for the split string operation.
                     * In the loop it tests if variable 0 in the array is greater then 1, and thus could contain responses.
                     */
                    int count = 0;

                    string sResponse = SBConvert.HexValuesToHexString(response);

                    // With bCheck9000 set, only 9000 counts as success, and any expected status
                    // words in the script line are ignored.
                    if (bCheck9000)
                    {
                        if (sResponse.EndsWith("9000"))
                        {
                            // Success !
                            addOutput(this, new SmartAPDUEventArgs("Response SW ok: 9000", OutputType.Resonse));
                        }
                        else
                        {
                            // Failure
                            addOutput(this, new SmartAPDUEventArgs("Response failure !!", OutputType.CommandError));
                            success = false;
                        }
                    }
                    /* If there are more then one strings separated by commas, loop. */
                    else if (commands.Length > 2)
                    {
                        // From the third field on, each one is an allowed status word; the reply
                        // must end with one of them. For "s:00A4,023F00,9000,6A82", both 9000 and
                        // 6A82 pass.
                        success = false;

                        /* Each string in the 'commands''array' */
                        foreach (string eachCommand in commands)
                        {

                            /* Is 'count' greater then 1, then check it against the last two bytes in the response. */
                            if (count++ > 1)
                            {
                                string str = SBConvert.HexValuesToHexString(response);
                                /* Checks that the response has at least two bytes,
                                 * then checks 'eachCommand' against the last two bytes.
                                 * 
                                 * If there was a match, the commands was successfully executed.
                                 */
                                if (str.Length >= 4 && (eachCommand.StartsWith(str.Substring(str.Length - 4), true, null)))
                                {
                                    addOutput(this, new SmartAPDUEventArgs("Response SW ok: " + eachCommand, OutputType.Resonse));
                                    success = true;
                                    break;
                                }
                            }
                        }
                        if (!success)
                        {
                            addOutput(this, new SmartAPDUEventArgs("Response failure !!", OutputType.CommandError));
                        }
                    }
                    else
                    {
                        /* If there were no responses in the command, give out the last two bytes of the response to the user and say it is ok.
                         * This relates to commands that do not have exceptions.
                         */
                        string str = SBConvert.HexValuesToHexString(response);
                        // Without any expected status words, every reply is accepted and only its
                        // last two bytes are shown.
                        addOutput(this, new SmartAPDUEventArgs("Response SW ok: " + str.Substring(str.Length - 4), OutputType.Resonse));
                    }

                }
                catch (SmartCardException)
                {
                    // A card error is logged and stops the script.
                    success = false;
                    addOutput(this, new SmartAPDUEventArgs("Bearbeitung abgebrochen !", OutputType.CommandError));
                }
            }
            else
            {
                addOutput(this, new SmartAPDUEventArgs("Invalid Command in line ", OutputType.CommandError));
            }

            return success;
        }
    }
}
