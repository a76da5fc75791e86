using System;
using System.Runtime.InteropServices;
using libPCSC;
using libPCSC.pcscWrapper;
using libSmartCard.Types;

namespace libSmartCard
{
    /// <summary>
    /// A card in a reader: the connection through the card's own PC/SC wrapper, transactions,
    /// what the ATR says, and the commands every card class offers (ISO 7816 in
    /// SmartCard_ISO7816, the TCOS and HBA specifics in its subclasses).
    /// </summary>
    [ComVisible(true)]
    public abstract class SmartCard
    {
        public const string CARDTYPE_UNDEFINED = "Undefined";
        public const string CARDTYPE_UNKNOWN = "Unknown";

        protected IpcscWrapper pcscWrapper;
        protected UIntPtr iCard;
        protected UIntPtr dwProtocol;
        protected string sReader;
        protected string myCardType = CARDTYPE_UNDEFINED;
        protected byte[] myCardVersionInfo;
        /// <summary>
        /// The byte emptyFile writes over a file's content.
        /// </summary>
        protected byte fillByte = 0x00;
        protected TerminalFeatures myFeatures;
        private UIntPtr iContext;
        private bool bConnected;
        private int iTransactionDepth;

        /// <summary>
        /// Opens a wrapper of the given type on the given context and connects to the card in the
        /// reader (shared, T=0 or T=1). Throws a SmartCardException when there is no card to
        /// connect to.
        /// </summary>
        protected SmartCard(UIntPtr Context, string Reader, Type wrapperType)
        {
            sReader = Reader;
            iContext = Context;
            pcscWrapper = (IpcscWrapper)Activator.CreateInstance(wrapperType);
            dwProtocol = (UIntPtr)(uint)Protocols.SCARD_PROTOCOL_Tx;
            UIntPtr hCard = pcscWrapper.Connect(Context, Reader, (UIntPtr)(uint)SCARD_ShareMode.SCARD_SHARE_SHARED, ref dwProtocol);
            if (isPCSCError(hCard))
                throw SmartCardException.PCSCError("SmartCard()", HelperClass.GetAttrDesc((PCSC_RETURN)(uint)hCard));
            iCard = hCard;
            bConnected = true;
            myFeatures = pcscWrapper.getTerminalFeatures(iCard);
        }

        /// <summary>
        /// Connect gives either the card handle or a PC/SC error code (0x801000xx).
        /// </summary>
        private static bool isPCSCError(UIntPtr hCard)
        {
            return ((ulong)hCard & 0xFFFFFF00) == 0x80100000;
        }

        #region ATR rules
        /// <summary>
        /// The ATR of the card in the reader, or null when there is none.
        /// </summary>
        public static byte[] getATRBytes(string Reader, IpcscWrapper wrapper, UIntPtr Context)
        {
            object state;
            try
            {
                state = wrapper.getReaderState(Context, Reader);
            }
            catch (pcscException)
            {
                return null;
            }
            byte[] bAtr;
            int iLength;
            if (state is READERSTATE64)
            {
                bAtr = ((READERSTATE64)state).rgbAtr;
                iLength = (int)((READERSTATE64)state).cbAtr;
            }
            else
            {
                bAtr = ((READERSTATE32)state).rgbAtr;
                iLength = (int)((READERSTATE32)state).cbAtr;
            }
            if (bAtr == null || iLength == 0)
                return null;
            byte[] result = new byte[Math.Min(iLength, bAtr.Length)];
            Array.Copy(bAtr, result, result.Length);
            return result;
        }

        /// <summary>
        /// The historical bytes: their number is the low nibble of T0, and they end one byte
        /// before the last ATR byte (the check byte), as CardFactory.getChipType reads them.
        /// Null when fewer than six are there. Their layout on these cards: H0 the category (80 a
        /// TCOS card, 81 a health-professional card), H2 manufacturer, H3 chip, H4 and H5 the
        /// version (TCOS major and minor, or the health card's generation).
        /// </summary>
        private static byte[] historicalBytes(byte[] bATR)
        {
            if (bATR == null || bATR.Length < 2)
                return null;
            int iHistorical = bATR[1] & 0x0F;
            int iOffset = bATR.Length - iHistorical - 1;
            if (iHistorical < 6 || iOffset < 2)
                return null;
            byte[] result = new byte[iHistorical];
            Array.Copy(bATR, iOffset, result, 0, iHistorical);
            return result;
        }

        /// <summary>
        /// The TCOS major version from the ATR; 0 when the ATR is not a TCOS card's.
        /// </summary>
        public static int getMajorVersion(byte[] bATR)
        {
            byte[] h = historicalBytes(bATR);
            return (h != null && h[0] == 0x80) ? h[4] : 0;
        }

        protected static int getMinorVersion(byte[] bATR)
        {
            byte[] h = historicalBytes(bATR);
            return (h != null && h[0] == 0x80) ? h[5] : 0;
        }

        /// <summary>
        /// The generation of a health-professional card from the ATR; 0 for any other card.
        /// </summary>
        protected static int isHBACard(byte[] bATR)
        {
            byte[] h = historicalBytes(bATR);
            return (h != null && h[0] == 0x81) ? h[4] : 0;
        }

