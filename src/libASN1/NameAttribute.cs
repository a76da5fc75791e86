/*
 * Holds one name attribute setting: the OID, name, caption and default value as given, plus
 * mandatory and displayed flags that are true only for the text "true" in any letter case.
 */
using System;

namespace libASN1
{
    public class NameAttribute
    {
        private string oid;
        private string name;
        private string caption;
        private string defaultValue;
        private bool mandatory;
        private bool displayed;

        public NameAttribute(string sOID, string sName, string sCaption, string sDefaultValue,string sMandatory,string sDisplayed)
        {
            oid = sOID;
            name = sName;
            caption = sCaption;
            defaultValue = sDefaultValue;
            // A null sMandatory or sDisplayed throws on Equals, while other text such as "1" or
            // "yes" gives false.
            mandatory = sMandatory.Equals("true",StringComparison.OrdinalIgnoreCase);
            displayed = sDisplayed.Equals("true", StringComparison.OrdinalIgnoreCase);

        }

        /// <summary>
        /// Returned exactly as passed in, including null, with no check against the attribute's
        /// OID.
        /// </summary>
        public string DefaultValue
        {
            get { return defaultValue; }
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

        public bool Mandatory
        {
            get { return mandatory; 
            }
        }
        public bool Displayed
        {
            get { return displayed;
            }
        }
    }
}
