/*
 * Card class for TCOS major version 4, built on the TCOS3 class. Static checks decide from an ATR
 * or a card-info block whether a card belongs to this version. The card type is found once by
 * listing the card's applications and is then kept in myCardType. Key activation and record
 * erasure are sent as APDUs, and key import goes through the inherited binary-write and
 * record-update methods. Each of the four command methods first checks Connected and throws
 * SmartCardException.NotConnected without a card, and each reports status 9000 as success.
 */
using System;
using System.Windows.Forms;

using libPCSC;

namespace libSmartCard.SmartCards
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SmartCard_TCOS4 : SmartCard_TCOS3
    {
        #region Constructor
        public SmartCard_TCOS4(UIntPtr Context, string Reader, Type wrapperType)
            : base(Context, Reader, wrapperType)
        {
        }
        #endregion

        //////////////////////////////////////////////////////////////
        //
        //  Static ATR/HistBytes validation Functions

        #region Static ATR/HistBytes validation Functions
        public static bool isValidCard(byte[] bATR)
        {
            // Only the major version taken from the ATR decides: major 4 gives true, and 3 or 5
            // give false, whatever the minor version.
            if (SmartCard.getMajorVersion(bATR) == 4)
                return true;
            else
                return false;
        }

        public static bool isValidCardInfo(byte[] bCardInfo)
        {
            // The block must hold at least 11 bytes or indexing throws; it matches only when bytes
            // 8, 9 and 10 are exactly 03 04 01.
            return (bCardInfo[8] == 0x03) && (bCardInfo[9] == 0x04) && (bCardInfo[10] == 0x01);
        }
        #endregion

        #region Overridden Properties
        public override bool TCOS
        {
            get { return true; }
        }

      

        public override bool isECC
        {
            get { return (getMajorVersion() == 3 && getMinorVersion() == 4); }
        }
        #endregion

        public override String getCardType()
        {
            // Without an argument the application list is read from file ID 0x2F00.
            return getCardType(0x2F00);
        }

        public override String getCardType(Int16 bFileID)
        {
            // Once a real type is cached it is returned without touching the card, so a later call
            // with another file ID still gets the first result.
            if (myCardType != "" && myCardType != CARDTYPE_UNDEFINED)
                return myCardType;

            // A null list skips the loop and leaves myCardType as it was.
            Applications[] apps = this.ListApplications(bFileID);

            if (apps != null)
                for (int a = 0; a < apps.Length; a++)
                {
                    // The comparison is exact and case-sensitive, and the loop does not stop at a
                    // match; any application named "TCKEY V1.1" sets IDLM4.
                    if (apps[a].Name == "TCKEY V1.1")
                        myCardType = AppIDs.IDLM4;
                }

            // Only CARDTYPE_UNDEFINED becomes CARDTYPE_UNKNOWN, which is then cached. If the
            // cached value was empty and nothing matched, it stays empty, so the next call repeats
            // the lookup.
            if (myCardType == CARDTYPE_UNDEFINED)
                myCardType = CARDTYPE_UNKNOWN;

            return myCardType;
        }

        #region Overridden Public Methods

        public override CardResponse activateKey(byte AlgoID, byte KeyID)
        {
            if (!Connected)
                throw SmartCardException.NotConnected("activateKey()");

            try
            {
                // The five data bytes are AlgoID, 0x03 and then a 0x84 object of length 1 holding
                // KeyID; 0x03 is the length of that three-byte object. For example, KeyID 0x02
                // gives AlgoID 03 84 01 02.
                byte[] KeyData = new byte[] { AlgoID, 0x03, 0x84, 0x01, KeyID };
                APDU cmdAPDU = new APDU(0x00, 0x44, 0x21, 0x00, KeyData);
                RAPDU rapdu = new RAPDU(pcscWrapper.Transmit(iCard, cmdAPDU.COMMAND, dwProtocol));
                // A status other than 9000 does not throw; it comes back as a CardResponse
                // carrying "Unknown Error !". Only a pcscException from the transmit becomes a
                // SmartCardException.
                if (rapdu.is9000)
                    return new CardResponse(0x44, rapdu.StatusWord, rapdu.Response, "activateKey");
                else
                    return new CardResponse(0x44, rapdu.StatusWord, rapdu.Response, "Unknown Error !", "activateKey");
            }
            catch (pcscException ex)
            {
                throw new SmartCardException("getRandom()", ex.Message, true);
            }
        }

        public override CardResponse eraseRecord(int iRecord)
        {
            if (!Connected)
                throw SmartCardException.NotConnected("searchRecord()");

            // The record number is cast to a byte, so only its low 8 bits reach P1: 257 becomes 1.
            // A pcscException here is not wrapped.
            APDU cmdAPDU = new APDU(0x00, 0x0C, (byte)iRecord, 0x04);
            RAPDU rapdu = new RAPDU(pcscWrapper.Transmit(iCard, cmdAPDU.COMMAND, dwProtocol));

            if (rapdu.is9000)
                return new CardResponse(0xA2, rapdu.StatusWord, rapdu.Response, "eraseRecord");
            else
                return new CardResponse(0xA2, rapdu.StatusWord, rapdu.Response, "Unknown Error !", "eraseRecord");
        }

        public override CardResponse ImportPublicKeyData(byte[] OID, byte[] PrimeModulus, byte[] FirstCoefficient, byte[] SecondCoefficient, byte[] BasePointG, byte[] OrderN, byte[] PublicKey, byte[] CofactorH, string RNR)
        {
            if (!Connected)
                throw SmartCardException.NotConnected("ImportPublicKeyData()");

            try
            {
                // Each parameter becomes its own TLV: the OID under tag 0x06 and the curve values
                // under context tags 0x81 to 0x87.
                byte[] myOID = TLVObject.generateTLVObject(0x06, OID);
                byte[] myPrimeModulus = TLVObject.generateTLVObject(0x81, PrimeModulus);
                byte[] myFirstCoefficient = TLVObject.generateTLVObject(0x82, FirstCoefficient);
                byte[] mySecondCoefficient = TLVObject.generateTLVObject(0x83, SecondCoefficient);
                byte[] myBasePointG = TLVObject.generateTLVObject(0x84, BasePointG);
                byte[] myOrderN = TLVObject.generateTLVObject(0x85, OrderN);
                byte[] myPublicKey = TLVObject.generateTLVObject(0x86, PublicKey);
                byte[] myCofactorH = TLVObject.generateTLVObject(0x87, CofactorH);

                // The 0x7F49 template holds the OID object followed by the public-key object. The
                // tag is cast to Int16 because 0x7F49 does not fit in a byte.
                byte[] myECCPublicKeyData = TLVObject.generateTLVObject((Int16)0x7F49, SBConvert.Combine(myOID, myPublicKey));

                // An empty RNR writes the template as binary file content, while any other value,
                // including null, goes to updateRecordIntNr as a record number.
                if (RNR == "")
                    return this.writeBinaryFile(myECCPublicKeyData);
                else
                    return this.updateRecordIntNr(RNR, myECCPublicKeyData);
            }
            catch (Exception ex)
            {
                // Any failure, including one raised by the write helpers, is rethrown as a
                // SmartCardException carrying only the original message.
                throw new SmartCardException("ImportPublicKeyData()", ex.Message, true);
            }
        }

        public override CardResponse ImportKeyData(byte KeyID, byte[] OID, byte[] PrimeModulus, byte[] FirstCoefficient, byte[] SecondCoefficient, byte[] BasePointG, byte[] OrderN, byte[] PrivateKey, byte[] CofactorH, string RNR)
        {
            if (!Connected)
                throw SmartCardException.NotConnected("ImportKeyData()");

            if (RNR == "")
                throw new NotImplementedException();

            try
            {
                // The private key is written into record RNR as a single TLV under tag 0x86.
                byte[] myPrivateKey = TLVObject.generateTLVObject(0x86, PrivateKey);

                return this.updateRecordIntNr(RNR, myPrivateKey);
            }
            catch (Exception ex)
            {
                throw new SmartCardException("ImportKeydata()", ex.Message, true);
            }
        }
        #endregion

    }
}