        /// <summary>
        /// Asks the card in the reader for its version data (80 AA 06) on a connection of its own.
        /// Null when the card gives none (at least 11 bytes).
        /// </summary>
        public static byte[] getVersionCardInfo(string Reader, Type wrapperType)
        {
            IpcscWrapper wrapper = (IpcscWrapper)Activator.CreateInstance(wrapperType);
            UIntPtr hContext = wrapper.EstablishContext(UIntPtr.Zero);
            try
            {
                UIntPtr protocol = (UIntPtr)(uint)Protocols.SCARD_PROTOCOL_Tx;
                UIntPtr hCard = wrapper.Connect(hContext, Reader, (UIntPtr)(uint)SCARD_ShareMode.SCARD_SHARE_SHARED, ref protocol);
                if (isPCSCError(hCard))
                    return null;
                APDU apdu = new APDU(0x80, 0xAA, (byte)CardInfo.VersionInfo, 0x00, null, true);
                RAPDU rapdu = new RAPDU(wrapper.Transmit(hCard, apdu.COMMAND, protocol));
                wrapper.Disconnect(hCard, (UIntPtr)(uint)SCARD_Disposition.SCARD_LEAVE_CARD);
                return (rapdu.is9000 && rapdu.Response.Length >= 11) ? rapdu.Response : null;
            }
            finally
            {
                wrapper.ReleaseContext(hContext);
            }
        }
        #endregion

        #region connection
        public bool Connected
        {
            get { return bConnected; }
        }

        public string Reader
        {
            get { return sReader; }
        }

        public bool SupportsVerifyPinPad
        {
            get { return myFeatures != null && (myFeatures.VerifyPinDirect || myFeatures.VerifyPin); }
        }

        public bool SupportsModifyPinPad
        {
            get { return myFeatures != null && (myFeatures.ModifyPinDirect || myFeatures.ModifyPin); }
        }

        /// <summary>
        /// Transactions nest: only the outermost Begin and End reach the reader, and an End
        /// without a Begin does nothing.
        /// </summary>
        public void BeginTransaction()
        {
            if (iTransactionDepth++ == 0)
                pcscWrapper.BeginTransAction(iCard);
        }

        public void EndTransaction()
        {
            if (iTransactionDepth > 0 && --iTransactionDepth == 0)
                pcscWrapper.EndTransAction(iCard, (UIntPtr)(uint)SCARD_Disposition.SCARD_LEAVE_CARD);
        }

        /// <summary>
        /// Sends a command APDU as it is and gives the card's answer with its status word (null
        /// when the card did not answer).
        /// </summary>
        public byte[] Transmit(byte[] bCommand)
        {
            if (!Connected)
                throw SmartCardException.NotConnected("Transmit()");
            return pcscWrapper.Transmit(iCard, bCommand, dwProtocol);
        }

        public byte[] getATR()
        {
            return getATRBytes(sReader, pcscWrapper, iContext);
        }

        public void setCardVersionInfo(byte[] bCardInfo)
        {
            myCardVersionInfo = bCardInfo;
        }
        #endregion

        #region forms of the commands below
        public CardResponse SelectApplicationbyAppID(string sAID)
        {
            return SelectApplicationbyAppID(HelperClass.HexStringToByte(sAID));
        }

        public CardResponse SelectFilebyID(short sFileID)
        {
            return SelectFilebyID(new byte[] { HelperClass.HiByte(sFileID), HelperClass.LoByte(sFileID) }, eFileInfo.FileInfo_NONE);
        }

        public CardResponse SelectFilebyID(string sFileID)
        {
            return SelectFilebyID(HelperClass.HexStringToByte(sFileID), eFileInfo.FileInfo_NONE);
        }

        public CardResponse SelectFilebyID(string sFileID, eFileInfo FileInfo)
        {
            return SelectFilebyID(HelperClass.HexStringToByte(sFileID), FileInfo);
        }

        public CardResponse SelectFilebyID(byte[] bFileID)
        {
            return SelectFilebyID(bFileID, eFileInfo.FileInfo_NONE);
        }

        /// <summary>
        /// The whole content of the selected transparent file.
        /// </summary>
        public CardResponse readBinaryFile()
        {
            return readBinaryFile(0xFFFF);
        }

        /// <summary>
        /// Record numbers given as decimal text, e.g. "3".
        /// </summary>
        public CardResponse readRecordIntNr(string sRecord)
        {
            return readRecord(int.Parse(sRecord));
        }

        public CardResponse updateRecordIntNr(string sRecord, byte[] bData)
        {
            return updateRecord(int.Parse(sRecord), bData);
        }

        public CardResponse eraseRecord(string sRecord)
        {
            return eraseRecord(int.Parse(sRecord));
        }

        public CardResponse createFile(FCP fileFCP)
        {
            return createFile(fileFCP, null, null);
        }

        public CardResponse deleteFile(short sFileID)
        {
            return deleteFile(new byte[] { HelperClass.HiByte(sFileID), HelperClass.LoByte(sFileID) });
        }

