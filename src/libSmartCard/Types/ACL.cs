/*
 * Holds a raw access-rule byte sequence and can emit it as an AB-tagged TLV. The static tables
 * supply ready-made rules for creating TCOS3 and TCOS2 files.
 */
using System.Collections.Generic;
using System.Linq;
using libPCSC;
using System.Runtime.InteropServices;

namespace libSmartCard.Types
{
    [ComVisible(true)]
    public class ACL
    {
        public byte[] myBytes = null;
        /// <summary>
        /// Adds tag AB and a single length byte in front of the bytes. For example, the 23 bytes of
        /// TCOS3_ALL give AB 17 followed by those bytes. One length byte can only hold values up to
        /// 255.
        /// </summary>
        public byte[] getBytes()
        {
            List<byte> lTags = new List<byte>();
            lTags.Add(0xAB);
            lTags.Add((byte)myBytes.Length);
            lTags.AddRange(myBytes);
            return lTags.ToArray();
        }
        public ACL(byte[] bytes)
        {
            myBytes = bytes;
        }
        public static readonly ACL TCOS3_ALL = new ACL(
                new byte[]{
                    0x84,0x01,0xB0,
                    0x84,0x01,0xB1,
                    0x84,0x01,0xA0,
                    0x84,0x01,0xA1,
                    0x84,0x01,0xD6,
                    0x84,0x01,0xD7,
                    0x84,0x01,0xE4,
                    0x90,0x00
                });
        /// <summary>
        /// The 18 after the header tag is 24, which is the size of the four six-byte groups that
        /// follow. FCP_TCOS2 copies TCOS2 tables into the FCP as they are, without going through
        /// getBytes.
        /// </summary>
        public static readonly ACL TCOS2_ALL = new ACL(
                new byte[]{
                    0x86,0x18, //Header
                    0xB0,0,0,0,0xFF,0xFF,
                    0xD7,0x12,0,0,0xFF,0xFF,
                    0xE5,0x12,0,0,0xFF,0xFF,
                    0xEE,0,0,0,0xFF,0xFF
                });
        /// <summary>
        /// The length byte 10 after the OR tag covers the two nested A4 blocks that follow, each
        /// eight bytes long.
        /// </summary>
        public static readonly ACL Certificate_TCOS3 = new ACL(
                new byte[]{
                    0x84,0x01,0xB0,
                    0x84,0x01,0xB1,
                    0x84,0x01,0xA0,
                    0x84,0x01,0xA1,
                    0x90,0x00, //ALWAYS for reading
                    0x84,0x01,0xD6,
                    0x84,0x01,0xD7,
                    0x84,0x01,0xE4,
                    0xA0,0x10, // OR
                    0xA4,0x06,
                    0x95,0x01,0x08,
                    0x83,0x01,0x00,
                    0xA4,0x06,
                    0x95,0x01,0x08,
                    0x83,0x01,0x01,
                });

        /// <summary>
        /// Holds the same bytes as TCOS2_ALL.
        /// </summary>
        public static readonly ACL Certificate_TCOS2 = new ACL(
                new byte[]{
                    0x86,0x18, //Header
                    0xB0,0,0,0,0xFF,0xFF,
                    0xD7,0x12,0,0,0xFF,0xFF,
                    0xE5,0x12,0,0,0xFF,0xFF,
                    0xEE,0,0,0,0xFF,0xFF
                });
    }
}
