/*
 * Parses an AB-tagged access-rule TLV into bundles that pair access modes with the conditions that
 * govern them. It can then report which condition types apply to a given instruction. The
 * constructor groups sub-objects by the order in which they appear, and EveryOneRead asks each
 * bundle about instruction B0.
 */
using System.Collections.Generic;
using System.Linq;
using libPCSC;
using System.Runtime.InteropServices;

namespace libSmartCard.Types
{
    /// <summary>
    /// Every mode in a bundle is governed by every condition in the same bundle.
    /// </summary>
    [ComVisible(true)]
    public class RuleConditionBundle
    {
        public List<AccessConditions> Conditions;
        public List<AccessModeDO> Modes;
        public RuleConditionBundle()
        {
            Conditions = new List<AccessConditions>();
            Modes = new List<AccessModeDO>();
        }
        /// <summary>
        /// Returns null when the bundle has no modes or no conditions. Otherwise each matching mode
        /// adds the types of all conditions again, so two matching modes produce duplicates.
        /// </summary>
        public ConditionType[] getConditionType(byte Instruction)
        {
            if ((this.Modes.Count == 0) || (this.Conditions.Count == 0)) return null;
            List<ConditionType> result = new List<ConditionType>();

            foreach (AccessModeDO mode in this.Modes)
            {
                if (mode.ContainsInstruction(Instruction))
                {
                    foreach (AccessConditions cond in Conditions)
                    result.Add(cond.getConditionType());
                }
            }
            return result.ToArray();
        }

    }

    [ComVisible(true)]
    public class AccessRuleObject
    {
        private byte[] myData = null;
        public AccessRuleObject(byte[] bData) : this(new TLVObject(bData))
        {
        }


        private List<RuleConditionBundle> myRuleConditions = new List<RuleConditionBundle>();
        /// <summary>
        /// looking for ab xx *Conditions* *Mode* 
        /// where abundance of conditions and modes are possible
        /// </summary>
        /// <param name="t"></param>
        public AccessRuleObject(TLVObject t)
        {
            myData = t.TLV;
            RuleConditionBundle rb = new RuleConditionBundle();
            bool notEmpty = false;

            if (t == null) return;
            if (t.Tag != 0xAB) return;
            TLVObject[] subObjects = t.getSubObjects();
            if (subObjects == null) return;
            if (subObjects.Length == 0) return;

            // Modes come before their conditions. For sub-objects M1 M2 C1 M3 C2, M3 arrives after
            // a condition, so the bundle M1 M2 | C1 is stored and M3 | C2 starts a new bundle,
            // which is stored after the loop.
            foreach (TLVObject aLevel1 in subObjects)
            {
                switch (aLevel1.Tag)
                {
                    case (byte)AccessTags.Always:
                    case (byte)AccessTags.Never:
                    case (byte)AccessTags.LogicalOR:
                    case (byte)AccessTags.Authentication:
                    case (byte)AccessTags.LogicalNOT:
                    case (byte)AccessTags.LogicalAND:
                    case (byte)AccessTags.SMMac:
                    case (byte)AccessTags.SMSignature:
                    case (byte)AccessTags.SMEncryption:
                        if (rb == null) continue;
                        rb.Conditions.Add(AccessCondition.getConditionInterface(aLevel1));
                        notEmpty = true;
                        break;
                }
                // Any tag whose high nibble is 8 is treated as an access-mode DO.
                if ((aLevel1.Tag & 0xF0) == 0x80)
                {
                    if (notEmpty)
                    {
                        myRuleConditions.Add(rb);
                        rb = new RuleConditionBundle();
                        notEmpty = false;
                    }
                    rb.Modes.Add(new AccessModeDO(aLevel1));
                }
            }
            // The last bundle is kept even if it has only modes; getConditionType then returns
            // null for it.
            if (rb != null)
                myRuleConditions.Add(rb);
        }
        public byte[] DATA { get { return myData; } }


        /// <summary>
        /// B0 falls in the ReadSearch group of ContainsInstruction. Only a top-level condition
        /// tagged Always yields EveryOne, because logical nodes report NoCondition.
        /// </summary>
        public bool EveryOneRead()
        {
            if (myRuleConditions == null) return false;

            foreach (RuleConditionBundle b in myRuleConditions)
            {
                ConditionType[] aCondTyp = b.getConditionType(0xb0);
                if (aCondTyp != null)
                {
                    foreach (ConditionType type in aCondTyp)
                    {
                        if (type == ConditionType.EveryOne) return true;
                    }
                }

            }

            return false;
        }
    }
}
