using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using libPCSC;

namespace libSmartCard.Utility
{
    /// <summary>
    /// Contains Infos about a key container
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ContainerInfo
    {
        /// <summary>
        /// AID of the CSP from Tcs Secret File
        /// </summary>
        private byte[] aid = null;
        public byte[] AID
        {
            get { return aid;  }
        }

        /// <summary>
        /// as string
        /// </summary>
        public string AIDAsString
        {
            get { return SBConvert.HexValuesToHexString(aid); }
        }



        /// <summary>
        /// The key container Guid
        /// </summary>
        private byte[] guid = null;

        /// <summary>
        /// Gets the KEY container guid
        /// </summary>
        public byte[] Guid
        {
            get { return guid; }
        }

        /// <summary>
        /// GUID as string
        /// </summary>
        public string GuidAsString
        {
            get
            {
                if (guid == null) return "";
                // The 80 CMAP GUID bytes are read as UTF-16, so they give 40 characters, including
                // any zero padding.
                return System.Text.Encoding.Unicode.GetString(guid).ToUpper();
            }
        }
        /// <summary>
        /// the tsec map file index
        /// </summary>
        private int tSECIndex;

        /// <summary>
        /// index in TSEC file
        /// </summary>
        public int TSECIndex
        {
            set { tSECIndex = value; }
            get { return tSECIndex; }
        }

        /// <summary>
        /// Flags of the Container
        /// </summary>
        private byte flags;

        /// <summary>
        /// Gets the Flags of the container
        /// </summary>
        public byte Flags
        {
            get { return flags; }
        }

        /// <summary>
        /// The Signature Key Size of the Container
        /// </summary>
        private int sigKeySize;

        /// <summary>
        /// Gets the Signature Key Size of the container
        /// </summary>
        public int SigKeySize
        {
            get { return sigKeySize; }
        }

        /// <summary>
        /// The Keyechange Key size of the Container
        /// </summary>
        private int keyExchangeKeySize;

        /// <summary>
        /// Gets the key exchange key size of the container
        /// </summary>
        public int KeyExchangeKeySize
        {
            get { return keyExchangeKeySize; }
        }


        /// <summary>
        /// Container ID from the 'Public Key' File
        /// </summary>
        private byte id;

        /// <summary>
        /// the container ID from the TSEC file
        /// </summary>
        public byte Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// 'empty' flag
        /// </summary>
        public bool Empty
        {
            // 0xFF in the ID byte marks an unused slot in the map.
            get { return id == 0xFF;  }
        }

        /// <summary>
        /// File ID of the Certificate
        /// </summary>
        private short fileIDCert;

        /// <summary>
        /// Gets the File id of the certificate
        /// </summary>
        public short FileIDCert
        {
            get { return fileIDCert; }
        }

        /// <summary>
        /// Record ID for Certificate (based 1)
        /// </summary>
        private short recordIDCert;

        /// <summary>
        /// Record ID for Certificate (based 1)
        /// </summary>
        public short RecordIDCert
        {
            get { return recordIDCert; }
        }

        /// <summary>
        /// cert file as bytes
        /// </summary>
        public byte[] FileIDCertAsBytes
        {
            get
            {
                byte[] bResult = new byte[2];
                // Big-endian: 0xC000 becomes { 0xC0, 0x00 }. The array is always new and never
                // null, so the null check below never fails.
                bResult[0] = (byte)(FileIDCert >> 8);
                bResult[1] = (byte)(FileIDCert & 0xFF);
                return bResult;
            }
        }
        /// <summary>
        /// the file id as string
        /// </summary>
        public string FileIDCertAsString
        {
            get
            {
                if (FileIDCertAsBytes != null) { 
                    return SBConvert.HexValuesToHexString(FileIDCertAsBytes);
                }
                return "";
            }
        }

        /// <summary>
        /// File ID of the Link File
        /// </summary>
        public short FileIDLink
        {
            get {
                if (this.SignatureKey)
                {
                    // The link file ID is derived from the container ID. Signature keys use 0x12xx
                    // and the others 0x11xx, so ID 3 gives 0x1203 or 0x1103.
                    return (short)(0x1200 + Id);
                }
                else { 
                    return (short)(0x1100 + Id);
                }
            }
        }

        /// <summary>
        /// File ID of the D File
        /// </summary>
        private short fileIDKeyD;

        /// <summary>
        /// Gets the file id key d file
        /// </summary>
        public short FileIDKeyD
        {
            get { return fileIDKeyD; }
        }

        /// <summary>
        /// File ID of the public ression file
        /// </summary>
        private short fileIDPublic;

        /// <summary>
        /// Gets the File id public ressource file
        /// </summary>
        public short FileIDPublic
        {
            get { return fileIDPublic; }
        }

        /// <summary>
        /// Record ID of public RF
        /// </summary>
        private short recordIDPublic;

        /// <summary>
        /// Gets the RecordID of Public RessourceFile (based 1)
        /// </summary>
        public short RecordIDPublic
        {
            get { return recordIDPublic; }
        }

        /// <summary>
        /// file ID of public file
        /// </summary>
        public byte[] FileIDPublicAsBytes {
            get {
                byte[] bResult = new byte[2];
                bResult[0] = (byte) (FileIDPublic >> 8);
                bResult[1] = (byte) (FileIDPublic & 0xFF);
                return bResult;
            }
        }

        /// <summary>
        /// file id as string
        /// </summary>
        public string FileIDPublicAsString
        {
            get
            {
                if (FileIDPublicAsBytes != null) { 
                    return SBConvert.HexValuesToHexString(FileIDPublicAsBytes);
                }
                return "";
            }
        }

        /// <summary>
        /// File id of the ressource file
        /// </summary>
        private short fileIDPrivate;

        /// <summary>
        /// Gets the fileid of the private ressiurce file
        /// </summary>
        public short FileIDPrivate
        {
            get { return fileIDPrivate; }
        }

        /// <summary>
        /// The Key Type
        /// </summary>
        private byte keyID;

        /// <summary>
        /// Gets the keyID (AT_EXCHANGE / AT_SIGN)
        /// </summary>
        public byte KeyID
        {
            get { return keyID; }
        }

        /// <summary>
        /// The Algo ID (not used ?!)
        /// </summary>
        private byte algoID;

        /// <summary>
        /// Gets the Algo ID (not used ?!)
        /// </summary>
        public byte AlgoID
        {
            get { return algoID; }
        }

        /// <summary>
        /// The ID of the PIN
        /// </summary>
        private byte pinID;

        /// <summary>
        /// Gets the ID of the PIN in Cardfile
        /// </summary>
        public byte PinID
        {
            get { return pinID; }
        }

        /// <summary>
        /// PIN ID as string
        /// </summary>
        public string PinIDAsString {
            get {
                return SBConvert.HexValuesToHexString(new byte[1] { pinID });
            }
        }
        /// <summary>
        /// The Key Usage
        /// </summary>
        private byte keyUsage;

        /// <summary>
        /// Gets the key usage of this container
        /// </summary>
        public byte KeyUsage
        {
            get { return keyUsage; }
        }

        /// <summary>
        /// CSP Key Type(0x01 - Sign, 0x02 KE)
        /// </summary>
        private byte type;

        /// <summary>
        /// Gets the CSP Key Type
        /// </summary>
        public byte Type
        {
            get { return type; }
        }

        /// <summary>
        /// Is this a Signature Key
        /// </summary>
        public bool SignatureKey { get { return (type & 0x01) != 0; } }

        /// <summary>
        /// Key Usage as name string
        /// </summary>
        public string KeyUsageAsString
        {
            get
            {
                if (!isECC) {
                    return (SignatureKey ? "AT_SIGNATURE" : "AT_KEYEXCHANGE");
                }
                return (SignatureKey ? "AT_SIGNATURE" : "AT_KEYEXCHANGE");
            }
        }

        /// <summary>
        /// Key type as string for the selection list
        /// </summary>
        public string KeyType
        {
            get
            {
                if (this.ExternalKey)
                {
                    return "External";
                }
                else
                {
                    return "TrustCenter";
                }
            }
        }

        /// <summary>
        /// Is this a externally given key
        /// </summary>
        public bool ExternalKey { get { return (type & 0x08) != 0;  } }

        /// <summary>
        /// Gets the Key Size Container
        /// </summary>
        public int KeySize
        {
            get {
                if (!IsECC) { 
                    // For RSA, bits 4-5 equal to 01 mean 1024 bits; every other value gives 2048.
                    if ((type & 0x30) == 0x10) 
                    { 
                        return 1024;
                    }
                    return 2048;
                }
                else {
                    // For EC, only types 0x03 and 0x06 are known, both 256-bit; any other type
                    // gives 0.
                    if (type == 0x03) { return 256; }
                    if (type == 0x06) { return 256; }
                    return 0;
                }
            }
        }
        /// <summary>
        /// flag fro EC
        /// </summary>
        private bool isECC;
        /// <summary>
        /// set true when this is a EC container
        /// </summary>
        public bool IsECC { get { return isECC;  } }

        /// <summary>
        /// Makes a word out of two bytes
        /// </summary>
        /// <param name="bHigh">High</param>
        /// <param name="bLow">Low</param>
        /// <returns></returns>
        public static short MakeWord(byte bHigh, byte bLow)
        {
            // MakeWord(0x45, 0x31) gives 0x4531. High bytes of 0x80 or more give a negative short.
            return (short)(bLow | bHigh << 8);
        }

        /// <summary>
        /// Checks flags for default bit
        /// </summary>
        public bool Default
        {
            // Flag bit 1 is the default container and bit 0 is valid; createContainerEntry sets
            // the same bits.
            get { return (flags & 0x02) != 0; }
        }

        /// <summary>
        /// Check the Flags for valid bit
        /// </summary>
        public bool Valid
        {
            get { return (flags & 0x01) != 0; }
        }

        public static ContainerInfo getContainerByCertFile(string AID, string FID, ContainerInfo[] Containers)
        {
                // Record 0 is the value the TSEC-map constructor stores, so this overload matches
                // containers read from the map files.
                return getContainerByCertFile(AID, FID, 0, Containers);
        }
        public static ContainerInfo getContainerByCertFile(string AID, string FID, byte Record , ContainerInfo[] Containers)
        {
            foreach (ContainerInfo ci in Containers)
            {
                // The comparisons ignore case on both sides, and the record must also match. A
                // null AID or FID throws NullReferenceException.
                if (ci.AIDAsString.ToUpper() == AID.ToUpper() && ci.FileIDCertAsString.ToUpper() == FID.ToUpper() && ci.RecordIDCert == Record)
                {
                    return ci;
                }
            }
            // Null means no container has this AID, file and record.
            return null;
        }



        /// <summary>
        /// Reads the Container Info of this Card
        /// </summary>
        /// <param name="myCard">Card</param>
        /// <returns>List of available containers</returns>
        public static List<ContainerInfo> readContainerInfo(SmartCard myCard)
        {
            const byte ZARGOCSIGN = 0x03;
            const byte ZARGOCENC = 0x06;
            const byte CARDEDGESIGN = 1;
            const byte CARDEDGEENC = 2;

            List<ContainerInfo> lResult = new List<ContainerInfo>();
            
            // EC cards are not read: a fixed list of seven containers is built, with GUIDs made
            // from the card number plus the path and file ID.
            if (myCard.isECC)
            {
                string cardnumber = myCard.getCardNumber();
                lResult.Add(
                    new ContainerInfo(
                        0, 
                        0, 
                        (short)0x4531, 
                        0x80,
                        0x1F,
                        ZARGOCSIGN,
                        0x03,
                        CARDEDGEENC,
                    (short)HelperClass.LoWord(0xC000),
                    0,
                    0,
                    HelperClass.HexStringToByte(AppIDs.NetKey),
                    0x03,
                    HelperClass.StringToWHexValues(cardnumber +  "-DF02-C000"),
                    true
                    )
                );
                lResult.Add(
                    new ContainerInfo(
                        1,
                        1,
                        (short)0x4531,
                        0x80,
                        0x1F,
                        ZARGOCSIGN,
                        0x03,
                        CARDEDGEENC,
                    (short)HelperClass.LoWord(0x4331),
                    0,
                    0,
                    HelperClass.HexStringToByte(AppIDs.NetKey),
                    0x01,
                    HelperClass.StringToWHexValues(cardnumber +  "-DF02-4331"),
                    true
                    )
                    );
                lResult.Add(
                    new ContainerInfo(
                        2,
                        2,
                        (short)0x4571,
                        0x82,
                        0x1F,
                        ZARGOCSIGN,
                        0x03,
                        CARDEDGEENC,
                    (short)HelperClass.LoWord(0xC500),
                    0,
                    0,
                    HelperClass.HexStringToByte(AppIDs.NetKey),
                    0x01,
                    HelperClass.StringToWHexValues(cardnumber +  "-DF02-C500"),
                    true
                    )
               );
                lResult.Add(
                    new ContainerInfo(
                        3,
                        3,
                        (short)0x4571,
                        0x82,
                        0x1F,
                        ZARGOCSIGN,
                        0x03,
                        CARDEDGEENC,
                    (short)HelperClass.LoWord(0x4371),
                    0,
                    0,
                    HelperClass.HexStringToByte(AppIDs.NetKey),
                    0x01,
                    HelperClass.StringToWHexValues(cardnumber +  "-DF02-4371"),
                    true
                    )
               );
                lResult.Add(
                   new ContainerInfo(
                       4,
                       4,
                       (short)0x45B1,
                       0x81,
                       0x1F,
                       ZARGOCENC,
                       0x03,
                       CARDEDGESIGN,
                   (short)HelperClass.LoWord(0xC200),
                   0,
                   0,
                   HelperClass.HexStringToByte(AppIDs.NetKey),
                   0x01,
                   HelperClass.StringToWHexValues(cardnumber +  "-DF02-C200"),
                   true
                   )
              );
                lResult.Add(
                    new ContainerInfo(
                        5,
                        5,
                        (short)0x45B1,
                        0x81,
                        0x1F,
                        ZARGOCENC,
                        0x03,
                        CARDEDGESIGN,
                    (short)HelperClass.LoWord(0x43B1),
                    0,
                    0,
                    HelperClass.HexStringToByte(AppIDs.NetKey),
                    0x01,
                    HelperClass.StringToWHexValues(cardnumber +  "-DF02-43B1"),
                    true
                    )
              );
                lResult.Add(
                    new ContainerInfo(
                        6,
                        6,
                        (short)0x45B2,
                        0x85,
                        0x1F,
                        ZARGOCENC,
                        0x03,
                        CARDEDGESIGN,
                    (short)HelperClass.LoWord(0xC201),
                    0,
                    0,
                    HelperClass.HexStringToByte(AppIDs.NetKey),
                    0x01,
                    HelperClass.StringToWHexValues(cardnumber +  "-DF02-C201"),
                    true
                    )
              );
                return lResult;
            }

            // Every card access runs in one transaction, and the finally block always ends it,
            // even on the early returns.
            try
            {
                myCard.BeginTransaction();
               
                //
                // prepare File and Path names
                //      get the TSEC and CMAP file of the Telesec CSP
                //
                if (myCard.SelectApplicationbyAppID(CSP.AIDCSP).Success)
                {
                    if (myCard.SelectFilebyID(CSP.TSECMAPFILE).Success)  // Container Map File ?!
                    {
                        byte[] tsecmap = myCard.readBinaryFile().Response; // read the Key Container Map File
                        // A null from any read or select, a length mismatch, or any exception ends
                        // the whole call with null rather than a partial list.
                        if (tsecmap == null) return null;
                        if (!myCard.SelectFilebyID(CSP.CMAPFILE).Success) return null;
                        byte[] cmap = myCard.readBinaryFile().Response; // read the Crypto Map

                        if (cmap == null) return null;

                        // The TSEC map has a 2-byte header and then fixed-size entries; a
                        // remainder means the file is corrupt, so nothing is parsed.
                        if ((tsecmap.Length-2) % CSP.TSEC_SIZES != 0) return null; // Length Check TSEC File must be 2 + n * TSEC_SIZES
                        int i = 2; // skip the first two bytes of tsecmap
                        int j = 0;
                        while (i < tsecmap.Length)
                        {
                            byte[] s = new byte[CSP.TSEC_SIZES];
                            for (int x = 0; x < CSP.TSEC_SIZES; x++) // copy TSEC_SIZES bytes into an own array
                            {
                                s[x] = tsecmap[i + x];
                            }
                            // j is the position in the map, stored as TSECIndex; it is not the ID
                            // byte inside the entry.
                            ContainerInfo ci = new ContainerInfo(s, j); // and pass it to the constructor for part of TSEC
                            lResult.Add(ci);
                            i += CSP.TSEC_SIZES;
                            j++;
                        }



                        // This is checked only after the TSEC entries are parsed, but a failure
                        // still returns null, which drops them.
                        if ((cmap.Length-5) % CSP.CMAP_SIZES != 0) return null; // length must be 5 + n * CMAP_SIZES

                        j = 0;
                        i = 5; // skip the first five bytes of cmap
                        // CMAP record j goes to every container whose ID byte is j, so matching is
                        // by ID, not by TSEC position. Containers with ID 0xFF never match and
                        // keep a null GUID. The do-while reads one record even when cmap holds
                        // only its 5-byte header, which would then overrun the array.
                        do
                        {
                            foreach(ContainerInfo ci in lResult)
                            {
                                if (ci.Id == j)
                                {
                                    ci.setCMapData(cmap, i);
                                }
                            }
                            i += CSP.CMAP_SIZES;
                            j++;
                        } while (i < cmap.Length);

                        return lResult;
                    }else if (myCard.SelectFilebyID(tcosVFS.TSEC_System).Success)
                    {
                        List<MiniDriverContainerInfo> ls = tcosVFS.readContainerInfo(myCard);
                        foreach (MiniDriverContainerInfo mi in ls)
                        {
                            TCOS_Secret ts = TCOS_Secret.getSecret(mi.myInfo.wTcosSecretID); // SecretID
                            // Containers whose secret ID is not in the fixed table are skipped
                            // without notice.
                            if (ts != null)
                            {
                                ContainerInfo csp = new ContainerInfo(mi,ts);
                                lResult.Add(csp);
                            }
                        }
                        return lResult;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                    return null;
            }
            catch (Exception)
            {
              return null;
            }
            finally
            {
                myCard.EndTransaction();
            }
        }
        /// <summary>
        /// Sets the CMAP Data
        /// </summary>
        /// <param name="bData">Array of Data</param>
        /// <param name="iOffset">Offset where the Record Begins</param>
        public void setCMapData(byte[] bData, int iOffset) {
            // A CMAP record is laid out as an 80-byte GUID, a flags byte at 80, the signature key
            // size at 82-83 and the key exchange size at 84-85, both little-endian.
            this.guid = new byte[80];
            for (int i=0; i < 80; i++)
                this.guid[i] = bData[i+iOffset];
            this.flags = bData[iOffset + 80];
            // Bytes 0x00 0x08 at offset 82 give 0x0800 = 2048.
            this.sigKeySize = ContainerInfo.MakeWord(bData[iOffset+83], bData[iOffset+82]);
            this.keyExchangeKeySize = ContainerInfo.MakeWord(bData[iOffset+85], bData[iOffset+84]);
        }

        /// <summary>
        /// Write a byte[] for Container Map
        /// </summary>
        /// <param name="guid">FileID</param>
        /// <param name="sigKeySize">Key Size of the Signature Key</param>
        /// <param name="KeyexchangeKeySize">Key Size of the Key Exchange Key</param>
        /// <param name="Enabled"></param>
        /// <param name="Default"></param>
        /// <returns>Container Map Data</returns>
        public static byte[] createContainerEntry(byte[] guid, short sigKeySize, short KeyexchangeKeySize, bool Enabled, bool Default) {
            byte[] bResult = new byte[CSP.CMAP_SIZES];
            // A GUID longer than 80 bytes would overwrite the flags byte, so it is refused with
            // null. Shorter GUIDs are padded with zeros.
            if (guid.Length > 80)
                return null;
            guid.CopyTo(bResult, 0);
            if (Enabled)
                bResult[80]++;
            if (Default)
                bResult[80] += 2;
            bResult[82] = (byte)(sigKeySize & 0xFF);
            bResult[83] = (byte)((sigKeySize >> 8) & 0xFF);
            bResult[84] = (byte)(KeyexchangeKeySize & 0xFF);
            bResult[85] = (byte)((KeyexchangeKeySize >> 8 ) & 0xFF);
            return bResult;
        }



        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="TSECMapEntry">Byte Array, one entry of the Container Map</param>
        /// <param name="iIndex">the container id</param>
        public ContainerInfo(byte[] TSECMapEntry, int iIndex)
        {
            // Map-file containers always use record 0; only the minidriver constructor sets real
            // record numbers.
            recordIDCert = 0;  // first record
            recordIDPublic = 0; // first record
            tSECIndex = iIndex;
            id = TSECMapEntry[0];
            fileIDPublic = MakeWord(TSECMapEntry[1], TSECMapEntry[2]);
            keyID = (byte)TSECMapEntry[3];
            algoID = (byte) TSECMapEntry[4];
            type = (byte)TSECMapEntry[5];
            pinID = (byte)TSECMapEntry[6];
            keyUsage  = (byte) TSECMapEntry[7];
            fileIDCert = MakeWord(TSECMapEntry[8], TSECMapEntry[9]);
            fileIDPrivate = MakeWord(TSECMapEntry[10], TSECMapEntry[11]);
            fileIDKeyD = MakeWord(TSECMapEntry[12], TSECMapEntry[13]);
            // TSECMapEntry[14] unknown
            aid = new byte[TSECMapEntry[15]];
            for (int i = 0; i < aid.Length; i++) { 
                aid[i] = TSECMapEntry[16+i];
            }
        }

        /// <summary>
        /// Constructor for MiniDriver
        /// </summary>
        /// <param name="mcInfo">container info</param>
        /// <param name="ts">SecretInfo</param>
        public ContainerInfo(
            MiniDriverContainerInfo mcInfo,
            TCOS_Secret ts 
            )
        {
            tSECIndex = mcInfo.iIndex;
            // The ID comes from the minidriver PIN ID, not from a TSEC entry.
            id = mcInfo.myInfo.bPinID;
            fileIDPublic = (short)ts.dhPublicKey.FileID;
            keyID = ts.bKeyID;
            recordIDCert = (short) ts.dhCertificate.Records[0];
            recordIDPublic = (short)ts.dhPublicKey.Records[0];
            fileIDCert = (short)ts.dhCertificate.FileID;
            aid = new byte[ts.dhCertificate.AIDasBytes.Length];
            // This assigns the field to itself through the property, so minidriver containers
            // always have isECC false.
            this.isECC = IsECC;
            ts.dhCertificate.AIDasBytes.CopyTo(aid, 0);
            guid = new byte[mcInfo.myCMAP.GUID.Length];
            mcInfo.myCMAP.GUID.CopyTo(guid, 0);
            flags = mcInfo.myCMAP.Flags;
        }
        /// <summary>
        /// Used for the fixed EC containers. It copies AID and Guid, so the caller's arrays can be
        /// reused; null arrays throw.
        /// </summary>
        public ContainerInfo(int iIndex, byte ID, short FileIDPublic, byte KeyID, byte AlgoID, byte Type, byte PinID, byte KeyUsage, short FileIDCert, short FileIDPrivate, short FileIDKeyD, byte[] AID, byte Flags, byte[] Guid, bool IsECC)
        {
            tSECIndex = iIndex;
            id = ID;
            fileIDPublic = FileIDPublic;
            keyID = KeyID;
            algoID = AlgoID;
            type = Type;
            pinID = PinID;
            keyUsage = KeyUsage;
            fileIDCert = FileIDCert;
            fileIDPrivate = FileIDPrivate;
            fileIDKeyD = FileIDKeyD;
            aid = new byte[AID.Length];
            this.isECC = IsECC;
            AID.CopyTo(aid, 0);
            guid = new byte[Guid.Length];
            Guid.CopyTo(guid, 0);
            flags = Flags;

        }
    }
    /// <summary>
    /// File and Recordcontainer
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class DataHolder
    {
        /// <summary>
        /// ReadOnly
        /// </summary>
        public bool ReadOnly;
        /// <summary>
        /// MFDeletable
        /// </summary>
        public bool FileDeletable;
        /// <summary>
        /// AID
        /// </summary>
        public string AID;
        /// <summary>
        /// FileId
        /// </summary>
        public ushort FileID;
        /// <summary>
        /// the records (6 elements)
        /// </summary>
        public byte[] Records;

        /// <summary>
        /// Check for a record file
        /// </summary>
        public bool RecordFile
        {
         get
            {
                if (this.Records == null) return false;
                // A first record of 0 means a transparent file, not a record file.
                if (this.Records[0] == 0) return false;
                return true;
            }
        }
        /// <summary>
        /// get the aid as bytes
        /// </summary>
        public byte[] AIDasBytes
        {
         get { return HelperClass.HexStringToByte(AID); }
        }
        /// <summary>
        /// empty constructor
        /// </summary>
        public DataHolder() { Records = new byte[6]; }
        /// <summary>
        /// old constructor
        /// </summary>
        /// <param name="sAID"></param>
        /// <param name="sFileID"></param>
        /// <param name="bRecord"></param>
        public DataHolder(string sAID, ushort sFileID, byte bRecord )
        {
            // Only the first of the six record slots is filled; the others stay 0.
            Records = new byte[6];
            Records[0] = bRecord;
            FileID = sFileID;
            AID = sAID;
            ReadOnly = false;
            FileDeletable = false;
        }
    }
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TCOS_Secret
    {
        /// <summary>
        /// sercretID
        /// </summary>
        public ushort sSecretID;
        /// <summary>
        /// PIN ID
        /// </summary>
        public byte bPinID;
        /// <summary>
        /// the keyid
        /// </summary>
        public byte bKeyID;
        /// <summary>
        /// holds the certificate
        /// </summary>
        public DataHolder dhCertificate;
        /// <summary>
        /// holds the public key info
        /// </summary>
        public DataHolder dhPublicKey;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="SecretID"></param>
        /// <param name="PinID"></param>
        /// <param name="AID"></param>
        /// <param name="FileIDCert"></param>
        /// <param name="RecordCert"></param>
        /// <param name="FileIDPublic"></param>
        /// <param name="RecordPublic"></param>
        public TCOS_Secret(
            UInt16 SecretID,
            byte PinID,
            string AID,
            UInt16 FileIDCert,
            byte RecordCert,
            UInt16 FileIDPublic,
            byte RecordPublic)
        {
            sSecretID = SecretID;
            bPinID = PinID;
            dhCertificate  = new DataHolder(AID, FileIDCert, RecordCert);
            dhPublicKey = new DataHolder(AID, FileIDPublic, RecordPublic);
        }
        /// <summary>
        /// builds all secret
        /// </summary>
        /// <returns>all possible secrets</returns>
        public static List<TCOS_Secret> getSecrets()
        {
            List<TCOS_Secret> lResult = new List<TCOS_Secret>();
            string AID = AppIDs.TCKey;
            // The secret IDs are 0x901 to 0x906. Secret i uses certificate record i in file C000
            // and public key record i in file 4531.
            Int16 SecretIDBase = 0x900;
            for (int i = 1; i <= 6; i++)
            {
                lResult.Add(new TCOS_Secret((ushort)(SecretIDBase + i), 0, AID, 0xC000, (byte)i, 0x4531, (byte)i));
            }
            return lResult;
        }
        /// <summary>
        /// get the Secret for this secret ID
        /// </summary>
        /// <param name="uSecret"></param>
        /// <returns></returns>
        public static TCOS_Secret getSecret(UInt16 uSecret)
        {
            // The table is rebuilt on every lookup; a match returns a new instance that the caller
            // can change.
            List<TCOS_Secret> all = TCOS_Secret.getSecrets();
            if (all != null)
            {
                foreach (TCOS_Secret secret in all)
                {
                    // Returns the first match, or null when the ID is not in the table.
                    if (secret.sSecretID == uSecret) 
                    {
                        return secret;
                    }
                }
            }
            return null;
        }
    }


    /// <summary>
    /// Holds the known TrustCenter-Keynames
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TelesecAsymmetric
    {
        /// <summary>
        /// TCOS3 Secret ID
        /// </summary>
        public int wTcosSecretID;
        /// <summary>
        /// PIN ID
        /// </summary>
        public byte bPWDID;
        /// <summary>
        /// the PWD Name
        /// </summary>
        public string sPWDName;
        /// <summary>
        /// AID
        /// </summary>
        public byte[] pbAID;
        /// <summary>
        /// Certificate File
        /// </summary>
        public int wCertFile;
        /// <summary>
        /// Certificate Record
        /// </summary>
        public byte bCertRecord;
        /// <summary>
        /// Publoc Key FileID
        /// </summary>
        public int wPublicFile;
        /// <summary>
        /// Public Key Record
        /// </summary>
        public byte bPublicRecord;
        /// <summary>
        /// Constructor
        /// </summary>
        public TelesecAsymmetric(
            int TcosSecretID,
            byte PWDID,
            string PWDName,
            byte[] AID,
            int CertFile,
            byte CertRecord,
            int PublicFile,
            byte PublicRecord)
        {
        }
        /// <summary>
        /// builds static gobal array
        /// </summary>
        /// <returns></returns>
        public static TelesecAsymmetric[] TCOS4_IDKey()
        {
            List<TelesecAsymmetric> lResult = new List<TelesecAsymmetric>();
            return lResult.ToArray();
        }
    }
}
