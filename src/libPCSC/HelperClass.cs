using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;

namespace libPCSC
{
    /// <summary>
    /// Conversions between bytes, hex strings and text, and facts about the runtime.
    /// </summary>
    public static class HelperClass
    {
        /// <summary>
        /// "3F00" gives { 0x3F, 0x00 }. Returns null for null, an odd length or a non-hex
        /// character, so callers can use it as a hex test.
        /// </summary>
        public static byte[] HexStringToByte(string sHex)
        {
            if (sHex == null || sHex.Length % 2 != 0)
                return null;
            byte[] bResult = new byte[sHex.Length / 2];
            for (int i = 0; i < bResult.Length; i++)
            {
                int hi = Uri.IsHexDigit(sHex[2 * i]) ? Uri.FromHex(sHex[2 * i]) : -1;
                int lo = Uri.IsHexDigit(sHex[2 * i + 1]) ? Uri.FromHex(sHex[2 * i + 1]) : -1;
                if (hi < 0 || lo < 0)
                    return null;
                bResult[i] = (byte)((hi << 4) | lo);
            }
            return bResult;
        }

        /// <summary>
        /// Upper-case hex without separators; null gives "".
        /// </summary>
        public static string HexValuesToHexString(byte[] bData)
        {
            if (bData == null)
                return "";
            return HexValuesToHexString(bData, bData.Length);
        }

        /// <summary>
        /// The first iLength bytes as hex. Gives "Unknown Number" when there are no such bytes.
        /// </summary>
        public static string HexValuesToHexString(byte[] bData, int iLength)
        {
            if (bData == null || iLength < 0 || iLength > bData.Length)
                return "Unknown Number";
            StringBuilder sb = new StringBuilder(iLength * 2);
            for (int i = 0; i < iLength; i++)
                sb.Append(bData[i].ToString("X2"));
            return sb.ToString();
        }

        /// <summary>
        /// Bytes read as ASCII text.
        /// </summary>
        public static string HexValuesToString(byte[] bData)
        {
            if (bData == null)
                return "";
            return Encoding.ASCII.GetString(bData);
        }

        /// <summary>
        /// Text as ASCII bytes, e.g. the PIN "1234" gives 31 32 33 34.
        /// </summary>
        public static byte[] StringToHexValues(string s)
        {
            if (s == null)
                return null;
            return Encoding.ASCII.GetBytes(s);
        }

        /// <summary>
        /// Text as UTF-16 (little endian) bytes, two per character.
        /// </summary>
        public static byte[] StringToWHexValues(string s)
        {
            if (s == null)
                return null;
            return Encoding.Unicode.GetBytes(s);
        }

        /// <summary>
        /// Big-endian value of up to four bytes, e.g. 2F 02 gives 0x2F02.
        /// </summary>
        public static int BytesToInt(byte[] bData)
        {
            int iResult = 0;
            if (bData == null)
                return 0;
            foreach (byte b in bData)
                iResult = (iResult << 8) | b;
            return iResult;
        }

        public static byte HiByte(int iValue)
        {
            return (byte)((iValue >> 8) & 0xFF);
        }

        public static byte LoByte(int iValue)
        {
            return (byte)(iValue & 0xFF);
        }

        public static ushort LoWord(int iValue)
        {
            return (ushort)(iValue & 0xFFFF);
        }

        public static bool EqualArray(byte[] a, byte[] b)
        {
            if (a == null || b == null)
                return a == b;
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The [Description] text of an enum value, or its name when it has none.
        /// </summary>
        public static string GetAttrDesc<T>(T value)
        {
            string sName = value.ToString();
            System.Reflection.FieldInfo fi = typeof(T).GetField(sName);
            if (fi != null)
            {
                object[] attrs = fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attrs.Length > 0)
                    return ((DescriptionAttribute)attrs[0]).Description;
            }
            return sName;
        }

        public static bool IsRunningOnMono()
        {
            return Type.GetType("Mono.Runtime") != null;
        }

        public static bool Is64BitRuntime()
        {
            return IntPtr.Size == 8;
        }

        /// <summary>
        /// Trace output for following the reader menu on macOS, where the UI cannot be debugged.
        /// </summary>
        public static void DebugMac(string sMessage)
        {
            Trace.WriteLine("DebugMac: " + sMessage);
        }
    }
}
