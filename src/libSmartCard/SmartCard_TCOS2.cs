using System;
using System.Runtime.InteropServices;
using libSmartCard.Types;

namespace libSmartCard
{
    [ComVisible(true)]
    public class SmartCard_TCOS2 : SmartCard_ISO7816
    {
        #region "Instance Constructors"

        public SmartCard_TCOS2(UIntPtr Context, string Reader, Type wrapperType)
            : base(Context, Reader, wrapperType)
        {
        }

        #endregion

        #region "Class Functions"
        public static bool isValidCard(byte[] bATR)
        {
            // Any card whose major version byte from the ATR equals 0x02 is accepted by this
            // plug-in.
            if (SmartCard.getMajorVersion(bATR) == 0x02) return true;
            return false;
        }

        /// <summary>
        /// Card info is never used to recognise this card, so this check always fails.
        /// </summary>
        public static bool isValidCardInfo(byte[] bCardInfo)
        {
            return false;
        }

        public override FCP getFCPFromData(byte[] bData)
        {
            return new FCP_TCOS2(bData);
        }
        #endregion

        #region "Create FCP Functions"
        public override FCP createBinaryFCP(short FileSize, ushort FileID, byte ShortEF, LifeCycleStatus LifeCycle, InternalFileType FileType, bool KeyData, bool PasswordData, ACL AcccessRules)
        {
            return new FCP_TCOS2(FileSize, FileID, ShortEF, LifeCycle, FileType, KeyData, PasswordData, AcccessRules);
        }

        public override FCP createRecordFCP(short FileSize, ushort FileID, short RecordLength, byte RecordCount, byte ShortEF, FileDescriptor Descriptor, LifeCycleStatus LifeCycle, InternalFileType FileType, bool KeyData, bool PasswordData, ACL AcccessRules)
        {
            return new FCP_TCOS2(FileSize, FileID, RecordLength, RecordCount, ShortEF, Descriptor, LifeCycle, FileType, KeyData, PasswordData, AcccessRules);
        }

        public override FCP createDirectoryFCP(byte[] DirectoryName, ushort FileID, LifeCycleStatus LifeCycle, ACL AcccessRules)
        {
            return new FCP_TCOS2(DirectoryName, FileID, LifeCycle, AcccessRules);
        }
        #endregion

        #region "Public Properties"
        /// <summary>
        /// Marks this card as TCOS so shared code can take TCOS-specific paths.
        /// </summary>
        public override bool TCOS { get { return true; } }

        /// <summary>
        /// ECC is not offered here, which fits the ECC import methods below throwing.
        /// </summary>
        public override bool isECC { get { return false; } }
        #endregion

        #region "Public Functions"
#region ECC Functions
        public override CardResponse ImportKeyData(byte KeyID, byte[] OID, byte[] PrimeModulus, byte[] FirstCoefficient, byte[] SecondCoefficient, byte[] BasePointG, byte[] OrderN, byte[] PrivateKey, byte[] CofactorH, string RNR)
        {
            throw new SmartCardException("ImportKeyData()", "Not implemented!", true);
        }

        public override CardResponse ImportPublicKeyData(byte[] OID, byte[] PrimeModulus, byte[] FirstCoefficient, byte[] SecondCoefficient, byte[] BasePointG, byte[] OrderN, byte[] PublicKey, byte[] CofactorH, string RNR)
        {
            throw new SmartCardException("ImportPublicKeyData()", "Not implemented!", true);
        }
#endregion

        /// <summary>
        /// Get random number
        /// </summary>
        /// <param name="iCount">Numbers of bytes</param>
        /// <returns>CardResponse</returns>
        public override CardResponse getRandom(int iCount)
        {
            if (!Connected) throw SmartCardException.NotConnected("getRandom()");
            try
            {
                // The last argument asks the card for exactly iCount random bytes; no data is sent
                // with the command.
                libPCSC.APDU APDU = new libPCSC.APDU(0x00, (byte)INS.GET_CHALLENGE, 0x00, 0x00, null, iCount);
                libPCSC.RAPDU RAPDU = new libPCSC.RAPDU(this.pcscWrapper.Transmit(iCard, APDU.COMMAND, dwProtocol));

                if (RAPDU.is9000)
                    return new CardResponse(APDU, (byte)INS.GET_CHALLENGE, RAPDU.StatusWord, RAPDU.Response, "getRandom");
                else
                    return new CardResponse(APDU, (byte)INS.GET_CHALLENGE, RAPDU.StatusWord, RAPDU.Response, "Unknown Error !", "getRandom");

            }
            catch (libPCSC.pcscException pcscE)
            {
                // PC/SC transport errors are wrapped as SmartCardException, but a card error
                // status comes back as a failed CardResponse and does not throw.
                throw new SmartCardException("getRandom()", pcscE.Message, true);
            }
        }

