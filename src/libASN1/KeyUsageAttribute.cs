/*
 * Holds one key usage entry from text settings and maps its name to a KeyUsage value by a
 * case-insensitive match on the enum member names. It parses the entry's bit number and orders
 * entries by that bit. The constructor throws when the bit text does not parse or no enum name
 * matches, so every built instance has a valid usage and bit.
 */
using System;

namespace libASN1
{
    public class KeyUsageAttribute : IComparable
    {
        private string name;
        private string caption;
        private bool selected;
        private bool displayed;
        private int bit;

        public bool Selected
        {
            get { return selected; }
        }

        public string Caption
        {
            get { return caption; }
        }

        public string Name
        {
            get { return name; }
        }

        public int Bit
        {
            get { return bit; }
        }

        public bool Displayed
        {
            get { return displayed; }
        }

        private KeyUsage myKeyUsage = KeyUsage.invalid;

        public KeyUsageAttribute(string sBit,string sName, string sCaption, string sSelected, string sDisplayed)
        {
            name = sName;
            caption = sCaption;
            selected = sSelected.Equals("true", StringComparison.OrdinalIgnoreCase);
            displayed = sDisplayed.Equals("true", StringComparison.OrdinalIgnoreCase);

            // Names that differ only in case pick the same enum member; with no match myKeyUsage
            // keeps its KeyUsage.invalid start value.
            foreach (KeyUsage u in Enum.GetValues(typeof(KeyUsage)))
            {
                if (Enum.GetName(typeof(KeyUsage), u).Equals(sName, StringComparison.OrdinalIgnoreCase))
                {
                    myKeyUsage = u;
                    break;
                }
            }
            // The bit is parsed before the name is checked, so bad bit text is reported first even
            // when the name is also unknown.
            try
            {
                bit = Convert.ToInt32(sBit);
            }
            catch
            {
                throw new Exception("Invalid Keyusage bit specified!");
            }
            // A name that matches the enum member "invalid" itself also ends here and throws.
            if (myKeyUsage == KeyUsage.invalid)
            {
                throw new Exception("Invalid Keyusage specified!");
            }
        }

        /// <summary>
        /// Subtracting bits sorts entries in ascending bit order: bits 3 and 1 give 3 - 1 = 2, so
        /// the bit-3 entry sorts after the bit-1 entry; any object that is not a KeyUsageAttribute
        /// makes this entry sort first.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is KeyUsageAttribute))
            {
                return -1;
            }
            return Bit - ((KeyUsageAttribute)obj).Bit;
        }
    }
}
