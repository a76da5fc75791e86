/*
 * Holds one card application as an AID string and a name string, set once in the constructor and
 * read through properties. Helpers compare both values and search an array.
 */
using System;
using System.Runtime.InteropServices;

namespace libSmartCard
{
    /// <summary>
    /// Class for Application container objekt
    /// </summary>
    [ComVisible(true)]
    public class Applications
    {
        private String aid = "";
        private String name = "";

        public String AID { get{return aid;}}
        public String Name { get { return name; } }
        public Applications(String Aid, String aName)
        { aid = Aid; name = aName; }
        public bool Equals(Applications a)
        {
            return this.Name == a.Name && this.AID == a.AID;
        }
        public bool Equals(String sName, String sAID)
        {
            return this.Name == sName && this.AID == sAID;
        }
        /// <summary>
        /// Scans the array in order using Equals(Applications). That method only overloads
        /// object.Equals, so List.Contains and similar collection lookups would not call it.
        /// </summary>
        public static bool Contains(Applications[] a, Applications b)
        {
            foreach (Applications e in a)
            {
                if (e.Equals(b)) return true;
            }
            return false;
        }
    }
}
