/*
 * Bit masks for access-mode bytes on DFs and EFs, with one operation per bit from 0x40 down to
 * 0x01. For example, an EF byte of 0x03 selects Update and ReadSearch.
 */
using libPCSC;
using System.Runtime.InteropServices;

namespace libSmartCard.Types
{
    [ComVisible(true)]
    public enum AMDFBitMap : byte
    {
        DeleteSelf      = 0x40,
        TerminateDF     = 0x20,
        Activate        = 0x10,
        Deactivate      = 0x08,
        CreateDF        = 0x04,
        CreateEF        = 0x02,
        DeleteChild     = 0x01
    } // End enum

    /// <summary>
    /// Uses the same upper bits as AMDFBitMap, but the low three bits name EF operations instead.
    /// </summary>
    [ComVisible(true)]
    public enum AMEFBitMap : byte
    {
        DeleteSelf      = 0x40,
        Terminate       = 0x20,
        Activate        = 0x10,
        Deactivate      = 0x08,
        AppendRecord    = 0x04,
        Update          = 0x02,
        ReadSearch      = 0x01
    } // End enum
}// End namespace
