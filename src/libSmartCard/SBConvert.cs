/*
 * Static, COM-visible conversion helpers that hand each call to libPCSC's HelperClass or
 * TLVObject, plus the ISO 7816 instruction bytes as an enum.
 */
using System;
using libPCSC;

namespace libSmartCard
{
    /// <summary>
    /// The conversions libSmartCard's callers use, done by libPCSC's helpers.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public static class SBConvert
    {
        public static byte[] HexStringToByte(string sHex)
        {
            return HelperClass.HexStringToByte(sHex);
        }

        /// <summary>
        /// "C000" gives 0xC000.
        /// </summary>
        public static int HexStringToInt(string sHex)
        {
            // Base-16 parse into a signed 32-bit value, so "FFFFFFFF" gives -1. A null string
            // gives 0, and text that is not hex or runs past eight digits throws.
            return Convert.ToInt32(sHex, 16);
        }

        public static string HexValuesToHexString(byte[] bData)
        {
            return HelperClass.HexValuesToHexString(bData);
        }

        public static int BytesToInt(byte[] bData)
        {
            return HelperClass.BytesToInt(bData);
        }

        /// <summary>
        /// With params, callers can pass any number of arrays as separate arguments.
        /// </summary>
        public static byte[] Combine(params byte[][] Arrays)
        {
            return TLVObject.ConcateByte(Arrays);
        }
    }

    /// <summary>
    /// ISO 7816 instruction bytes.
    /// </summary>
    public enum INS : byte
    {
        VERIFY = 0x20,
        MSE = 0x22,
        PSO = 0x2A,
        EXTERNAL_AUTHENTICATE = 0x82,
        GET_CHALLENGE = 0x84,
        /// <summary>
        /// The same INS as the 80 AA version-info command sent by SmartCard.getVersionCardInfo.
        /// </summary>
        GET_CACHEINFO = 0xAA
    }
}
