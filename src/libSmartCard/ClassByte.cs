/*
 * ISO 7816 instruction codes: SELECT is 0xA4 and GET CHALLENGE is 0x84.
 */
using System.Runtime.InteropServices;

namespace libSmartCard
{
    [ComVisible(true)]
    public static class ClassByte
    {
        public const byte SELECT = 0xA4;
        public const byte GETCHALLENGE = 0x84;
    }// End Class
}// End namespace
