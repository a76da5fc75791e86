/*
 * Holds one extended key usage entry built from text settings: an object identifier, a name, a
 * caption, and two flags. It turns the identifier into an ASN.1 object identifier value when
 * asked.
 */
using System;

namespace libASN1
{
    public class ExtendedKeyUsageAttribute
    {
        private string oid;
        private string name;
        private string caption;
        private bool selected;
        private bool displayed;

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

        public string Oid
        {
            get { return oid; }
        }

        public bool Displayed
        {
            get { return displayed; }
        }

        /// <summary>
        /// Each read builds a new asn1ObjectIdentifier from the stored OID string, so callers never
        /// share one instance.
        /// </summary>
        public asn1 asASN1
        {
            get { return new asn1ObjectIdentifier(oid); }
        }

        public ExtendedKeyUsageAttribute(string sOID, string sName, string sCaption, string sSelected, string sDisplayed)
        {
            name = sName;
            caption = sCaption;
            oid = sOID;
            // Only the text "true" in any letter case gives true, so "yes" or "1" give false; a
            // null argument throws on Equals.
            displayed = sDisplayed.Equals("true",StringComparison.OrdinalIgnoreCase);
            selected = sSelected.Equals("true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
