/*
 * PC/SC protocol identifiers; Tx (0x3) is T0 (0x1) OR T1 (0x2), meaning either protocol.
 */
namespace libPCSC
{
    public enum Protocols
    {
        SCARD_PROTOCOL_UNDEFINED = 0x00000000,
        SCARD_PROTOCOL_T0 = 0x00000001,
        SCARD_PROTOCOL_T1 = 0x00000002,
        SCARD_PROTOCOL_Tx = 0x00000003,
        SCARD_PROTOCOL_RAW = 0x00010000
    }
}
