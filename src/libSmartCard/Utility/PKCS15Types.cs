/*
 * Enums for PKCS#15 token, object, PIN, key and access-rule attributes. The flag enums use one bit
 * per value so they can be OR-combined. The version, PIN type, key-identifier, verify-result,
 * rule-type and key-path enums are plain ordinals.
 */
using System.Runtime.InteropServices;

namespace libSmartCard.Utility
{
    /// <summary>
    /// Each stored value is one less than the version number: v1 is 0 and v3 is 2.
    /// </summary>
    [ComVisible(true)]
    public enum PKCS15VersionInfo:uint
    {
        v1 = 0x00,
        v2 = 0x01,
        v3 = 0x02
    }// End enum

    /// <summary>
    /// One bit per flag; for example, a read-only token that requires login is 0x01 | 0x02 = 0x03.
    /// </summary>
    [ComVisible(true)]
    public enum PKCS15TokenInfoFlags:uint
    {
        READONLY = 0x01,
        LOGIN_REQUIRED = 0x02,
        PRN_GENERATION = 0x04,
        EID_COMPLIANT = 0x08
    }// End enum

    [ComVisible(true)]
    public enum PKCS15CommonFlags:uint
    {
        PRIVATE = 0x01,
        MODIFIABLE = 0x02
    }// End enum

    /// <summary>
    /// Twelve single-bit flags from 0x0001 to 0x0800. For example, an initialized local PIN that
    /// needs padding is 0x0002 | 0x0010 | 0x0020 = 0x0032.
    /// </summary>
    [ComVisible(true)]
    public enum PKCS15PinFlags:uint
    {
        CASE_SENSITIVE              = 0x0001,
        LOCAL                       = 0x0002,
        CHANGE_DISABLED             = 0x0004,
        UNBLOCK_DISABLED            = 0x0008,
        INITIALIZED                 = 0x0010,
        NEEDS_PADDING               = 0x0020,
        UNBLOCKING_PIN              = 0x0040,
        SO_PIN                      = 0x0080,
        DISABLE_ALLOW               = 0x0100,
        INTEGRITY_PROTECTED         = 0x0200,
        CONFIDENTIALITY_PROTECTED   = 0x0400,
        EXCHANGE_REF_DATA           = 0x0800
    }// End enum

    /// <summary>
    /// Plain ordinals from 0 to 4, not bit flags, so only one encoding applies at a time.
    /// </summary>
    [ComVisible(true)]
    public enum PKCS15PinType:uint
    {
        BCD             = 0x00,
        ASCII_NUMERIC   = 0x01,
        UTF8            = 0x02,
        HALFNIBBLE_BCD  = 0x03,
        ISO9564_1       = 0x04
    }// End enum

    [ComVisible(true)]
    public enum PKCS15KeyIdentifiers:uint
    {
        IssuerAndSerialNumber       = 0x01,
        SubjectKeyIdentifier        = 0x02,
        IssuerAndSerialNumberHash   = 0x03,
        SubjectKeyHash              = 0x04,
        IssuerKeyHash               = 0x05
    }// End enum

    /// <summary>
    /// Ten single-bit usages; for example, SIGN with NONREPUDIATION is 0x004 | 0x200 = 0x204.
    /// </summary>
    [ComVisible(true)]
    public enum PKCS15KeyUsage: uint
    {
        ENCRYPT         = 0x00001,
        DECRYPT         = 0x00002,
        SIGN            = 0x00004,
        SIGNRECOVER     = 0x00008,
        WRAP            = 0x00010,
        UNWRAP          = 0x00020,
        VERIFY          = 0x00040,
        VERIFYRECOVER   = 0x00080,
        DERIVE          = 0x00100,
        NONREPUDIATION  = 0x00200
    }// End enum

    /// <summary>
    /// Single-bit operation modes; for example, READ with UPDATE is 0x003, and INT_AUTH with
    /// EXT_AUTH is 0x600.
    /// </summary>
    [ComVisible(true)]
    public enum PKCS15AccessRuleMode:uint
    {
        READ            = 0x001,
        UPDATE          = 0x002,
        EXECUTE         = 0x004,
        DELETE          = 0x008,
        ATTRIBUTE       = 0x010,
        PSO_CDS         = 0x020,
        PSO_VERIFY      = 0x040,
        PSO_DECRYPT     = 0x080,
        PSO_ENCRYPT     = 0x100,
        INT_AUTH        = 0x200,
        EXT_AUTH        = 0x400
    }// End enum


    /// <summary>
    /// No explicit values, so Ok is 0 and each following member counts up to UnknownError at 7.
    /// </summary>
    [ComVisible(true)]
    public enum PinVerifyReturn
    {
        Ok,
        ToShort,
        ToLong,
        RuledOut,
        NotInitialized,
        RuleDisabled,
        NoRules,
        UnknownError
    }// End enum

    [ComVisible(true)]
    public enum PinRuleType
    {
        RegEx,
        Methode
    }// End enum

    /// <summary>
    /// Consecutive indexes from 0 to 9 in declaration order, not numbers derived from the member
    /// names.
    /// </summary>
    [ComVisible(true)]
    public enum PKCS15KeyPathes : uint
    {
        DF085341 = 0,
        DF085342 = 1,
        DF085343 = 2,
        DF085344 = 3,
        DF085345 = 4,
        DF085346 = 5,
        DF085347 = 6,
        DF085348 = 7,
        DF08534A = 8,
        DF075344 = 9
    }
}// End namespace
