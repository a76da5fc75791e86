/*
 * Holds the description of one key as hex-string fields exposed to COM. Two read-only properties
 * turn the stored strings into numbers through SBConvert. Every other member stores and returns
 * its string or flag exactly as set.
 */
namespace libSmartCard.Utility
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class CRKeyInfo
    {
        private string pinid;
        private string name;
        private string aid;
        private string keylen;
        private string keyDFile;
        private string keyFile;
        private bool globalKey;

        public string KeyDFile
        {
            get
            {
                return keyDFile;
            }
            set
            {
                keyDFile = value;
            }
        }
        /// <summary>
        /// Converts keyDFile with SBConvert.HexStringToByte and casts the BytesToInt result to
        /// short, so only its low 16 bits are kept. A null conversion yields 0, which a caller
        /// cannot tell apart from a real value of 0.
        /// </summary>
        public short KeyDFileAsShort
        {
            get
            {
                byte[] bKeyDFile = SBConvert.HexStringToByte(this.keyDFile);
                if (bKeyDFile == null)
                    return 0;
                return (short)SBConvert.BytesToInt(bKeyDFile); ;
            }
        }

        public string KeyFile
        {
            get
            {
                return keyFile;
            }
            set
            {
                keyFile = value;
            }
        }

        public bool GlobalKey
        {
            get
            {
                return globalKey;
            }
            set
            {
                globalKey = value;
            }
        }

        public string Keylen
        {
            get
            {
                return keylen;
            }
            set
            {
                keylen = value;
            }
        }

        public string ID
        {
            get
            {
                return pinid;
            }
            set
            {
                pinid = value;
            }
        }

        /// <summary>
        /// Uses only the first byte converted from the ID string and ignores any further bytes. It
        /// returns 0xFF when the conversion gives null or no bytes.
        /// </summary>
        public byte IDAsByte
        {
            get
            {
                byte[] bID = SBConvert.HexStringToByte(pinid);
                if ((bID != null) && (bID.Length != 0))
                    return bID[0];
                return 0xFF;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public string AID
        {
            get
            {
                return aid;
            }
            set
            {
                aid = value;
            }
        }
    }
}
