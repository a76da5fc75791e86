using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using libPCSC;
using libSmartCard.Types;

namespace libSmartCard
{
    /// <summary>
    /// A card that speaks ISO 7816-4: selection, binary and record files, file management, PIN
    /// commands and the security operations. The TCOS and HBA classes override what their cards
    /// do differently; commands that only they know throw NotImplemented here.
    /// </summary>
    [ComVisible(true)]
    public class SmartCard_ISO7816 : SmartCard
    {
        public SmartCard_ISO7816(UIntPtr Context, string Reader, Type wrapperType)
            : base(Context, Reader, wrapperType)
        {
        }

        /// <summary>
        /// CardFactory asks every card class; the generic class is the fallback and claims no ATR.
        /// </summary>
        public static bool isValidCard(byte[] bATR)
        {
            return false;
        }

        public static bool isValidCardInfo(byte[] bCardInfo)
        {
            return false;
        }

        /// <summary>
        /// Sends the command and turns the answer into a CardResponse: success only with 9000.
        /// </summary>
        protected CardResponse send(APDU apdu, string sFunction)
        {
            if (!Connected)
                throw SmartCardException.NotConnected(sFunction + "()");
            RAPDU rapdu = new RAPDU(pcscWrapper.Transmit(iCard, apdu.COMMAND, dwProtocol));
            byte ins = apdu.COMMAND[1];
            if (rapdu.is9000)
                return new CardResponse(apdu, ins, rapdu.StatusWord, rapdu.Response, sFunction);
            return new CardResponse(apdu, ins, rapdu.StatusWord, rapdu.Response, "Unknown Error !", sFunction);
        }

        #region card facts
        public override bool TCOS { get { return false; } }
        public override bool isECC { get { return false; } }
        public override bool isHBA() { return false; }

        public override int getMajorVersion()
        {
            return getMajorVersion(getATR());
        }

        public override int getMinorVersion()
        {
            return getMinorVersion(getATR());
        }

        public override string getChipType()
        {
            return CardFactory.getChipType(getATR());
        }

        public override string getCardType()
        {
            return getCardType(0x2F00);
        }

        /// <summary>
        /// A plain card tells nothing of its type.
        /// </summary>
        public override string getCardType(short bFileID)
        {
            myCardType = CARDTYPE_UNKNOWN;
            return myCardType;
        }

        public override string getCardNumber()
        {
            return getCardNumber(new byte[] { 0x2F, 0x02 });
        }

        /// <summary>
        /// The value of the first TLV object in the file (EF.GDO: 5A and the ICC serial number)
        /// as hex, or "Unknown Number".
        /// </summary>
        public override string getCardNumber(byte[] bFileID)
        {
            string sNumber = "Unknown Number";
            BeginTransaction();
            try
            {
                if (SelectMF().Success && SelectFilebyID(bFileID).Success)
                {
                    CardResponse r = readBinaryFile();
                    if (r.Success)
                    {
                        string s = HelperClass.HexValuesToHexString(new TLVObject(r.Response).Value);
                        if (s.Length > 0)
                            sNumber = s;
                    }
                }
            }
            finally
            {
                EndTransaction();
            }
            return sNumber;
        }

