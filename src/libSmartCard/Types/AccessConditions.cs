/*
 * Kinds of access condition, their usage qualifiers, and the interface an access condition
 * implements. An implementation reports its kind and qualifier, yields its TLV form through
 * getTLV, and answers access checks through Access, NeverAccess and EverAccess.
 */
using System;
using System.Runtime.InteropServices;
using libPCSC;

namespace libSmartCard.Types
{
    [ComVisible(true)]
    public enum ConditionType
    {
        NoCondition = 0,
        EveryOne = 1,
        Password = 2,
        Authentication = 3,
        SM = 4,
        MAC = 5,
        Signature = 6,
        Never = 7
    }

    [ComVisible(true)]
    public enum ACUsageQualifiers
    {
        Invalid = 0,
        Password = 0x08,
        Command = 0x10,
        Response = 0x20,
        /// <summary>
        /// Mutual 0x30 equals Command 0x10 OR Response 0x20.
        /// </summary>
        Mutual = 0x30,
        Authentication = 0x80
    }

    [ComVisible(true)]
    public interface AccessConditions
    {
        Boolean Access(ACUsageQualifiers AccessType, Byte[] AccessData);
        Boolean NeverAccess();
        Boolean EverAccess();
        ConditionType getConditionType();
        ACUsageQualifiers getQualifier();
        TLVObject getTLV();
    }
}
