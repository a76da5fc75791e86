using System;
using System.Collections.Generic;

namespace libPCSC
{
    /// <summary>
    /// One BER-TLV object: the first object found in the data given. A constructed object (tag
    /// bit 0x20, e.g. 62, A4, AB, 7F49) holds further objects in its value. Multi-byte tags
    /// (first byte xF, e.g. 7F 49) and the length forms 81 xx and 82 xx xx are understood. Data
    /// that is not a TLV gives an object with tag 0 and no value.
    /// </summary>
    public class TLVObject
    {
        private int myTag;
        private bool bConstructed;
        private byte[] myValue;
        private byte[] myTLV;

        public TLVObject(byte[] bData)
        {
            int iPos = 0;
            if (bData == null || !parse(bData, ref iPos))
            {
                myTag = 0;
                myValue = null;
                myTLV = null;
            }
        }

        private TLVObject()
        {
        }

        /// <summary>
        /// Reads one object at iPos and moves iPos behind it; false if the data ends too early.
        /// </summary>
        private bool parse(byte[] bData, ref int iPos)
        {
            int iStart = iPos;
            if (iPos >= bData.Length)
                return false;
            bConstructed = (bData[iPos] & 0x20) != 0;
            myTag = bData[iPos++];
            if ((myTag & 0x1F) == 0x1F)
            {
                do
                {
                    if (iPos >= bData.Length)
                        return false;
                    myTag = (myTag << 8) | bData[iPos];
                } while ((bData[iPos++] & 0x80) != 0);
            }
            if (iPos >= bData.Length)
                return false;
            int iLength = bData[iPos++];
            if (iLength == 0x80)
                return false;
            if (iLength > 0x80)
            {
                int iBytes = iLength & 0x7F;
                if (iBytes > 3 || iPos + iBytes > bData.Length)
                    return false;
                iLength = 0;
                for (int i = 0; i < iBytes; i++)
                    iLength = (iLength << 8) | bData[iPos++];
            }
            if (iPos + iLength > bData.Length)
                return false;
            myValue = null;
            if (iLength > 0)
            {
                myValue = new byte[iLength];
                Array.Copy(bData, iPos, myValue, 0, iLength);
            }
            iPos += iLength;
            myTLV = new byte[iPos - iStart];
            Array.Copy(bData, iStart, myTLV, 0, myTLV.Length);
            return true;
        }

        /// <summary>
        /// The last byte of the tag, e.g. 0x62 for an FCP or 0x49 for 7F49.
        /// </summary>
        public byte Tag
        {
            get { return (byte)myTag; }
        }

        public int Length
        {
            get { return myValue == null ? 0 : myValue.Length; }
        }

        /// <summary>
        /// Null for an empty value (e.g. 88 00) as for no object at all.
        /// </summary>
        public byte[] Value
        {
            get { return myValue; }
        }

        /// <summary>
        /// The whole encoding: tag, length and value.
        /// </summary>
        public byte[] TLV
        {
            get { return myTLV; }
        }

        /// <summary>
        /// The first direct child with the given tag (the full tag, e.g. 0x86 or 0x7F49), or null.
        /// </summary>
        public TLVObject getSubObject(int Tag)
        {
            TLVObject[] subObjects = getSubObjects();
            if (subObjects == null)
                return null;
            foreach (TLVObject t in subObjects)
            {
                if (t.myTag == Tag)
                    return t;
            }
            return null;
        }

        /// <summary>
        /// The direct children of a constructed object; null for a primitive one. Parsing stops
        /// at the first child that does not fit into the value.
        /// </summary>
        public TLVObject[] getSubObjects()
        {
            if (!bConstructed || myValue == null)
                return null;
            List<TLVObject> list = new List<TLVObject>();
            int iPos = 0;
            while (iPos < myValue.Length)
            {
                TLVObject t = new TLVObject();
                if (!t.parse(myValue, ref iPos))
                    break;
                list.Add(t);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Encodes tag, length and value; the value may be one or more bytes given one by one.
        /// </summary>
        public static byte[] generateTLVObject(byte Tag, params byte[] Value)
        {
            return ConcateByte(new byte[] { Tag }, encodeLength(Value == null ? 0 : Value.Length), Value);
        }

        /// <summary>
        /// Two-byte tag such as 7F48 or 7F49.
        /// </summary>
        public static byte[] generateTLVObject(short Tag, byte[] Value)
        {
            return ConcateByte(new byte[] { HelperClass.HiByte(Tag), HelperClass.LoByte(Tag) }, encodeLength(Value == null ? 0 : Value.Length), Value);
        }

        /// <summary>
        /// A two-byte big-endian value, e.g. a file size.
        /// </summary>
        public static byte[] generateTLVObject(byte Tag, short Value)
        {
            return generateTLVObject(Tag, HelperClass.HiByte(Value), HelperClass.LoByte(Value));
        }

        /// <summary>
        /// A two-byte big-endian value, e.g. a file ID.
        /// </summary>
        public static byte[] generateTLVObject(byte Tag, ushort Value)
        {
            return generateTLVObject(Tag, HelperClass.HiByte(Value), HelperClass.LoByte(Value));
        }

        private static byte[] encodeLength(int iLength)
        {
            if (iLength < 0x80)
                return new byte[] { (byte)iLength };
            if (iLength < 0x100)
                return new byte[] { 0x81, (byte)iLength };
            return new byte[] { 0x82, HelperClass.HiByte(iLength), HelperClass.LoByte(iLength) };
        }

        /// <summary>
        /// Joins the parts in order; null parts are left out.
        /// </summary>
        public static byte[] ConcateByte(params byte[][] Parts)
        {
            List<byte> result = new List<byte>();
            foreach (byte[] part in Parts)
            {
                if (part != null)
                    result.AddRange(part);
            }
            return result.ToArray();
        }
    }
}