        public CardResponse deleteFile(string sFileID)
        {
            return deleteFile(HelperClass.HexStringToByte(sFileID));
        }

        public CardResponse emptyFile(string sFileID)
        {
            return emptyFile(HelperClass.HexStringToByte(sFileID));
        }
        #endregion

        #region commands
        public abstract bool TCOS { get; }
        public abstract bool isECC { get; }
        public abstract bool isHBA();
        public abstract int getMajorVersion();
        public abstract int getMinorVersion();
        public abstract string getChipType();
        public abstract string getCardType();
        public abstract string getCardType(short bFileID);
        public abstract string getCardNumber();
        public abstract string getCardNumber(byte[] bFileID);
        public abstract string[] ListFiles();
        protected abstract CardResponse getCardInfo(CardInfo InfoByte);

        public abstract CardResponse SelectMF();
        public abstract CardResponse SelectApplicationbyAppID(byte[] bAID);
        public abstract CardResponse SelectFilebyID(byte[] bFileID, eFileInfo FileInfo);
        public abstract CardResponse SelectFilePath(string sPath, eFileInfo FileInfo);
        public abstract CardResponse readBinaryFile(int iLength);
        public abstract CardResponse writeBinaryFile(byte[] bData);
        public abstract CardResponse writeBinaryFileResize(byte[] bData, byte[] bFileID);
        public abstract CardResponse emptyFile(byte[] bFileID);
        public abstract CardResponse readRecord(int iRecord);
        public abstract CardResponse updateRecord(int iRecord, byte[] bData);
        public abstract CardResponse appendRecord(byte[] bData);
        public abstract CardResponse eraseRecord(int iRecord);
        public abstract CardResponse searchRecord(byte[] bData);

        public abstract FCP getFCPFromData(byte[] bData);
        public abstract FCP createBinaryFCP(short FileSize, ushort FileID, byte ShortEF, LifeCycleStatus LifeCycle, InternalFileType FileType, bool KeyData, bool PasswordData, ACL AcccessRules);
        public abstract FCP createRecordFCP(short FileSize, ushort FileID, short RecordLength, byte RecordCount, byte ShortEF, FileDescriptor Descriptor, LifeCycleStatus LifeCycle, InternalFileType FileType, bool KeyData, bool PasswordData, ACL AcccessRules);
        public abstract FCP createDirectoryFCP(byte[] DirectoryName, ushort FileID, LifeCycleStatus LifeCycle, ACL AcccessRules);
        public abstract CardResponse createFile(FCP fileFCP, byte[] bFCI, byte[] bFMD);
        public abstract CardResponse deleteFile(byte[] bFileID);
        public abstract CardResponse deleteFile();
        public abstract CardResponse activateFile();
        public abstract CardResponse deActivateFile();

        public abstract PinStatus getPinStatus(byte bPWDID);
        public abstract CardResponse Login(byte bPWDID, byte[] bPWD);
        public abstract CardResponse LoginPinPad(byte bPWDID, int iMinLen, int iMaxLen);
        public abstract CardResponse ChangePin(byte bPWDID, byte[] bPWDOld, byte[] bPWDNew);
        public abstract CardResponse ChangePinPinPad(byte bPWDID, int iMinLen, int iMaxLen);
        public abstract CardResponse initPinPinPad(byte bPWDID, byte[] bNullPin, int iMinLen, int iMaxLen);
        public abstract CardResponse resetPin(byte bPWDID, byte[] bPWDOld, byte[] bPWDNew);
        public abstract CardResponse resetPinPinPad(byte bPWDID, int iMinLen, int iMaxLen);

        public abstract CardResponse getRandom(int iCount);
        public abstract CardResponse ExternalAuthenticate(byte bKeyID, byte[] bData);
        public abstract CardResponse MSESet(byte AlgoID, byte KeyID, byte KeyTag, byte P1, byte P2, bool bWithAlgoID);
        public abstract CardResponse SKCrypt(byte AlgoID, byte KeyID, byte[] bData, bool bWithAlgoID);
        public abstract CardResponse SignData(byte[] bData, bool bAsDecrypt);
        public abstract CardResponse DoDES3(bool Encryption, byte AlgoID, byte KeyID, byte[] bData);
        public abstract CardResponse activateKey(byte AlgoID, byte KeyID);
        protected abstract KeyDRecord getKeyStatus(byte bKeyID, short bKeyDFile);
        public abstract CardResponse ImportKeyData(byte KeyID, byte[] OID, byte[] PrimeModulus, byte[] FirstCoefficient, byte[] SecondCoefficient, byte[] BasePointG, byte[] OrderN, byte[] PrivateKey, byte[] CofactorH, string RNR);
        public abstract CardResponse ImportPublicKeyData(byte[] OID, byte[] PrimeModulus, byte[] FirstCoefficient, byte[] SecondCoefficient, byte[] BasePointG, byte[] OrderN, byte[] PublicKey, byte[] CofactorH, string RNR);
        #endregion
    }
}
