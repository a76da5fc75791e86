/*
 * Two layouts of the PC/SC SCARD_READERSTATE structure for marshalling to native code. They differ
 * only in the width of the state and ATR-length fields: ulong in READERSTATE64, uint in
 * READERSTATE32. szReader is marshalled as an ANSI string pointer, and rgbAtr is held inline as a
 * fixed 36-byte array.
 */
using System;
using System.Runtime.InteropServices;

namespace libPCSC
{
    [Serializable()]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct READERSTATE64
    {
        [MarshalAs(UnmanagedType.LPStr)] public string szReader;
        public IntPtr pvUserData;
        public ulong dwCurrentState;
        public ulong dwEventState;
        public ulong cbAtr;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
        public byte[] rgbAtr;
    }

    [Serializable()]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct READERSTATE32
    {
        [MarshalAs(UnmanagedType.LPStr)] public string szReader;
        public IntPtr pvUserData;
        public uint dwCurrentState;
        public uint dwEventState;
        public uint cbAtr;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
        public byte[] rgbAtr;
    }
}
