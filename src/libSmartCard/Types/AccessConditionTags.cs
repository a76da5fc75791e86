/*
 * Tag bytes for access-condition TLV objects, plus selectors for card-information queries. Under
 * BER rules, tags with bit 0x20 set (0xA0 and above) are constructed and the rest are primitive.
 */
using System.Runtime.InteropServices;

namespace libSmartCard.Types
{
    [ComVisible(true)]
    public enum AccessTags : byte
    {
        BitMap = 0x80,
        Reference = 0x83,
        Always = 0x90,
        UsageQualifier = 0x95,
        Never = 0x97,
        LogicalOR = 0xA0,
        Authentication = 0xA4,
        LogicalNOT = 0xA7,
        LogicalAND = 0xAF,
        SMMac = 0xB4,
        SMSignature = 0xB6,
        SMEncryption = 0xB8
    } // End enum

    [ComVisible(true)]
    public enum CardInfo
    {
        DirList = 1,
        FileList = 2,
        SFIList = 3,
        MemSize = 4,
        FreeMem = 5,
        VersionInfo = 6
    } // End enum
}
