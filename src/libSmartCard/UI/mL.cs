using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;

namespace libSmartCard.UI
{
    /// <summary>
    /// The texts of one language, from the table texts.xml that ships inside libSmartCard.
    /// </summary>
    [ComVisible(true)]
    public class mL
    {
        private static Dictionary<string, string[]> myTexts;

        public mL(Languages l)
        {
            Language = l;
        }

        /// <summary>
        /// German is used for every language but English.
        /// </summary>
        public Languages Language { get; set; }

        private static Dictionary<string, string[]> Texts
        {
            get
            {
                if (myTexts == null)
                {
                    Dictionary<string, string[]> texts = new Dictionary<string, string[]>();
                    XmlDocument doc = new XmlDocument();
                    using (System.IO.Stream s = typeof(mL).Assembly.GetManifestResourceStream("libSmartCard.UI.texts.xml"))
                        doc.Load(s);
                    foreach (XmlElement e in doc.DocumentElement.GetElementsByTagName("text"))
                        texts[e.GetAttribute("key")] = new string[] { e.GetAttribute("de"), e.GetAttribute("en") };
                    myTexts = texts;
                }
                return myTexts;
            }
        }

        private string lookup(string sKey)
        {
            string[] texts;
            if (sKey == null || !Texts.TryGetValue(sKey, out texts))
                return null;
            return Language == Languages.English ? texts[1] : texts[0];
        }

        /// <summary>
        /// The text for the key; "" when the table has none.
        /// </summary>
        public string get(string sKey)
        {
            return lookup(sKey) ?? "";
        }

        /// <summary>
        /// The text for the key, or the key itself when the table has none (e.g. a parameter
        /// name without a translation).
        /// </summary>
        public string getOrNot(string sKey)
        {
            return lookup(sKey) ?? sKey;
        }
    }

    /// <summary>
    /// The texts of the reader selection.
    /// </summary>
    [ComVisible(true)]
    public class uiLang : mL
    {
        public uiLang(Languages l) : base(l) { }
    }

    /// <summary>
    /// The texts of the dialogs, in the language MessageBoxes uses.
    /// </summary>
    [ComVisible(true)]
    public static class UIlanguage
    {
        public static string get(string sKey)
        {
            return MessageBoxes.myLanguage.get(sKey);
        }
    }
}
