/*
 * Carries the settings of one PIN, exposed to COM: its identifier and name, its owning
 * application, its length limits and what can reset it. Most members are plain accessors. A few
 * derive values: they turn hex-string IDs into single bytes with 0xFF as the fallback, test for a
 * PUK, and look for SIGG in the names.
 */
using System;

namespace libSmartCard.Utility
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class PinInfo
    {
        private string pinid;
        private string name;
        private string aid;
        private string appname;
        /// <summary>
        /// resetby, resetbyCR, resetbyName, resetbyCRName and pukFile start as empty strings.
        /// pinid, name, aid, appname and nullpin start as null.
        /// </summary>
        private string resetby = "";                     // from TCT
        private string resetbyCR = "";                   // from CharismaLib
        private string resetbyName = "";                 // from TCT
        private string resetbyCRName = "";               // from CharismaLib
        /// <summary>
        /// isPuk depends on this field: an empty string means an ordinary PIN, and any other value,
        /// null included, marks a PUK.
        /// </summary>
        private string pukFile = "";                     // only if this pin is a sloppy Puk File

        private bool staticResetPUK;

        /// <summary>
        /// The setters accept any values; nothing ties minlen to maxlen.
        /// </summary>
        private int minlen;
        private int maxlen;

        private bool globalPin;
        private string nullpin;

        private bool isBCDPin;
        public bool GlobalPin
        {
            get
            {
                return globalPin;
            }
            set
            {
                globalPin = value;
            }
        }

        public bool isPuk
        {
            get
            {
                return (pukFile != "");
            }
        }
        public bool isSigG
        {
            get
            {
                // Searches for SIGG without regard to case, first in the name and then in the
                // application name. A null name throws, and a null appname throws only when the
                // name lacks SIGG.
                return ((this.name.ToUpper().Contains("SIGG")) || (this.appname.ToUpper().Contains("SIGG")));
            }
        }

        public string MaxLenAsString
        {
            get
            {
                // Decimal text of maxlen from Convert.ToString; MinLenAsString does the same for
                // minlen.
                return System.Convert.ToString(maxlen);
            }
        }
        
        public int MaxLen
        {
            get
            {
                return maxlen;
            }
            set
            {
                maxlen = value;
            }
        }

        public string PukFile
        {
            get
            {
                return pukFile;
            }
            set
            {
                pukFile = value;
            }
        }

        public string NullPin
        {
            get
            {
                return nullpin;
            }
            set
            {
                nullpin = value;
            }
        }

        public string ResetbyName
        {
            get
            {
                return resetbyName;
            }
            set
            {
                resetbyName = value;
            }
        }

        public string ResetbyCRName
        {
            get
            {
                return resetbyCRName;
            }
            set
            {
                resetbyCRName = value;
            }
        }
        public bool StaticResetPUK
        {
            get
            {
                return staticResetPUK;
            }
            set
            {
                staticResetPUK = value;
            }
        }

        public byte IDAsByte
        {
            get
            {
                // Uses only the first converted byte, and returns 0xFF when the conversion gives
                // null or no bytes.
                byte[] bPinIDs = SBConvert.HexStringToByte(pinid);
                if ((bPinIDs != null) && (bPinIDs.Length != 0))
                    return bPinIDs[0];
                return 0xFF;
            }
        }

        public byte ResetByAsByte
        {
            get
            {
                // Works like IDAsByte, but on the resetby value, which starts as an empty string
                // rather than null.
                byte[] bPukIDs = SBConvert.HexStringToByte(resetby);
                if ((bPukIDs != null) && (bPukIDs.Length != 0))
                    return bPukIDs[0];
                return 0xFF;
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

        public string AppName
        {
            get
            {
                return appname;
            }
            set
            {
                appname = value;
            }
        }

        public string ResetBy
        {
            get
            {
                return resetby;
            }
            set
            {
                resetby = value;
            }
        }

        public string ResetByCR
        {
            get
            {
                return resetbyCR;
            }
            set
            {
                resetbyCR = value;
            }
        }

        public int MinLen
        {
            get
            {
                return minlen;
            }
            set
            {
                minlen = value;
            }
        }

        public string MinLenAsString
        {
            get
            {
                return System.Convert.ToString(minlen);
            }
        }

        public bool IsBCDPin
        {
            get
            {
                return this.isBCDPin;
            }
            set
            {
                this.isBCDPin = value;
            }
        }
    }
}