        /// <summary>
        /// Get Card Type (like a "Netkey 2000" or a "E4 NetKey")
        /// </summary>
        /// <returns>Card Type as a string</returns>
        public override string getCardType()
        {
            return getCardType(0x2F00);
        }

        /// <summary>
        /// Get Card Type (like a "Netkey 2000" or a "E4 NetKey")
        /// </summary>
        /// <param name="bFileID">0x2F00</param>
        /// <returns>Card Type as a string</returns>
        public override string getCardType(short bFileID)
        {
            // A cached card type is returned without touching the card; only an empty string or
            // CARDTYPE_UNDEFINED triggers a fresh scan of the application list.
            if (myCardType != "" && myCardType != CARDTYPE_UNDEFINED)
            {
                return myCardType;
            }
            Applications[] Apps = ListApplications(bFileID);
            if (Apps != null)
            {
                // Every application is checked and a later match overwrites an earlier one, so
                // when a card holds several known applications the last one listed decides the
                // type.
                for (int i = 0; i < Apps.Length; i++)
                {
                    if (Apps[i].Name == "NKS V2.0")
                    {
                        myCardType = AppIDs.Netkey2T;
                    }
                    else if (Apps[i].Name == "NKS V2.1")
                    {
                        myCardType = AppIDs.E4NetKey;
                    }
                    else if (Apps[i].Name == "NKS V2.2")
                    {
                        myCardType = AppIDs.E4NetKeyV2;
                    }
                    else if (Apps[i].Name == "NKS V3.0")
                    {
                        myCardType = AppIDs.NetKey30;
                    }
                    else if (Apps[i].Name == "NKS V3.1")
                    {
                        myCardType = AppIDs.SignatureCard;
                    }
                    else if (Apps[i].Name == "TCKEY V1.0")
                    {
                        myCardType = AppIDs.IDKey1;
                    }
                }
            }
            // If no known application name matched, the undefined marker is replaced by
            // CARDTYPE_UNKNOWN, so later calls return the cached unknown value instead of scanning
            // again.
            if(myCardType == CARDTYPE_UNDEFINED) myCardType = CARDTYPE_UNKNOWN;
            return myCardType;
        }

        /// <summary>
        /// Get Card Number from Card (Cards internal Card Number e.g. "E4121258510"
        /// </summary>
        /// <returns>Card Number as a String</returns>
        public override string getCardNumber()
        {
            byte[] bFileID = new byte[2];

            bFileID[0] = 0x2F;
            bFileID[1] = 0x02;
            return getCardNumber(bFileID);
        }

