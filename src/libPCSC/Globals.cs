using System;

namespace libPCSC
{
    public static class Globals
    {
        /// <summary>
        /// What EstablishContext gives when no context could be opened.
        /// </summary>
        public static readonly UIntPtr SCARD_INVALID_HANDLE = UIntPtr.Zero;
    }

    /// <summary>
    /// A PC/SC call failed; the message names the call and the PC/SC error.
    /// </summary>
    public class pcscException : Exception
    {
        public pcscException(string sMessage) : base(sMessage) { }
    }

    public static class Result
    {
        public static readonly UIntPtr Ok = UIntPtr.Zero;
    }

    /// <summary>
    /// PC/SC return codes as the wrappers hand them on (see PCSC_RETURN for their texts).
    /// </summary>
    public static class WinErrors
    {
        public static readonly UIntPtr SCARD_F_INTERNAL_ERROR = (UIntPtr)(uint)PCSC_RETURN.SCARD_F_INTERNAL_ERROR;
        public static readonly UIntPtr SCARD_E_INVALID_HANDLE = (UIntPtr)(uint)PCSC_RETURN.SCARD_E_INVALID_HANDLE;
        public static readonly UIntPtr SCARD_E_UNKNOWN_READER = (UIntPtr)(uint)PCSC_RETURN.SCARD_E_UNKNOWN_READER;
        public static readonly UIntPtr SCARD_F_COMM_ERROR = (UIntPtr)(uint)PCSC_RETURN.SCARD_F_COMM_ERROR;
        public static readonly UIntPtr SCARD_E_UNKNOWN_CARD = (UIntPtr)(uint)PCSC_RETURN.SCARD_E_UNKNOWN_CARD;
        public static readonly UIntPtr SCARD_E_NO_SMARTCARD = (UIntPtr)(uint)PCSC_RETURN.SCARD_E_NO_SMARTCARD;
    }

    public static class SCARD_PROTOCOL
    {
        public static readonly UIntPtr T1 = (UIntPtr)(uint)Protocols.SCARD_PROTOCOL_T1;
    }

    public static class ReturnValues
    {
        public static uint UIntRet(UIntPtr value)
        {
            return (uint)value;
        }
    }

    public class Status
    {
        /// <summary>
        /// Reader state bits of SCARD_READERSTATE.
        /// </summary>
        public enum SCARD_STATE : uint
        {
            CHANGED = 0x0002,
            UNKNOWN = 0x0004,
            EMPTY = 0x0010,
            PRESENT = 0x0020,
            MUTE = 0x0200
        }
    }

    public enum eAPDU_CLA : byte
    {
        StandardCommand = 0x00,
        TCOS = 0x80
    }

    public enum eAPDU_INS : byte
    {
        TCOS_DeactivateMF = 0x04,
        StandardCommand_MSE = 0x22,
        StandardCommand_Encrypt_Decrypt = 0x2A,
        TCOS_ReactivateMF = 0x44,
        StandardCommand_ImportKeyData = 0x54,
        StandardCommand_SEARCH_RECORD = 0xA2,
        TCOS_GetCardInfo = 0xAA,
        StandardCommand_WRITE_RECORD = 0xD2,
        StandardCommand_UPDATE_BINARY = 0xD6,
        StandardCommand_CREATE_FILE = 0xE0,
        StandardCommand_DELETE_FILE = 0xE4
    }

    /// <summary>
    /// Tags of the MSE data and of the ECC key import templates.
    /// </summary>
    public enum eAPDU_TLV
    {
        SimpleECCImport_OID = 0x06,
        MSE_ALGO_ID = 0x80,
        SimpleECCImport_PrimeModulus = 0x81,
        SimpleECCImport_FirstCoefficient = 0x82,
        SimpleECCImport_SecondCoefficient = 0x83,
        MSE_KEY_ID = 0x83,
        SimpleECCImport_BasePointG = 0x84,
        SimpleECCImport_OrderN = 0x85,
        SimpleECCImport_PrivateKey = 0x86,
        SimpleECCImport_PublicKey = 0x86,
        SimpleECCImport_CofactorH = 0x87,
        SimpleECCImport_SecurityEnv = 0xB8,
        SimpleECCImport_KeyData = 0x7F48,
        SimpleECCImport_PublicKeyData = 0x7F49
    }
}