        /// <summary>
        /// The applications listed in EF.DIR: records 61 {4F AID, 50 label}, or the same templates
        /// one after another in a transparent file. Null when the file cannot be selected.
        /// </summary>
        public Applications[] ListApplications(short bFileID)
        {
            List<Applications> apps = new List<Applications>();
            BeginTransaction();
            try
            {
                if (!SelectMF().Success || !SelectFilebyID(bFileID).Success)
                    return null;
                List<TLVObject> templates = new List<TLVObject>();
                CardResponse r = readRecord(1);
                if (r.Success)
                {
                    for (int i = 2; r.Success; r = readRecord(i++))
                        templates.Add(new TLVObject(r.Response));
                }
                else
                {
                    r = readBinaryFile();
                    TLVObject all = new TLVObject(TLVObject.generateTLVObject(0x70, r.Response));
                    if (r.Success && all.getSubObjects() != null)
                        templates.AddRange(all.getSubObjects());
                }
                foreach (TLVObject t in templates)
                {
                    TLVObject aid = t.getSubObject(0x4F);
                    TLVObject label = t.getSubObject(0x50);
                    if (t.Tag == 0x61 && aid != null)
                        apps.Add(new Applications(HelperClass.HexValuesToHexString(aid.Value), label == null ? "" : HelperClass.HexValuesToString(label.Value)));
                }
            }
            finally
            {
                EndTransaction();
            }
            return apps.ToArray();
        }

        /// <summary>
        /// The file IDs (four hex digits each) in the current DF, from the card info.
        /// </summary>
        public override string[] ListFiles()
        {
            CardResponse r = getCardInfo(CardInfo.FileList);
            if (!r.Success || r.Response == null)
                return new string[0];
            string[] files = new string[r.Response.Length / 2];
            for (int i = 0; i < files.Length; i++)
                files[i] = HelperClass.HexValuesToHexString(new byte[] { r.Response[2 * i], r.Response[2 * i + 1] });
            return files;
        }

        protected override CardResponse getCardInfo(CardInfo InfoByte)
        {
            throw SmartCardException.NotImplemented("getCardInfo()");
        }
        #endregion

        #region selection, reading and writing
        public override CardResponse SelectMF()
        {
            return send(new APDU(0x00, ClassByte.SELECT, 0x00, 0x0C, new byte[] { 0x3F, 0x00 }), "SelectMF");
        }

        public override CardResponse SelectApplicationbyAppID(byte[] bAID)
        {
            return send(new APDU(0x00, ClassByte.SELECT, 0x04, 0x0C, bAID), "SelectApplicationbyAppID");
        }

        /// <summary>
        /// Selects by file ID; FileInfo says which file information comes back (P2).
        /// </summary>
        public override CardResponse SelectFilebyID(byte[] bFileID, eFileInfo FileInfo)
        {
            return send(new APDU(0x00, ClassByte.SELECT, 0x00, (byte)FileInfo, bFileID, FileInfo != eFileInfo.FileInfo_NONE), "SelectFilebyID");
        }

