/*
 * Each APDU header byte gets its own bit, from P2 (0x01) up to CLA (0x08).
 */
using System.Runtime.InteropServices;

namespace libSmartCard.Types
{
    [ComVisible(true)]
    public enum APDUBytes
    {
        P2 = 0x01,
        P1 = 0x02,
        INS = 0x04,
        CLA = 0x08
    }// End enum
}// End namespace
