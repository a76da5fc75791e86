/*
 * Combines access conditions with OR, AND and NOT. Each node wraps a TLV whose sub-objects
 * AccessCondition.getConditionInterface turns into conditions, which are then evaluated
 * recursively, so logical nodes can nest to any depth. A check passes the requested usage
 * qualifier and the access data unchanged to every child.
 */
using libPCSC;
using System.Runtime.InteropServices;

namespace libSmartCard.Types
{
    [ComVisible(true)]
    public abstract class ACLogcial : AccessConditions
    {
        public ACLogcial(byte[] bData)
        {
            myTLV = new TLVObject(bData);
        }
        public ACLogcial(TLVObject t)
        {
            myTLV = t;
        }
        protected TLVObject myTLV;

        public ACUsageQualifiers getQualifier()
        {
            return ACUsageQualifiers.Invalid;
        }

        public abstract bool Access(ACUsageQualifiers AccessType, byte[] AccessData);
        /// <summary>
        /// Logical nodes report an Invalid qualifier, NoCondition, and neither never nor ever
        /// access. As a result, RuleConditionBundle.getConditionType and EveryOneRead see
        /// NoCondition even when a child would grant access to everyone.
        /// </summary>
        public ConditionType getConditionType()
        {
            return ConditionType.NoCondition;
        }
        public bool NeverAccess()
        {
            return false;
        }

        public bool EverAccess()
        {
            return false;
        }

        public TLVObject getTLV()
        {
            return myTLV;
        }
    }

    [ComVisible(true)]
    public class ACLogcialOR : ACLogcial
    {
        public ACLogcialOR(byte[] bData) : base(bData) { }
        public ACLogcialOR(TLVObject t) : base(t) { }
        /// <summary>
        /// Returns true at the first child that grants access. An empty or missing child list gives
        /// false.
        /// </summary>
        public override bool Access(ACUsageQualifiers AccessType, byte[] AccessData)
        {
            if (myTLV == null)
                return false;
            TLVObject[] myConditions = myTLV.getSubObjects();

            if (myConditions == null)
                return false;
            foreach (TLVObject aCondition in myConditions)
            {
                AccessConditions cond = AccessCondition.getConditionInterface(aCondition);
                if (cond.Access(AccessType, AccessData)) return true;
            }
            return false;
        }
    }


    [ComVisible(true)]
    public class ACLogcialAND : ACLogcial
    {
        public ACLogcialAND(byte[] bData) : base(bData) { }
        public ACLogcialAND(TLVObject t) : base(t) { }
        /// <summary>
        /// Returns false at the first child that denies access. Having no children also gives
        /// false, so an empty AND never grants access.
        /// </summary>
        public override bool Access(ACUsageQualifiers AccessType, byte[] AccessData)
        {
            if (myTLV == null)
                return false;
            TLVObject[] myConditions = myTLV.getSubObjects();

            if (myConditions == null)
                return false;
            if (myConditions.Length < 1)
                return false;
            foreach (TLVObject aCondition in myConditions)
            {
                AccessConditions cond = AccessCondition.getConditionInterface(aCondition);
                if (cond.Access(AccessType, AccessData) == false) return false;
            }
            return true;
        }
    }


    [ComVisible(true)]
    public class ACLogcialNOT : ACLogcial
    {
        public ACLogcialNOT(byte[] bData) : base(bData) { }
        public ACLogcialNOT(TLVObject t) : base(t) { }
        /// <summary>
        /// Needs exactly one child. A missing TLV or any other child count gives false rather than
        /// a negated result, so NOT never grants access on malformed input.
        /// </summary>
        public override bool Access(ACUsageQualifiers AccessType, byte[] AccessData)
        {
            if (myTLV == null)
                return false;
            TLVObject[] myConditions = myTLV.getSubObjects();

            if (myConditions == null)
                return false;
            if (myConditions.Length != 1)
                return false;
            AccessConditions cond = AccessCondition.getConditionInterface(myConditions[0]);
            return !cond.Access(AccessType, AccessData);
        }
    }
}