        /// <summary>
        /// The path from the MF as hex file IDs, e.g. "3F00/4000/C000" or "4000C000" (a
        /// leading 3F00 and any separators are left out).
        /// </summary>
        public override CardResponse SelectFilePath(string sPath, eFileInfo FileInfo)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in sPath)
            {
                if (Uri.IsHexDigit(c))
                    sb.Append(c);
            }
            string sHex = sb.ToString().ToUpper();
            if (sHex.StartsWith("3F00"))
                sHex = sHex.Substring(4);
            return send(new APDU(0x00, ClassByte.SELECT, 0x08, (byte)FileInfo, HelperClass.HexStringToByte(sHex), FileInfo != eFileInfo.FileInfo_NONE), "SelectFilePath");
        }

        /// <summary>
        /// Reads up to iLength bytes of the selected file from its start, 256 at a time, until the
        /// file ends.
        /// </summary>
        public override CardResponse readBinaryFile(int iLength)
        {
            List<byte> data = new List<byte>();
            CardResponse r = null;
            while (data.Count < iLength && data.Count <= 0x7FFF)
            {
                int iChunk = Math.Min(iLength - data.Count, 256);
                r = send(new APDU(0x00, 0xB0, HelperClass.HiByte(data.Count), HelperClass.LoByte(data.Count), null, iChunk), "readBinaryFile");
                if (!r.Success)
                {
                    if (data.Count == 0)
                        return r;
                    break;
                }
                data.AddRange(r.Response);
                if (r.Response.Length < iChunk)
                    break;
            }
            return new CardResponse(0xB0, unchecked((short)0x9000), data.ToArray(), "readBinaryFile");
        }

        /// <summary>
        /// Writes the data into the selected file from its start, 255 bytes per command.
        /// </summary>
        public override CardResponse writeBinaryFile(byte[] bData)
        {
            if (bData == null)
                return new CardResponse(0xD6, 0, null, "Invalid Input !", "writeBinaryFile");
            CardResponse r = null;
            int iOffset = 0;
            do
            {
                byte[] bChunk = new byte[Math.Min(bData.Length - iOffset, 255)];
                Array.Copy(bData, iOffset, bChunk, 0, bChunk.Length);
                r = send(new APDU(0x00, 0xD6, HelperClass.HiByte(iOffset), HelperClass.LoByte(iOffset), bChunk), "writeBinaryFile");
                iOffset += bChunk.Length;
            } while (r.Success && iOffset < bData.Length);
            return r;
        }

        /// <summary>
        /// Deletes the binary file and creates it again with the data's length, then writes the
        /// data. The file keeps its ID, short EF, life cycle, type and key/password flags and gets
        /// the TCOS 2 certificate rules: SmartCard_TCOS2 takes this method from here.
        /// </summary>
        public override CardResponse writeBinaryFileResize(byte[] bData, byte[] bFileID)
        {
            if (bData == null)
                return new CardResponse(0xD6, 0, null, "Invalid Input !", "writeBinaryFileResize");
            CardResponse r = SelectFilebyID(bFileID, eFileInfo.FileInfo_FCP);
            if (!r.Success)
                return r;
            FCP fcp = getFCPFromData(r.Response);
            if (!fcp.isBinaryFile)
                return new CardResponse(0xD6, 0, null, "No binary file !", "writeBinaryFileResize");
            deleteFile();
            r = createFile(createBinaryFCP((short)bData.Length, fcp.FileIDAsShort, fcp.ShortEF, fcp.LifeCycle, fcp.FileType, fcp.isKeyFile, fcp.isPasswordFile, ACL.Certificate_TCOS2));
            return r.Success ? writeBinaryFile(bData) : r;
        }

        /// <summary>
        /// Selects the transparent file and overwrites all of it with fillByte.
        /// </summary>
        public override CardResponse emptyFile(byte[] bFileID)
        {
            BeginTransaction();
            try
            {
                CardResponse r = SelectFilebyID(bFileID, eFileInfo.FileInfo_FCP);
                if (!r.Success)
                    return r;
                FCP fcp = getFCPFromData(r.Response);
                if (!fcp.isBinaryFile)
                    return new CardResponse(0xD6, 0, null, "No binary file !", "emptyFile");
                byte[] bFill = new byte[fcp.FileSize];
                for (int i = 0; i < bFill.Length; i++)
                    bFill[i] = fillByte;
                return writeBinaryFile(bFill);
            }
            finally
            {
                EndTransaction();
            }
        }

        public override CardResponse readRecord(int iRecord)
        {
            return send(new APDU(0x00, 0xB2, (byte)iRecord, 0x04, null, true), "readRecord");
        }

        public override CardResponse updateRecord(int iRecord, byte[] bData)
        {
            return send(new APDU(0x00, 0xDC, (byte)iRecord, 0x04, bData), "updateRecord");
        }

        public override CardResponse appendRecord(byte[] bData)
        {
            return send(new APDU(0x00, 0xE2, 0x00, 0x00, bData), "appendRecord");
        }

        public override CardResponse eraseRecord(int iRecord)
        {
            return send(new APDU(0x00, 0x0C, (byte)iRecord, 0x04), "eraseRecord");
        }

        /// <summary>
        /// The numbers of the records that contain the data.
        /// </summary>
        public override CardResponse searchRecord(byte[] bData)
        {
            return send(new APDU(0x00, 0xA2, 0x00, 0x00, bData, true), "searchRecord");
        }
        #endregion

        #region file management
        public override FCP getFCPFromData(byte[] bData)
        {
            return new FCP_TCOS3(bData);
        }

        public override FCP createBinaryFCP(short FileSize, ushort FileID, byte ShortEF, LifeCycleStatus LifeCycle, InternalFileType FileType, bool KeyData, bool PasswordData, ACL AcccessRules)
        {
            return new FCP_TCOS3(FileSize, FileID, ShortEF, LifeCycle, FileType, KeyData, PasswordData, AcccessRules);
        }

        public override FCP createRecordFCP(short FileSize, ushort FileID, short RecordLength, byte RecordCount, byte ShortEF, FileDescriptor Descriptor, LifeCycleStatus LifeCycle, InternalFileType FileType, bool KeyData, bool PasswordData, ACL AcccessRules)
        {
            return new FCP_TCOS3(FileSize, FileID, RecordLength, RecordCount, ShortEF, Descriptor, LifeCycle, FileType, KeyData, PasswordData, AcccessRules);
        }

        public override FCP createDirectoryFCP(byte[] DirectoryName, ushort FileID, LifeCycleStatus LifeCycle, ACL AcccessRules)
        {
            return new FCP_TCOS3(DirectoryName, FileID, LifeCycle, AcccessRules);
        }

        /// <summary>
        /// Creates the file in the current DF; the new file is selected afterwards.
        /// </summary>
        public override CardResponse createFile(FCP fileFCP, byte[] bFCI, byte[] bFMD)
        {
            return send(new APDU(0x00, 0xE0, 0x00, 0x00, TLVObject.ConcateByte(fileFCP.DATA, bFCI, bFMD)), "createFile");
        }

        public override CardResponse deleteFile(byte[] bFileID)
        {
            return send(new APDU(0x00, 0xE4, 0x02, 0x00, bFileID), "deleteFile");
        }

        /// <summary>
        /// Deletes the selected file; its DF is selected afterwards.
        /// </summary>
        public override CardResponse deleteFile()
        {
            return send(new APDU(0x00, 0xE4, 0x00, 0x00), "deleteFile");
        }

        public override CardResponse activateFile()
        {
            return send(new APDU(0x00, 0x44, 0x00, 0x00), "activateFile");
        }

        public override CardResponse deActivateFile()
        {
            return send(new APDU(0x00, 0x04, 0x00, 0x00), "deActivateFile");
        }
        #endregion

        #region PINs
        /// <summary>
        /// VERIFY without data: the card answers with the tries left (63Cx) or the PIN's state.
        /// </summary>
        public override PinStatus getPinStatus(byte bPWDID)
        {
            APDU apdu = new APDU(0x00, 0x20, 0x00, bPWDID);
            return new PinStatus_TCOS3(send(apdu, "getPinStatus").SW);
        }

        /// <summary>
        /// VERIFY with the PIN as it was entered (ASCII digits).
        /// </summary>
        public override CardResponse Login(byte bPWDID, byte[] bPWD)
        {
            if (bPWD == null)
                return new CardResponse(0x20, 0, null, "Wrong Parameters !", "Login");
            return send(new APDU(0x00, 0x20, 0x00, bPWDID, bPWD), "Login");
        }

        /// <summary>
        /// CHANGE REFERENCE DATA with old and new PIN; without an old PIN (P1 01) only the new one
        /// is sent.
        /// </summary>
        public override CardResponse ChangePin(byte bPWDID, byte[] bPWDOld, byte[] bPWDNew)
        {
            if (bPWDNew == null)
                return new CardResponse(0x24, 0, null, "Wrong Parameters !", "ChangePin");
            return send(new APDU(0x00, 0x24, (byte)(bPWDOld == null ? 0x01 : 0x00), bPWDID, TLVObject.ConcateByte(bPWDOld, bPWDNew)), "ChangePin");
        }

        /// <summary>
        /// RESET RETRY COUNTER with the PUK and, if given, a new PIN (P1 00), else the PUK only
        /// (P1 01).
        /// </summary>
        public override CardResponse resetPin(byte bPWDID, byte[] bPWDOld, byte[] bPWDNew)
        {
            if (bPWDOld == null)
                return new CardResponse(0x2C, 0, null, "Wrong Parameters !", "resetPin");
            return send(new APDU(0x00, 0x2C, (byte)(bPWDNew == null ? 0x01 : 0x00), bPWDID, TLVObject.ConcateByte(bPWDOld, bPWDNew)), "resetPin");
        }

        /// <summary>
        /// Lets the reader's PIN pad take the PIN (PC/SC part 10, PIN as ASCII digits); the
        /// reader gives back the card's status word.
        /// </summary>
        private CardResponse pinPad(bool bModify, byte[] bHeader, int iMinLen, int iMaxLen, string sFunction)
        {
            bool bSupported = bModify ? SupportsModifyPinPad : SupportsVerifyPinPad;
            if (!bSupported)
                return new CardResponse(bHeader[1], 0x6400, null, "PinPad not supported !", sFunction);
            // timeouts, format ASCII, block and length format,
            // then (modify) the offsets of old and new PIN, max and min length, (modify) confirm,
            // validation by OK key, the messages, language, message indices, prologue, length
            List<byte> s = new List<byte> { 0x1E, 0x05, 0x82, 0x08, 0x00 };
            if (bModify)
                s.AddRange(new byte[] { 0x00, 0x08, (byte)iMaxLen, (byte)iMinLen, 0x03, 0x02, 0x03, 0x09, 0x04, 0x00, 0x01, 0x02 });
            else
                s.AddRange(new byte[] { (byte)iMaxLen, (byte)iMinLen, 0x02, 0x01, 0x09, 0x04, 0x00 });
            s.AddRange(new byte[] { 0x00, 0x00, 0x00, (byte)bHeader.Length, 0x00, 0x00, 0x00 });
            s.AddRange(bHeader);
            UIntPtr ctl = bModify ? (myFeatures.ModifyPinDirect ? myFeatures.pModifyPinDirect : myFeatures.pModifyPinStart)
                                  : (myFeatures.VerifyPinDirect ? myFeatures.pVerifyPinDirect : myFeatures.pVerifyPinStart);
            byte[] bResult = pcscWrapper.SCardControl(iCard, ctl, s.ToArray(), (UIntPtr)(uint)s.Count);
            if (!(bModify ? myFeatures.ModifyPinDirect : myFeatures.VerifyPinDirect))
                bResult = pcscWrapper.SCardControl(iCard, bModify ? myFeatures.pModifyPinFinish : myFeatures.pVerifyPinFinish, null, UIntPtr.Zero);
            if (bResult == null || bResult.Length != 2)
                return new CardResponse(bHeader[1], 0, null, "Unknown Error !", sFunction);
            short sw = (short)((bResult[0] << 8) | bResult[1]);
            if ((ushort)sw == 0x9000)
                return new CardResponse(bHeader[1], sw, null, sFunction);
            return new CardResponse(bHeader[1], sw, null, "Unknown Error !", sFunction);
        }

        public override CardResponse LoginPinPad(byte bPWDID, int iMinLen, int iMaxLen)
        {
            return pinPad(false, new byte[] { 0x00, 0x20, 0x00, bPWDID }, iMinLen, iMaxLen, "LoginPinPad");
        }

        public override CardResponse ChangePinPinPad(byte bPWDID, int iMinLen, int iMaxLen)
        {
            return pinPad(true, new byte[] { 0x00, 0x24, 0x00, bPWDID }, iMinLen, iMaxLen, "ChangePinPinPad");
        }

        /// <summary>
        /// Sets a PIN that has none yet: the old value is the null PIN.
        /// </summary>
        public override CardResponse initPinPinPad(byte bPWDID, byte[] bNullPin, int iMinLen, int iMaxLen)
        {
            return ChangePinPinPad(bPWDID, iMinLen, iMaxLen);
        }

        public override CardResponse resetPinPinPad(byte bPWDID, int iMinLen, int iMaxLen)
        {
            return pinPad(true, new byte[] { 0x00, 0x2C, 0x00, bPWDID }, iMinLen, iMaxLen, "resetPinPinPad");
        }
        #endregion

        #region keys
        public override CardResponse getRandom(int iCount)
        {
            return send(new APDU(0x00, 0x84, 0x00, 0x00, null, iCount), "getRandom");
        }

        public override CardResponse ExternalAuthenticate(byte bKeyID, byte[] bData)
        {
            return send(new APDU(0x00, 0x82, 0x00, bKeyID, bData), "ExternalAuthenticate");
        }

        /// <summary>
        /// MANAGE SECURITY ENVIRONMENT SET: the key (KeyTag 83 or 84) and, if asked, the
        /// algorithm (80) for the template P2.
        /// </summary>
        public override CardResponse MSESet(byte AlgoID, byte KeyID, byte KeyTag, byte P1, byte P2, bool bWithAlgoID)
        {
            byte[] bKey = TLVObject.generateTLVObject(KeyTag, KeyID);
            byte[] bData = bWithAlgoID ? TLVObject.ConcateByte(TLVObject.generateTLVObject(0x80, AlgoID), bKey) : bKey;
            return send(new APDU(0x00, 0x22, P1, P2, bData), "MSESet");
        }

        /// <summary>
        /// Deciphers the data with a symmetric key (confidentiality template B8).
        /// </summary>
        public override CardResponse SKCrypt(byte AlgoID, byte KeyID, byte[] bData, bool bWithAlgoID)
        {
            CardResponse r = MSESet(AlgoID, KeyID, 0x83, 0x41, 0xB8, bWithAlgoID);
            if (!r.Success)
                return r;
            return send(new APDU(0x00, 0x2A, 0x80, 0x86, bData, true), "SKCrypt");
        }

        /// <summary>
        /// Signs the data (COMPUTE DIGITAL SIGNATURE), or deciphers it with the private key.
        /// </summary>
        public override CardResponse SignData(byte[] bData, bool bAsDecrypt)
        {
            if (bAsDecrypt)
                return send(new APDU(0x00, 0x2A, 0x80, 0x86, bData, true), "SignData");
            return send(new APDU(0x00, 0x2A, 0x9E, 0x9A, bData, true), "SignData");
        }

        public override CardResponse DoDES3(bool Encryption, byte AlgoID, byte KeyID, byte[] bData)
        {
            throw SmartCardException.NotImplemented("DoDES3()");
        }

        public override CardResponse activateKey(byte AlgoID, byte KeyID)
        {
            throw SmartCardException.NotImplemented("activateKey()");
        }

        protected override KeyDRecord getKeyStatus(byte bKeyID, short bKeyDFile)
        {
            throw SmartCardException.NotImplemented("getKeyStatus()");
        }

        public override CardResponse ImportKeyData(byte KeyID, byte[] OID, byte[] PrimeModulus, byte[] FirstCoefficient, byte[] SecondCoefficient, byte[] BasePointG, byte[] OrderN, byte[] PrivateKey, byte[] CofactorH, string RNR)
        {
            throw SmartCardException.NotImplemented("ImportKeyData()");
        }

        public override CardResponse ImportPublicKeyData(byte[] OID, byte[] PrimeModulus, byte[] FirstCoefficient, byte[] SecondCoefficient, byte[] BasePointG, byte[] OrderN, byte[] PublicKey, byte[] CofactorH, string RNR)
        {
            throw SmartCardException.NotImplemented("ImportPublicKeyData()");
        }
        #endregion
    }
}
