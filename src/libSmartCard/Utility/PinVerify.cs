/*
 * Checks a proposed PIN against rules loaded from an optional XML file, libPinVerifyRules.xml, in
 * a configuration folder. PinVerify.Init fills the rule list, and Verify then runs each enabled
 * PinRule in file order, stops at the first result other than Ok, and returns that rule and its
 * result through PinRuleReturnValue. A rule checks the PIN length against the caller's limits,
 * then applies either a regular expression describing forbidden PINs or a built-in check chosen by
 * its Id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Runtime.InteropServices;
using libSmartCard.UI;
using System.Text.RegularExpressions;

namespace libSmartCard.Utility
{
    [ComVisible(true)]
    public class PinVerify
    {
        /// <summary>
        /// Stays null until Init reads a rule row; Verify then reports NoRules.
        /// </summary>
        List<PinRule> ruleIdList;

        /// <summary>
        /// Returns true when there is nothing to load as well as after a successful load, and false
        /// only when reading or parsing throws. A second call appends to the rules already loaded.
        /// </summary>
        public bool Init(string configpath)
        {
            try
            {
                if (configpath == null)
                    return true;
                if(configpath.Equals(""))
                    return true;
             // The path is joined by plain concatenation, so configpath must end with a directory
             // separator.
             if (!File.Exists(configpath + "libPinVerifyRules.xml"))
                 return true;
             
              DataSet ds = new DataSet();
              ds.ReadXml(configpath + "libPinVerifyRules.xml");
              // Each VerifyRule row must provide id, ruletype, expression and enabled; a missing
              // table or column or a non-numeric value throws, and Init returns false while
              // keeping the rules added from earlier rows.
              foreach (DataRow row in ds.Tables["VerifyRule"].Rows)
              {                
			    if (ruleIdList == null)
                {
                    ruleIdList = new List<PinRule>();
                }
                int id = int.Parse(row["id"].ToString());
                // ruletype 0 selects a regular expression rule; 1 and every other value select a
                // built-in check.
                int type = int.Parse(row["ruletype"].ToString());
                PinRuleType pinRuleType;
                switch (type)
                {
                    case 0:
                        pinRuleType = PinRuleType.RegEx;
                        break;
                    case 1:
                        pinRuleType = PinRuleType.Methode;
                        break;
                    default:
                        pinRuleType = PinRuleType.Methode;
                        break;
                }
                string rule = (string)row["expression"];
                // Only the value 1 turns a rule on; 0 and any other number leave it off.
                int e = int.Parse(row["enabled"].ToString());
                bool enabled;
                switch (e)
                {
                    case 0:
                        enabled = false;
                        break;
                    case 1:
                        enabled = true;
                        break;
                    default:
                        enabled = false;
                        break;
                }
                PinRule pinRule = new PinRule(id, rule, enabled, pinRuleType);
                ruleIdList.Add(pinRule);
              }
            }
            catch
            {
                return false;
            }
            return true;
            
        }

        /// <summary>
        /// Length limits are checked inside each enabled rule, so when rules are loaded but none is
        /// enabled, any PIN returns Ok whatever its length.
        /// </summary>
        public PinVerifyReturn Verify(string Pin, int iMinLen, int iMaxLen, out PinRuleReturnValue ReturnValue)
        {
            if (ruleIdList != null)
            {
                if (ruleIdList.Count == 0)
                {
                    ReturnValue = new PinRuleReturnValue(null, PinVerifyReturn.NoRules);
                    return PinVerifyReturn.NoRules;
                }
                foreach (PinRule rule in ruleIdList)
                {
                    if (rule.Enabled)
                    {
                        PinVerifyReturn i = rule.Verify(Pin, iMinLen, iMaxLen);
                        // The first failing rule decides the result and later rules are not run,
                        // so rule order in the file decides which failure is reported.
                        if (i != PinVerifyReturn.Ok)
                        {
                            ReturnValue = new PinRuleReturnValue(rule, i);
                            return i;
                        }

                    }
                }

                ReturnValue = new PinRuleReturnValue(null, PinVerifyReturn.Ok);
                return PinVerifyReturn.Ok;
            }
            else
            {
                ReturnValue = new PinRuleReturnValue(null, PinVerifyReturn.NoRules);
                return PinVerifyReturn.NoRules;
            }
        }

    }

    /// <summary>
    /// Rule is the rule that failed, or null when the result is Ok or NoRules.
    /// </summary>
    [ComVisible(true)]
    public class PinRuleReturnValue
    {
        public PinRuleReturnValue(PinRule rule, PinVerifyReturn value)
        {
            Rule = rule;
            Value = value;
        }
        public PinRule Rule { get; set; }
        public PinVerifyReturn Value { get; set; }
    }

    [ComVisible(true)]
    public class PinRule
    {
        bool initialized = false;
        public int Id { get; set; }
        public string Expression { get; set; }
        public bool Enabled { get; set; }
        // false=disabled;true=enabled;
        public PinRuleType RuleType { get; set; }

        public PinRule(int id, string rule, bool enabled, PinRuleType ruleType)
        {
            Id = id;
            Expression = rule;
            Enabled = enabled;
            RuleType = ruleType;
            initialized = true;
        }

        /// <summary>
        /// Checks run in a fixed order, so a PIN that is both too short and ruled out reports
        /// ToShort. The bounds are inclusive: with limits 4 and 8, PINs of 4 and 8 characters both
        /// pass.
        /// </summary>
        public PinVerifyReturn Verify(string Pin, int iMinlen, int iMaxLen)
        {
            if (!initialized)
                return PinVerifyReturn.NotInitialized;
            if (!Enabled)
                return PinVerifyReturn.RuleDisabled;
            if (Pin.Length < iMinlen)
                return PinVerifyReturn.ToShort;
            if (Pin.Length > iMaxLen)
                return PinVerifyReturn.ToLong;
            switch (RuleType)
            {
                case PinRuleType.RegEx:
                    return VerifyRegEx(Pin);
                case PinRuleType.Methode:
                    return VerifyMethode(Pin);
                default:
                    return PinVerifyReturn.Ok;
            }
        }

        /// <summary>
        /// The Id picks the check: 1 forbids three equal characters in a row, 2 forbids runs of
        /// three rising or falling characters, and any other Id passes.
        /// </summary>
        private PinVerifyReturn VerifyMethode(string Pin)
        {
            switch (Id)
            {
                case 1: return VerifyRule1(Pin);
                case 2: return VerifyRule2(Pin);
                default: return PinVerifyReturn.Ok;
            }
        }

        /// <summary>
        /// The expression describes forbidden PINs: a match anywhere in the PIN rules it out, so
        /// \d{3} rejects every PIN containing three digits in a row. An invalid pattern throws to
        /// the caller.
        /// </summary>
        private PinVerifyReturn VerifyRegEx(string Pin)
        {
            Regex regex = new Regex(Expression);
            Match match = regex.Match(Pin);
            if (match.Success)
                return PinVerifyReturn.RuledOut;
            else
                return PinVerifyReturn.Ok;
        }

        private PinVerifyReturn VerifyRule1(string Pin)
        {
            try
            {
                char[] pinarr = Pin.ToCharArray();


                for (int i = 0; i < pinarr.Length; i++)
                {
                    int c1 = pinarr[i];
                    int c2 = 0, c3 = 0;


                    if (i + 1 < pinarr.Length)
                        c2 = pinarr[i + 1];


                    // A zero char counts as the end of the PIN. For "1222" the loop reaches i=1
                    // with three '2's and returns RuledOut, while "1221" passes.
                    if ((c2 != 0) && (c1 == c2))
                    {
                        if (i + 2 < pinarr.Length)
                            c3 = pinarr[i + 2];


                        if ((c3 != 0) && (c1 == c3))
                        {
                            return PinVerifyReturn.RuledOut;
                        }
                    }
                }
                return PinVerifyReturn.Ok;
            }
            catch
            {
                return PinVerifyReturn.UnknownError;
            }
        }

        private PinVerifyReturn VerifyRule2(string Pin)
        {
            try
            {
                char[] pinarr = Pin.ToCharArray();


                for (int i = 0; i < pinarr.Length; i++)
                {
                    int c1 = pinarr[i];
                    int c2 = 0, c3 = 0;


                    if (i + 1 < pinarr.Length)
                        c2 = pinarr[i + 1];


                    // Character codes are compared, so rising runs such as "123" or "abc" are
                    // ruled out; "9012" fails at '0', '1', '2'.
                    if ((c2 != 0) && ((c1 + 1) == c2))
                    {
                        if (i + 2 < pinarr.Length)
                            c3 = pinarr[i + 2];


                        if ((c3 != 0) && ((c1 + 2) == c3))
                        {
                            return PinVerifyReturn.RuledOut;
                        }
                    }
                }


                // A second pass looks for falling runs: "3210" fails at '3', '2', '1', while
                // "8642" passes both passes.
                for (int i = 0; i < pinarr.Length; i++)
                {
                    int c1 = pinarr[i];
                    int c2 = 0, c3 = 0;


                    if (i + 1 < pinarr.Length)
                        c2 = pinarr[i + 1];


                    if ((c2 != 0) && ((c1 - 1) == c2))
                    {
                        if (i + 2 < pinarr.Length)
                            c3 = pinarr[i + 2];


                        if ((c3 != 0) && ((c1 - 2) == c3))
                        {
                            return PinVerifyReturn.RuledOut;
                        }
                    }
                }
                return PinVerifyReturn.Ok;
            }
            catch
            {
                // Any exception while scanning is returned as UnknownError instead of propagating.
                return PinVerifyReturn.UnknownError;
            }
        }
    }
}
