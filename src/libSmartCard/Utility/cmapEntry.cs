/*
 * Read-only view over a raw CMAP record in CMAPData: bytes 0 to 79 hold a UTF-16 container name,
 * byte 80 the flags and byte 81 padding. Two little-endian 16-bit key sizes follow, at bytes 82–83
 * and 84–85. The name, flag and padding getters return defaults when CMAPData is null, while the
 * key-size getters read the array directly.
 */
using System;

namespace libSmartCard.Utility
{
    /// <summary>
    /// Provides an easy read interface to a CMAP record
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public struct CMAPEntry
    {
        public Byte[] CMAPData;

        public String ContainerName
        {
            get
            {
                // The 80 copied bytes decode as UTF-16LE into 40 characters, and unused zero bytes
                // stay in the string as '\0' characters.
                if (CMAPData != null)
                    return System.Text.Encoding.Unicode.GetString(this.GUID);
                else
                    return "";
            }
        }

        public Byte Flags
        {
            get
            {
                if (CMAPData != null)
                    return CMAPData[80];
                else
                    return 0x00;
            }
        }

        public Byte[] GUID
        {
            get
            {
                if (CMAPData != null)
                {
                    // The first 80 bytes are copied so that changing the result leaves CMAPData
                    // untouched; CMAPData must hold at least 80 bytes.
                    Byte[] temp = new Byte[80];
                    Array.Copy(CMAPData, temp, 80);
                    return temp;
                }
                else
                    return null;
            }
        }

        public Byte RFUPadding
        {
            get
            {
                if (CMAPData != null)
                    return CMAPData[81];
                else
                    return 0x00;
            }
        }

        public Int32 SigKeySizeBits
        {
            get
            {
                // Reads a little-endian 16-bit value, so bytes 00 08 give 2048 bits.
                return CMAPData[82] + (CMAPData[83] << 8);
            }
        }

        public Int32 KeyExKeySizeBits
        {
            get
            {
                return (CMAPData[84]) + (CMAPData[85] << 8);
            }
        }
    }
}
