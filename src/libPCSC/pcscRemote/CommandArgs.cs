using System;

namespace libPCSC.pcscRemote
{
    /// <summary>
    /// This class means a supplement to the class EventArgs.
    /// It is used to transfer a command from the remote host to the HBA.
    /// This class includes the receive adress, the command itself, a key,
    /// by which the HBA can authenticate the remote host 
    /// and an id to identify the command 
    /// (to pair the current input command with its corresponding answer to deliver).
    /// </summary>
    public class CommandArgs : EventArgs
    {
#region Variablen

        /// <summary>
        /// The receive adress.
        /// </summary>
        private Target dad;

        /// <summary>
        /// The command itself.
        /// </summary>
        private string command = "";

        /// <summary>
        /// An id to identify the command 
        /// (to pair the current input command with its corresponding answer to deliver).
        /// </summary>
        private int id = -1;

        /// <summary>
        /// A bool which saves if the command is valid.
        /// </summary>
        private bool valid;

        /// <summary>
        /// The apdu command.
        /// </summary>
        private string apdu = "";

        /// <summary>
        /// The key to authenticate the remote host.
        /// </summary>
        private string hash = "";

#endregion

#region Properties

        /// <summary>
        /// True if the command is valid, false otherwise.
        /// </summary>
        public bool Valid
        {
            get{ return valid; }
        }

        /// <summary>
        /// The command itself as a string.
        /// </summary>
        public string Command
        {
            get{ return command; }
        }

        /// <summary>
        /// The apdu command as a string.
        /// </summary>
        public string APDUasString
        {
            get{ return apdu; }
        }

        /// <summary>
        /// The apdu command as a byte array.
        /// </summary>
        public byte[] APDU
        {
            // Returns null when the command is not valid, so callers must check Valid or handle
            // null.
            get{ if(valid) return HelperClass.HexStringToByte(apdu); return null; }
        }

        /// <summary>
        /// The key to authenticate the remote host as a string.
        /// </summary>
        public string Hash
        {
            get{ return hash; }
        }

        /// <summary>
        /// The id of this command as a string.
        /// </summary>
        public int ID
        {
            get{ return id; }
        }

        /// <summary>
        /// The receive adress as a string.
        /// </summary>
        public string DADasString
        {
            // A missing DAD field leaves the enum at its default of 0.
            get{ return dad.ToString(); }
        }

        /// <summary>
        /// The receive adress as a Target (enum) value.
        /// </summary>
        public Target DAD
        {
            get{ return dad; }
        }

        #endregion

        /// <summary>
        /// Parses a request of '&amp;'-separated fields such as
        /// "ID=7&amp;CAPDU=00A4&amp;DAD=2&amp;HASH=ab". Any exception while parsing leaves the
        /// instance with Valid false instead of propagating.
        /// </summary>
        public CommandArgs(string sCommand)
            : base()
        {
            try
            {
                command = sCommand;
                char[] delimiterChars = { '&' };
                string[] cmds = sCommand.Split(delimiterChars);
                foreach (string s in cmds)
                {
                    // Each prefix is matched case-insensitively and its value starts one character
                    // after the prefix, so the separator character itself is skipped without being
                    // checked. A repeated field overwrites the earlier one; unknown fields are
                    // ignored.
                    if (s.ToUpper().StartsWith("ID"))
                        id = Convert.ToInt32(s.Substring(3));
                    else if (s.ToUpper().StartsWith("CAPDU"))
                        apdu = s.Substring(6);
                    else if (s.ToUpper().StartsWith("DAD"))
                        dad = (Target)Convert.ToInt32(s.Substring(4));
                    else if (s.ToUpper().StartsWith("HASH"))
                        hash = s.Substring(5);
                }
                // Valid needs a non-empty APDU that parses as hex, a DAD between 0 and 3, and an
                // ID of zero or more; a missing ID keeps its initial -1 and so fails this check.
                // The hash is not part of validity.
                valid = !(HelperClass.HexStringToByte(apdu) == null || apdu == "" || (int)dad < 0 || (int)dad > 3 || id < 0);
            }
            catch (Exception)
            {
                valid = false;
            }
        }
    }
}
