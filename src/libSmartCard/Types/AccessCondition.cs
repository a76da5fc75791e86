/*
 * Evaluates a single access condition held in a TLV and provides the factory that maps a condition
 * tag to this class or to one of the logical combinators. An empty Always or Never condition
 * decides access by itself. Any other condition grants access only when its usage-qualifier
 * sub-object matches the requested type and its reference sub-object matches the supplied data
 * byte for byte.
 */
using libPCSC;
using System.Runtime.InteropServices;

namespace libSmartCard.Types
{
    [ComVisible(true)]
    public class AccessCondition : AccessConditions
    {
        private TLVObject myTLV;
        public AccessCondition(byte[] bData)
        {
            myTLV = new TLVObject(bData);
        }

        public AccessCondition(TLVObject t)
        {
            myTLV = t;
        }

        /// <summary>
        /// Returns Invalid for an empty Always or Never condition, for a missing qualifier, or for
        /// a qualifier that is not exactly one byte. Otherwise the qualifier byte is cast straight
        /// to ACUsageQualifiers.
        /// </summary>
        public ACUsageQualifiers getQualifier()
        {
            if (this.EverAccess() || this.NeverAccess())
                return ACUsageQualifiers.Invalid;
            TLVObject condTLV = myTLV.getSubObject((byte)AccessTags.UsageQualifier);
            if (condTLV == null) return ACUsageQualifiers.Invalid;
            if (condTLV.Length != 1) return ACUsageQualifiers.Invalid;

            return (ACUsageQualifiers)condTLV.Value[0];
        }
        /// <summary>
        /// The Always tag maps to EveryOne by its tag alone, even when it has a value. EverAccess,
        /// by contrast, also requires the value to be empty.
        /// </summary>
        public ConditionType getConditionType()
        {
            switch (myTLV.Tag)
            {
                case (byte)AccessTags.Always:
                    return ConditionType.EveryOne;
                case (byte)AccessTags.Never:
                    return ConditionType.Never;
                case (byte)AccessTags.Authentication:
                    // An authentication condition whose qualifier is neither Password nor
                    // Authentication falls through to NoCondition.
                    if (this.getQualifier() == ACUsageQualifiers.Password)
                        return ConditionType.Password;
                    if (this.getQualifier() == ACUsageQualifiers.Authentication)
                        return ConditionType.Authentication;
                    return ConditionType.NoCondition;
                case (byte)AccessTags.SMEncryption:
                    return ConditionType.SM;
                case (byte)AccessTags.SMMac:
                    return ConditionType.MAC;
                case (byte)AccessTags.SMSignature:
                    return ConditionType.Signature;
                default:
                    return ConditionType.NoCondition;
            }
        }
        /// <summary>
        /// The checks run in a fixed order: empty Always, then empty Never, then qualifier and
        /// reference. An Always tag that carries content is therefore judged like any other
        /// condition.
        /// </summary>
        public bool Access(ACUsageQualifiers AccessType, byte[] AccessData)
        {
            if (this.EverAccess())
                return true;
            if (this.NeverAccess())
                return false;
            if (myTLV == null)
                return false;

            TLVObject usageQualifier = myTLV.getSubObject((byte)AccessTags.UsageQualifier);
            TLVObject usageData = myTLV.getSubObject((byte)AccessTags.Reference);

            if ((usageQualifier == null) || (usageData == null))
                return false;
            if ((usageQualifier.Length != 1) || (usageData.Length < 1) || (usageData.Length > 3))
                return false;

            if (usageQualifier.Value[0] != (byte)AccessType)
                return false;
            // AccessData must match the reference in both length and content. With a reference of
            // 01 02, the data 01 02 passes, 01 fails on length, and 01 03 fails on the second
            // byte.
            if (AccessData.Length != usageData.Length)
                return false;
            for (int i = 0; i < usageData.Length; i++)
            {
                if (AccessData[i] != usageData.Value[i])
                    return false;
            }

            return true;
        }

        public bool NeverAccess()
        {
            return (myTLV.Length == 0) && (myTLV.Tag == (byte)AccessTags.Never);
        }

        public bool EverAccess()
        {
            return (myTLV.Length == 0) && (myTLV.Tag == (byte)AccessTags.Always);
        }

        public TLVObject getTLV()
        {
            return myTLV;
        }
        public static AccessConditions getConditionInterface(byte[] bData)
        {
            return getConditionInterface(new TLVObject(bData));
        }
        /// <summary>
        /// A null TLV or a tag outside the listed ones yields null. AND, OR and NOT tags get the
        /// matching ACLogcial subclass, which handles any nesting.
        /// </summary>
        public static AccessConditions getConditionInterface(TLVObject t)
        {
            if (t == null) return null;
            switch (t.Tag)
            {
                case (byte)AccessTags.Always:
                case (byte)AccessTags.Never:
                case (byte)AccessTags.Authentication:
                case (byte)AccessTags.SMMac:
                case (byte)AccessTags.SMSignature:
                case (byte)AccessTags.SMEncryption:
                    return new AccessCondition(t);

                case (byte)AccessTags.LogicalAND:
                    return new ACLogcialAND(t);
                case (byte)AccessTags.LogicalOR:
                    return new ACLogcialOR(t);
                case (byte)AccessTags.LogicalNOT:
                    return new ACLogcialNOT(t);
                default:
                    return null;
            }
        }
    }
}