        /// <summary>
        /// Get Card Number from Card (Cards internal Card Number e.g. "E4121258510"
        /// </summary>
        /// <param name="bFileID">0x2F02</param>
        /// <returns>Card Number as a String</returns>
        public override string getCardNumber(byte[] bFileID)
        {
            // The select and read steps run inside one transaction so no other process can change
            // the selected file between them; EndTransaction is reached on every path.
            BeginTransaction();
            // Any failed step leaves this fallback text, so callers get a string and never an
            // exception from a failed select or read.
            string CardNumber = "Unknown Number";
            try
            {
                if (SelectMF().Success)
                {
                    if (SelectFilebyID(bFileID).Success)
                    {
                        CardResponse Response = readBinaryFile();
                        if (Response.Success)
                        {
                            byte[] bResponse = Response.Response;
                            if (bResponse != null)
                            {
                                libPCSC.TLVObject TagFF = new libPCSC.TLVObject(bResponse);
                                if (TagFF != null)
                                {
                                    string sCardNumber = libPCSC.HelperClass.HexValuesToHexString(TagFF.Value);
                                    // The last hex digit of the value is dropped; for example a value
                                    // rendering as "E41212585100" becomes "E4121258510".
                                    if (sCardNumber.Length > 0)
                                        CardNumber = sCardNumber.Remove(sCardNumber.Length - 1);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                EndTransaction();
            }
            return CardNumber;
        }

        /// <summary>
        /// Get Card Info-Byte
        /// </summary>
        /// <param name="InfoByte">Info byte to query</param>
        /// <returns>CardResponse</returns>
        protected override CardResponse getCardInfo(CardInfo InfoByte)
        {
            if (!Connected) throw SmartCardException.NotConnected("getCardInfo()");
            // This is a class 0x80 command, specific to this card family and not defined in ISO
            // 7816. The info selector goes in P1, and the card is asked to return data.
            libPCSC.APDU APDU = new libPCSC.APDU(0x80, (byte)INS.GET_CACHEINFO, (byte)InfoByte, 0x00, null, true);
            libPCSC.RAPDU RAPDU = new libPCSC.RAPDU(this.pcscWrapper.Transmit(iCard, APDU.COMMAND, dwProtocol));

            if (RAPDU.is9000)
                return new CardResponse(APDU, (byte)INS.GET_CACHEINFO, RAPDU.StatusWord, RAPDU.Response, "getCardInfo");
            else
                return new CardResponse(APDU, (byte)INS.GET_CACHEINFO, RAPDU.StatusWord, RAPDU.Response, "Unknown Error !", "getCardInfo");
        }

        /// <summary>
        /// Extern Authentication in Development Mode
        /// </summary>
        /// <param name="bKeyID"></param>
        /// <param name="bData"></param>
        /// <returns></returns>
        public override CardResponse ExternalAuthenticate(byte bKeyID, byte[] bData)
        {
            if (!Connected) throw SmartCardException.NotConnected("ExternalAuthenticate()");
            // The key reference goes in P2 and P1 stays 0x00; the card is not asked to return
            // data.
            libPCSC.APDU APDU = new libPCSC.APDU(0x00, (byte)INS.EXTERNAL_AUTHENTICATE, 0x00, bKeyID, bData, false);
            libPCSC.RAPDU RAPDU = new libPCSC.RAPDU(this.pcscWrapper.Transmit(iCard, APDU.COMMAND, dwProtocol));
            if (RAPDU.is9000)
                return new CardResponse(APDU, (byte)INS.EXTERNAL_AUTHENTICATE, RAPDU.StatusWord, RAPDU.Response, "ExternalAuthenticate");
            else
                return new CardResponse(APDU, (byte)INS.EXTERNAL_AUTHENTICATE, RAPDU.StatusWord, RAPDU.Response, "Unknown Error !", "ExternalAuthenticate");
        }

        /// <summary>
        /// Set the Security Environment for a later InternalAuthenticate (sign) oder External Authenticate
        /// </summary>
        /// <param name="AlgoID">Algorithm to use</param>
        /// <param name="KeyID">Key Reference (0x82 for PIN Key)</param>
        /// <param name="KeyTag">0x83: Auth, 0x84 : Sign</param>
        /// <param name="P1">0x41 for IAS/ECC compatible crypt, 0xC1 for TCOS Crypt</param>
        /// <param name="P2">A4 for SmartCafe Cards, 0xB8 for PKCS#11</param>
        /// <param name="bWithAlgoID">Sometimes the AlgoID should not sent with the APDU</param>
        /// <returns></returns>
        public override CardResponse MSESet(byte AlgoID, byte KeyID, byte KeyTag, byte P1, byte P2, bool bWithAlgoID)
        {
            if (!Connected) throw SmartCardException.NotConnected("MSESet()");
            // Without the algorithm the data is a single tag-length-value: KeyTag, length 1,
            // KeyID. With it, an 0x80 algorithm tag of length 1 is placed first, giving six bytes
            // such as 80 01 AlgoID 84 01 KeyID.
            byte[] Data = new byte[]{KeyTag, 0x01, KeyID };
            if (bWithAlgoID == true) Data = new byte[] { 0x80, 0x01, AlgoID,KeyTag, 0x01, KeyID };
            libPCSC.APDU APDU = new libPCSC.APDU(0x00, (byte)INS.MSE, P1, P2, Data, false);
            libPCSC.RAPDU RAPDU = new libPCSC.RAPDU(this.pcscWrapper.Transmit(iCard, APDU.COMMAND, dwProtocol));
            if (RAPDU.is9000)
                return new CardResponse(APDU, (byte)INS.MSE, RAPDU.StatusWord, RAPDU.Response, "MSESet");
            else
                return new CardResponse(APDU, (byte)INS.MSE, RAPDU.StatusWord, RAPDU.Response, "MSE Set failed !","MSESet");
        }

        /// <summary>
        /// Calculate HMAC with Selected Key (via external authentication) and Algorithm
        /// </summary>
        /// <param name="AlgoID">Algorithm to ise</param>
        /// <param name="KeyID">the key reference</param>
        /// <param name="bData">Data to calculate the HMAC</param>
        /// <returns></returns>
        public override CardResponse SKCrypt(byte AlgoID, byte KeyID, byte[] bData, bool bWithAlgoID)
        {
            if (!Connected) throw SmartCardException.NotConnected("SKCrypt()");
            // The security environment must be set before the PSO call. Key tag 0x84 is used with
            // P1 0xC1 and P2 0xB8, and if the card rejects it the MSE response is returned and no
            // crypto command is sent.
            CardResponse MSE = MSESet(AlgoID , KeyID , 0x84, 0xC1, 0xB8, bWithAlgoID);
            if (MSE.Success == false) return MSE;
            // PSO with P1 0x80 and P2 0x84 runs the operation on bData under the environment just
            // set; the final true asks the card for response data.
            libPCSC.APDU APDU = new libPCSC.APDU(0x00, (byte)INS.PSO, 0x80, 0x84, bData, true); 
            libPCSC.RAPDU RAPDU = new libPCSC.RAPDU(this.pcscWrapper.Transmit(iCard, APDU.COMMAND, dwProtocol));
            if (RAPDU.is9000)
                return new CardResponse(APDU, (byte)INS.PSO, RAPDU.StatusWord, RAPDU.Response, "SKCrypt");
            else
                return new CardResponse(APDU, (byte)INS.PSO, RAPDU.StatusWord, RAPDU.Response, "SKCrypt failed !", "SKCrypt");

        }

        /// <summary>
        /// Sign Data with the selected Key (via External Authentication) and Algorithm
        /// </summary>
        /// <param name="bData">Data to sign</param>
        /// <param name="bAsDecrypt">Decrypt or Sign with this Key</param>
        /// <returns></returns>
        public override CardResponse SignData(byte[] bData, bool bAsDecrypt)
        {
            if (!Connected) throw SmartCardException.NotConnected("SKCrypt()");

            libPCSC.APDU APDU;
            // Decryption uses PSO 80 86 and signing uses PSO 9E 9A. Both rely on a security
            // environment already set by the caller, since this method sends no MSE.
            if (bAsDecrypt == true )
                  APDU = new libPCSC.APDU(0x00, (byte)INS.PSO, 0x80, 0x86, bData, true); 
            else
                  APDU = new libPCSC.APDU(0x00, (byte)INS.PSO, 0x9E, 0x9A, bData, true); 
            libPCSC.RAPDU RAPDU = new libPCSC.RAPDU(this.pcscWrapper.Transmit(iCard, APDU.COMMAND, dwProtocol));
            if (RAPDU.is9000)
                return new CardResponse(APDU, (byte)INS.PSO, RAPDU.StatusWord, RAPDU.Response, "SignData");
            else
                return new CardResponse(APDU, (byte)INS.PSO, RAPDU.StatusWord, RAPDU.Response, "SignData failed !","SignData");
        }

        /// <summary>
        /// Encrypt or Decrypt Data with an DES AlgoID and an Symmetrical
        /// </summary>
        /// <param name="Encryption">true for Encryption, false for Decryption</param>
        /// <param name="AlgoID">AlgoID to figure out which DES oder DES3 or DES3_CBC</param>
        /// <param name="KeyID">the Key Reference </param>
        /// <param name="bData"></param>
        /// <returns></returns>
        public override CardResponse DoDES3(bool Encryption, byte AlgoID, byte KeyID, byte[] bData)
        {
            if (!Connected) throw SmartCardException.NotConnected("DoDES3()");

            // The algorithm and key are set under tag 0x83 before the PSO call; if this fails, the
            // MSE response is returned and no data is sent.
            libPCSC.APDU APDU = new libPCSC.APDU(0x00, (byte)INS.MSE, 0xc1, 0xB8, new byte[] { 0x80, 0x01, AlgoID, 0x83, 0x01, KeyID }, false);
            libPCSC.RAPDU RAPDU = new libPCSC.RAPDU(this.pcscWrapper.Transmit(iCard, APDU.COMMAND, dwProtocol));
            if (!RAPDU.is9000)
                return new CardResponse(APDU, (byte)INS.MSE, RAPDU.StatusWord, RAPDU.Response, "MSE Set failed !", "DoDES3");

            // The defaults 80/84 select decryption, and encryption swaps them to 84/80.
            byte P1 = 0x80;
            byte P2 = 0x84;
            if (Encryption == true)
            {
                P1 = 0x84;
                P2 = 0x80;
            }

            APDU = new libPCSC.APDU(0x00, (byte)INS.PSO, P1, P2, bData, true);
            RAPDU = new libPCSC.RAPDU(this.pcscWrapper.Transmit(iCard, APDU.COMMAND, dwProtocol));
            if (RAPDU.is9000)
                return new CardResponse(APDU, (byte)INS.PSO, RAPDU.StatusWord, RAPDU.Response, "DoDES3");
            else
                return new CardResponse(APDU, (byte)INS.PSO, RAPDU.StatusWord, RAPDU.Response, "Unknown Error !", "DoDES3");
        }

        /// <summary>
        /// Get Key Status
        /// </summary>
        /// <param name="bKeyID">Key-ID, the key wants to know</param>
        /// <param name="bKeyDFile">FileID e.g. 0xAE01</param>
        /// <returns>KeyStatus or null</returns>
        protected override KeyDRecord getKeyStatus(byte bKeyID, short bKeyDFile)
        {

            if (!Connected) throw SmartCardException.NotConnected("getKeyStatus()");
            // The master file is selected first so the two-byte key file ID resolves from the root
            // and not from whatever directory is currently selected.
            if (SelectMF().Success == false) throw SmartCardException.SelectFIDFailed("getKeyStatus()", "MasterFile");
            if (SelectFilebyID(bKeyDFile).Success == false) throw SmartCardException.SelectFIDFailed("getKeyStatus()", Convert.ToString(bKeyDFile, 16));
            // Records are numbered from one. The loop reads records in order and stops at the
            // first failed read, at a null record, or at the first record whose first KeyID byte
            // matches.
            int RecNr = 0x01;
            CardResponse Response;
            byte[] aRecord;
            KeyDRecord KeyDRecord;
            do
            {
                Response = readRecord(RecNr++);
                if (Response.Success)
                {

                    aRecord = Response.Response;
                    if (aRecord == null) break;

                    KeyDRecord = new KeyDRecord(aRecord);

                    // Only the first KeyID byte is compared with the requested key, so the first
                    // record in file order with that byte wins.
                    if (KeyDRecord.KeyID[0] == bKeyID) return KeyDRecord;
                }
            } while (Response.Success);

            // Null means no readable record carries the key; callers must handle it.
            return null;
        }

        /// <summary>
        /// Get the Pin Error Count
        /// </summary>
        /// <param name="bPWDID">The key-ID of the PIN</param>
        /// <returns>PIN Error Count</returns>
        public override PinStatus getPinStatus(byte bPWDID)
        {
            if (!Connected) throw SmartCardException.NotConnected("getPinStatus()");
            // A VERIFY with no data checks no PIN; the card only answers with a status word, from
            // which PinStatus_TCOS3 derives the remaining tries, so no retry counter is used up.
            libPCSC.APDU APDU = new libPCSC.APDU(0x00, (byte)INS.VERIFY, 0x00, bPWDID, null, false);
            libPCSC.RAPDU RAPDU = new libPCSC.RAPDU(this.pcscWrapper.Transmit(iCard, APDU.COMMAND, dwProtocol));
            return new PinStatus_TCOS3(RAPDU.StatusWord);
        }

        #endregion
    }
}
