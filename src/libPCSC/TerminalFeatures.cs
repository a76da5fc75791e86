using System;
using System.Runtime.InteropServices;

namespace libPCSC
{
    /// <summary>
    /// The PIN-pad features a reader reports (PC/SC part 10): whether it can verify or modify a
    /// PIN itself, and the control code for each feature.
    /// </summary>
    public class TerminalFeatures
    {
        public bool VerifyPin;
        public bool VerifyPinDirect;
        public bool ModifyPin;
        public bool ModifyPinDirect;
        public bool GetKeyPressed;
        public UIntPtr pVerifyPinStart;
        public UIntPtr pVerifyPinFinish;
        public UIntPtr pVerifyPinDirect;
        public UIntPtr pModifyPinStart;
        public UIntPtr pModifyPinFinish;
        public UIntPtr pModifyPinDirect;
        public UIntPtr pGet_Key_Pressed;
    }

    /// <summary>
    /// PIN_VERIFY_STRUCTURE of PC/SC part 10, packed as the reader expects it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CCID_PIN_VERIFY_STRUCTURE
    {
        public byte bTimeOut;
        public byte bTimeOut2;
        public byte bmFormatString;
        public byte bmPINBlockString;
        public byte bmPINLengthFormat;
        public ushort wPINMaxExtraDigit;
        public byte bEntryValidationCondition;
        public byte bNumberMessage;
        public ushort wLangId;
        public byte bMsgIndex;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] bTeoPrologue;
        public uint ulDataLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[] abData;
    }
}
