/*
 * Manages the files of the CSP application on the card: it lists and deletes them under friendly
 * names, rebuilds the standard file set, and edits two record files. One is the container map
 * (CMAPFILE), a 5-byte header followed by 86-byte records whose byte 80 holds flags; the other is
 * the TSEC map (TSECMAPFILE), a 2-byte header followed by 32-byte records. Most card methods wrap
 * their work in BeginTransaction/EndTransaction and select the application by AIDCSP before
 * touching files. They report failure through false, -1 or null, or return silently, instead of
 * throwing. The map edits read the whole file, patch it in memory and write it back with one
 * writeBinaryFile call.
 */
using System;
using libPCSC;
using libSmartCard.Types;
using System.Collections.Generic;

namespace libSmartCard.Utility
{
    /// <summary>
    /// This class holds helper functions for the CSP
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class CSP
    {
        // Key container map
        public static int CMAP_FLAGS = 80;
        /// <summary>
        /// Record length of the container map; together with CMAP_FLAGS it places the flags byte of
        /// record i at 5 + i*86 + 80, for example 171 for record 1.
        /// </summary>
        public static int CMAP_SIZES = 86;        
        // 000201F01080.. .. ...14  MAPFILE            ID: 0002 FCI: 000201F01080FE237F668202 .. .. 8A01058C08FF FFFFFF FF8800EE88 000E8AAB13840100  .. .. ...1                     SIZE= 5+n*86        ACL(Read):  Always
        public static string MSROOTS = "0002";
        /// <summary>
        /// ListCSPFiles and DeleteCSPFiles compare these ids as strings with ==, so an id is only
        /// recognised when it matches the text from ListFiles exactly.
        /// </summary>
        public static string CMAPFILE = "0002";
        public static string MSCERTS = "0003";
        public static string MSIGTF = "0004";
        public static string CARDCF = "8001";
        public static string CARDAPPS = "8002";
        public static string CARDID = "8003";

        // TSEC Map
        public static int TSEC_SIZES = 32;
        //0000016B0040801D0002418503421C0002514553453030303030322020202020202020202020202000FFFFFFFF0003000A0C170A3C0B02FFFF0001000403110707110D6F 05011600000000 000000000000... SIZE=2+n*136 ACL(Write): BUNDLECRYPTO
        public static string TSECMAPFILE = "80FF";
        /// <summary>
        /// Content that ResetTSECMapFile writes. Its byte length after HelperClass.HexStringToByte
        /// is also the file size that method expects, so a TSEC map file of any other size is
        /// deleted and recreated.
        /// </summary>
        public static string IDKey_TSECMap_Initial = "0001FF4E03841D2200004331534453490007D2760000030C01000000000000000000FF4E04851D2200004332534453490007D2760000030C01000000000000000000FF4E05861D2200004333534453490007D2760000030C01000000000000000000FF4E06871D2200004334534453490007D2760000030C01000000000000000000FF4E07881D2200004335534453490007D2760000030C01000000000000000000FF4E08891D2200004336534453490007D2760000030C01000000000000000000FF4E01811D2A00004331534053490007D2760000030D01000000000000000000FF4E02821D2A00004332534153490007D2760000030D01000000000000000000FF4E03831D2A00004333534253490007D2760000030D01000000000000000000FF4E04841D2A00004334534353490007D2760000030D01000000000000000000FF4E05851D2A00004335534453490007D2760000030D01000000000000000000FF4E06861D2A00004336534553490007D2760000030D01000000000000000000FF4E07871D2A00004337534653490007D2760000030D01000000000000000000FF4E08881D2A00004338534753490007D2760000030D01000000000000000000FF4E09891D2A00004339534853490007D2760000030D01000000000000000000FF4E0A8A1D2A0000433A534A53490007D2760000030D01000000000000000000";
        /// <summary>
        /// File control parameters given to FCP_TCOS3 when ResetTSECMapFile has to recreate the
        /// TSEC map file.
        /// </summary>
        public static string IDKey_TSECMap_FCP = "623C80020202820101830280FF8801108A0105AB298401B08401B18401A08401A190008401E48401D68401D7A010A406950108830100A406950180830101";

        // CSP

        //AID
        public static string AIDCSP = "4D534350";

        /// <summary>
        /// Cleans up the ms-csp for an application
        /// </summary>
        /// <param name="myCard"></param>
        /// <returns></returns>
        public static bool cleanUp(SmartCard myCard)
        {
            bool bRet = false;
            // Card-ID payload: the first 6 bytes stay zero and bytes 6 to 15 take 10 bytes from
            // offset 2 of file 2F02 read below. If that read fails, the card ID is written with
            // all 16 bytes zero.
            byte[] MYDIR_Entry = new byte[16];
            try
            {
                myCard.BeginTransaction();
                // get MYDIR info first
                if (myCard.SelectMF().Success && myCard.SelectFilebyID(0x2F02).Success)
                {
                    CardResponse cr = myCard.readBinaryFile();
                    if (cr.Success)
                    {
                        // A response shorter than 12 bytes throws here. The catch then turns it
                        // into a false result before anything has been deleted.
                        for(int i=0; i < 10; i++)
                            MYDIR_Entry[i+6] = cr.Response[i+2];
                    }
                }
                // clear CSP
                if (myCard.SelectApplicationbyAppID(AIDCSP).Success)
                {
                    // 1. clear all CSP files
                    CSP.DeleteCSPFiles(myCard,ListCSPFiles(myCard));
                    // 2. create CARD ID
                    if (myCard.createFile(new FCP_TCOS3(0x0015, 0x8003, 0, LifeCycleStatus.OperationalActivated,  InternalFileType.DataFile, false, false, ACL.TCOS3_ALL)).Success)
                    {
                        // Writes 16 data bytes plus the 5-byte header from createCSPFile, 21 bytes
                        // in all; the write result is not checked.
                        myCard.writeBinaryFile(createCSPFile(MYDIR_Entry,4,0x35));
                    }

                    // 3. create empty CAP file
                    if (myCard.createFile(new FCP_TCOS3(0x002F, 0x8001, 8, LifeCycleStatus.OperationalActivated, InternalFileType.DataFile, false, false, ACL.TCOS3_ALL)).Success)
                    {
                        // Six zero data bytes with type 4 and rights 61 (0x3D), which makes 11
                        // bytes with the header.
                        myCard.writeBinaryFile(createEmptyCSPFile(6,4,61));
                    }
                    // 4. create content building file
                    if (myCard.createFile(new FCP_TCOS3(0x000D, 0x8002, 0, LifeCycleStatus.OperationalActivated, InternalFileType.DataFile, false, false, ACL.Certificate_TCOS3)).Success)
                    {
                        // Eight data bytes plus the header give 13 bytes of content.
                        myCard.writeBinaryFile(createCSPFile(new byte[]{0x6D,0x73,0x63,0x70,0x00,0x00,0x00,0x00},4,0x35));
                    }
                    // 5. create virtual file (an old one is deleted first, a card may have none)
                    myCard.deleteFile("8080");
                    // 8080 is removed explicitly because ListCSPFiles never reports 80xx files
                    // other than 8001 to 8003. Step 1 therefore leaves it in place.
                    if (myCard.createFile(new FCP_TCOS3(0x0005, 0x8080, 0, LifeCycleStatus.OperationalActivated, InternalFileType.DataFile, false, false, ACL.Certificate_TCOS3)).Success)
                    {
                        // With null data createCSPFile emits only the 5-byte header.
                        myCard.writeBinaryFile(createCSPFile(null, 8, 0xBD));
                    }
                    // 6. Key container map
                    if (myCard.createFile(new FCP_TCOS3(0x0463, 0x0002, 0, LifeCycleStatus.OperationalActivated, InternalFileType.DataFile, false, false, ACL.Certificate_TCOS3)).Success)
                    {
                        // The zero-filled data leaves each flags byte written here at 0, which
                        // getNextFreeID reads as a free container.
                        myCard.writeBinaryFile(createEmptyCSPFile(0x045C,4,61));
                    }
                    // Reset TSEC MAP
                    CSP.ResetTSECMapFile(myCard);
                    // clear TSEC file
                    CSP.ClearTSECFilesFile(myCard);

                    // Set once the CSP application was selected; the results of the individual
                    // create and write steps above do not change it.
                    bRet = true;
                }
            }
            catch (Exception)
            {
                bRet = false;
            }
            finally
            {
                myCard.EndTransaction();
            }
            return bRet;
        }

        /// <summary>
        /// Creates a link file
        /// </summary>
        /// <param name="myCard"></param>
        /// <param name="LinkID"></param>
        /// <param name="AID"></param>
        /// <param name="FID"></param>
        /// <returns></returns>
        public static bool createLinkFile(SmartCard myCard,short LinkID,byte[] AID,short FID)
        {
            bool bReturn = false;
            try
            {
                myCard.BeginTransaction();
                // Returning inside the try still runs the finally block, so the transaction ends
                // on every early exit.
                if (myCard.SelectApplicationbyAppID(CSP.AIDCSP).Success == false) return false;                    // select CSP application      
                // Seven fixed bytes come before the AID copied in below. A null AID throws here
                // and the method returns false.
                int size = 7 + AID.Length;
                byte[] linkFileData = new byte[size]; 

                // new structure of linkfile
                // struct   0x02 ( link file )
                // proptery 0x29
                // FDB      0x00 ( link file )
                // DCB      0x01
                // lencheck 0x3D ( 0x35 )
                // iif      0x00
                // LENID    0x372F (FID of EFkeyLen)
                // DFNAME   ... (AID of MS-CSP-Application)
                linkFileData[0] = 0x00;
                linkFileData[1] = 0x09;
                linkFileData[2] = 0x01;
                linkFileData[3] = 0x3D;
                linkFileData[4] = 0x00;
                // FID is stored high byte first, so 0x1234 becomes 12 34 at positions 5 and 6.
                linkFileData[5] = (byte)((FID >> 8) & 0xFF);
                linkFileData[6] = (byte)(FID & 0xFF);
                for (int i = 7; i < linkFileData.Length; i++)
                {
                    linkFileData[i] = AID[i - 7];
                }
                //Create the link file, if not exists
                if (myCard.SelectFilebyID(LinkID).Success == false)
                {
                    // Only bytes 11 and 12 of this template depend on the call. They are
                    // overwritten with the high and low byte of LinkID before FCP_TCOS3 parses the
                    // array.
                    byte[] bFCP = new byte[] { 0x62, 0x29, 0x80, 0x02, 0x00, 0x0e, 0x82, 0x01, 0x01, 0x83, 0x02, 0x11, 0x00, 0x88, 0x00, 0x8A, 0x01, 0x05,
                0xAB, 0x17, 0x84, 0x01, 0xB0, 0x84, 0x01, 0xB1, 0x84, 0x01, 0xD6, 0x84, 0x01, 0xD7, 0x84, 0x01, 0xE4, 0x84, 0x01, 0xA0, 0x84, 0x01,
                0xA1, 0x90, 0x00 };
                    bFCP[11] = (byte)((LinkID >> 8) & 0xFF);
                    bFCP[12] = (byte)(LinkID & 0xFF);
                    FCP f = new FCP_TCOS3(bFCP);
                    if (myCard.createFile(f).Success == false) return false;
                    // The new file is selected again so the writeBinaryFile below goes to it. A
                    // link file that already exists is simply selected and overwritten.
                    if (myCard.SelectFilebyID(LinkID).Success == false) return false;
                }
                //Write the links
                if (myCard.writeBinaryFile(linkFileData).Success == false) return false;

                bReturn = true;
            }
            catch (Exception)
            {
                bReturn = false;
            }
            finally
            {
                myCard.EndTransaction();
            }

            return bReturn;
        }

        /// <summary>
        /// Deletes a link file
        /// </summary>
        /// <param name="myCard"></param>
        /// <param name="LinkID"></param>
        /// <returns></returns>
        public static bool deleteLinkFile(SmartCard myCard, short LinkID)
        {
            // Unlike the other card methods here, this one opens no transaction and catches
            // nothing, so an exception from the card layer reaches the caller.
            if (myCard.SelectApplicationbyAppID(CSP.AIDCSP).Success == false) return false;                    // select CSP application      
            return myCard.deleteFile(LinkID).Success;
        }

        /// <summary>
        /// Returns every CSP file except the four structural ones, which cleanUp rebuilds and must
        /// not be deleted individually. Empty if ListCSPFiles returns null.
        /// </summary>
        public static string[] ListDeleteableCSPFiles(SmartCard myCard)
        {
            // The four removed names are the ones ListCSPFiles gives to 8003, 8001, 8002 and 0002.
            // Raw file ids are not filtered, and List.Remove drops only the first occurrence of
            // each name.
            List<String> arrFiles = new List<string>();
            arrFiles.AddRange(ListCSPFiles(myCard) ?? new string[0]);
            arrFiles.Remove("cardid");
            arrFiles.Remove("cardcf");
            arrFiles.Remove("cardapps");
            arrFiles.Remove("cmapfile");
            return arrFiles.ToArray();
        }
        /// <summary>
        ///     Creates an empty ms-csp file 
        /// </summary>
        /// <param name="iSize"></param>
        /// <param name="Type"></param>
        /// <param name="Rights"></param>
        /// <returns></returns>
        public static byte[] createEmptyCSPFile(int iSize,byte Type,byte Rights)
        {
             // The new array is zero-filled, so the file body is iSize zero bytes after the
             // header.
             byte[] bData = new byte[iSize];
             return createCSPFile(bData,Type,Rights);
        }

        /// <summary>
        ///     Creates an ms-csp file from a byte array with data
        /// </summary>
        /// <param name="bData"></param>
        /// <param name="Type"></param>
        /// <param name="Rights"></param>
        /// <returns></returns>
        public static byte[] createCSPFile(byte[] bData, byte Type, byte Rights)
        {
            int dataLength = 0;
            if (bData != null)
            {
                dataLength = bData.Length;
            }
            // Five header bytes come before the data: bytes 0 and 1 from HelperClass.HiByte and
            // LoByte of the data length, then Type, then Rights. Byte 4 is left at 0.
            byte[] bRet = new byte[dataLength + 5];

            bRet[0] = HelperClass.HiByte(dataLength);
            bRet[1] = HelperClass.LoByte(dataLength);
            bRet[2] = Type;
            bRet[3] = Rights;

            // Null or empty data yields just the 5-byte header.
            if (dataLength > 0)
            {
                for (int i = 0; i < bData.Length; i++)
                {
                    bRet[i + 5] = bData[i];
                }
            }
            return bRet;
        }

        /// <summary>
        ///     Creates an array with file ids inside the ms-csp
        /// </summary>
        /// <param name="smartCard"></param>
        /// <returns></returns>
        public static string[] ListCSPFiles(SmartCard smartCard)
        {
            try
            {
                smartCard.BeginTransaction();

                // Returns null, not an empty array, when the application cannot be selected.
                // ListDeleteableCSPFiles and DeleteCSPFiles both accept null.
                if (!smartCard.SelectApplicationbyAppID(AIDCSP).Success)
                    return null;
                // A null result from ListFiles makes the foreach throw, and the catch turns that
                // into null.
                string[] filenames = smartCard.ListFiles();
                List<string> erg = new List<string>();
                // Each id is turned into the name that DeleteCSPFiles maps back. 11xx becomes kxc
                // plus the last two characters (1103 gives kxc03), 12xx becomes ksc plus them,
                // 5345 is skipped, and unmatched ids stay as they are.
                foreach (string file in filenames)
                {
                    // Within the 80 range only 8003, 8001 and 8002 are reported. Any other 80xx
                    // file, such as 8080, 80FD or TSECMAPFILE, is left out of the list.
                    if (file.StartsWith("80"))
                    {
                        if (file == CARDID)
                            erg.Add("cardid");
                        else if (file == CARDCF)
                            erg.Add("cardcf");
                        else if (file == CARDAPPS)
                            erg.Add("cardapps");
                    }
                    else if (file == "0001")
                        erg.Add("msoots");
                    else if (file == CMAPFILE)
                        erg.Add("cmapfile");
                    else if (file == MSCERTS)
                        erg.Add("mscerts");
                    else if (file == MSIGTF)
                        erg.Add("msigtf");
                    else if (file.StartsWith("11"))
                        erg.Add("kxc" + file.Substring(2));
                    else if (file.StartsWith("12"))
                        erg.Add("ksc" + file.Substring(2));
                    else if (file == "5345") { }
                    else
                        erg.Add(file);
                }
                return erg.ToArray();
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                smartCard.EndTransaction();
            }
        }
        /// <summary>
        ///     Deletes the entries from the ms-csp
        /// </summary>
        /// <param name="smartCard"></param>
        /// <param name="sFiles"></param>
        public static void DeleteCSPFiles(SmartCard smartCard, string[] sFiles)
        {
            try
            {
                smartCard.BeginTransaction();
                if (!smartCard.SelectApplicationbyAppID(AIDCSP).Success)
                    return;
                if (sFiles == null)
                    return;
                // Names are turned back into file ids the same way ListCSPFiles built them, so
                // kxc03 becomes 1103 and ksc03 becomes 1203. Names that are not recognised are
                // used as file ids directly.
                foreach (string toDelete in sFiles)
                {
                    string sfileId = "";
                    if (toDelete == "cardid")
                        sfileId = CARDID;
                    else if (toDelete == "cardcf")
                        sfileId = CARDCF;
                    else if (toDelete == "cardapps")
                        sfileId = CARDAPPS;
                    else if (toDelete == "msoots")
                        sfileId = "0001";
                    else if (toDelete == "cmapfile")
                        sfileId = CMAPFILE;
                    else if (toDelete == "mscerts")
                        sfileId = MSCERTS;
                    else if (toDelete == "msigtf")
                        sfileId = MSIGTF;
                    else if (toDelete.StartsWith("kxc")) //signature
                        sfileId = "11" + toDelete.Substring(3);
                    else if (toDelete.StartsWith("ksc")) //exchange
                        sfileId = "12" + toDelete.Substring(3);
                    else
                        sfileId = toDelete;
                    
                    // A failed delete is ignored and the loop goes on. An exception, however, ends
                    // the loop and leaves the later files in place.
                    smartCard.deleteFile(sfileId);
                }
                return;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                smartCard.EndTransaction();
            }
        }

        /// <summary>
        /// Clears the tsec file
        /// </summary>
        /// <param name="myCard"></param>
        public static void ClearTSECFilesFile(SmartCard myCard)
        {
            try
            {
                myCard.BeginTransaction();
                if (!myCard.SelectApplicationbyAppID(AIDCSP).Success)
                    return;
                if (!myCard.SelectFilebyID("80FD").Success)
                    return;
                // Writes 102 zero bytes with only byte 1 set. The file must already exist, because
                // a failed selection of 80FD returns without creating it.
                byte[] bTSECMapFile = new byte[102];
                bTSECMapFile[1] = 1;    // TSECMAP = 1
 
                // The write result is not checked, and the method reports nothing to its caller.
                myCard.writeBinaryFile(bTSECMapFile);

                return;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                myCard.EndTransaction();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="TSECIndex"></param>
        /// <param name="myCard"></param>
        /// <param name="size"></param>
        /// <param name="bIsSignatureKey"></param>
        /// <returns></returns>
        public static int activateContainer(int TSECIndex, SmartCard myCard, short size, bool bIsSignatureKey)
        {
            try
            {
                myCard.BeginTransaction();

                // The container name is the 36-character text of a new GUID widened to 72 bytes.
                // Each character takes an even position and is followed by a zero byte.
                Guid g = Guid.NewGuid();
                string s = g.ToString();
                char[] cs = s.ToCharArray();
                byte[] raw = new byte[cs.Length * 2];
                for (int i = 0; i < cs.Length; i++)
                    raw[i * 2] = (byte)cs[i];

                // Access bits added later into byte 5 of the TSEC record: 0x20 for 2048-bit keys
                // and 0x10 for any other size.
                byte acl = 0x10;
                if (size == 2048)
                    acl = 0x20;

                // size is passed as the second argument for a signature key and as the third
                // otherwise; the unused one is 0.
                byte[] TSECEntry = ContainerInfo.createContainerEntry(raw, bIsSignatureKey ? size : (short)0, bIsSignatureKey ? (short)0 : size, true, false);

                if (!myCard.SelectApplicationbyAppID(AIDCSP).Success)
                    return -1;
                if (!myCard.SelectFilebyID(CMAPFILE).Success)
                    return -1;
                CardResponse cr = myCard.readBinaryFile();
                if ((!cr.Success) || (cr.Response == null))
                    return -1;
                byte[] CMapContent = cr.Response;
                if (CMapContent == null)
                    return -1;
                // Picks the first record whose flags bit 0 is clear; -1 means the map is full or
                // does not have the record layout.
                int index = CSP.getNextFreeID(CMapContent);
                if (index < 0)
                    return -1;
                // Container index 2, for example, is written at offset 5 + 2*86 = 177.
                TSECEntry.CopyTo(CMapContent, 5 + index * CSP.CMAP_SIZES); // enter into content map
                // Once this write succeeds, a -1 from the TSEC map steps below comes after the
                // container map has already changed on the card.
                if (!myCard.writeBinaryFile(CMapContent).Success)
                    return -1;
                // update attribute TSECMAP file
                if (!myCard.SelectFilebyID(TSECMAPFILE).Success)
                    return -1;
                cr = myCard.readBinaryFile();
                if ((!cr.Success) || (cr.Response == null))
                    return -1;
                byte[] TSECMapContent = cr.Response;
                if (TSECMapContent == null)
                    return -1;
                // The TSEC map must be the 2-byte header plus whole 32-byte records.
                if (((TSECMapContent.Length - 2) % CSP.TSEC_SIZES) != 0)
                    return -1;
                // TSECIndex 3 gives offset 2 + 3*32 = 98. An index past the last record returns
                // -1, and a negative one throws, which also ends in -1.
                int contIndex = 2 + TSECIndex * CSP.TSEC_SIZES;
                if (contIndex >= TSECMapContent.Length)
                    return -1;
                TSECMapContent[contIndex] = (byte)index;	// set index of key container from MAPFILE
                TSECMapContent[contIndex + 7] = 0x02;	    // set exchange key container flag to true
                // write access rights on tsec structure
                byte OldACL = (byte)(TSECMapContent[contIndex + 5] & 0x08);
                // check ACL for CSPService
                TSECMapContent[contIndex + 5] = 0x02;
                // Byte 5 is rebuilt as 0x02 plus acl plus the old 0x08 bit, and all its other bits
                // are dropped. An old value of 0x1A with a 2048-bit key gives 0x02 + 0x20 + 0x08 =
                // 0x2A.
                TSECMapContent[contIndex + 5] += acl;
                TSECMapContent[contIndex + 5] += OldACL;
                if (!myCard.writeBinaryFile(TSECMapContent).Success)
                    return -1;

                // The caller receives the container map index, not TSECIndex.
                return index;
            }
            catch (Exception)
            {
                return -1;
            }
            finally
            {
                myCard.EndTransaction();
            }
        }

        /// <summary>
        /// Invalidates a Key Container 
        /// </summary>
        /// <param name="iIndex"></param>
        /// <param name="myCard"></param>
        /// <returns></returns>
        public static bool invalidateContainer(int iIndex, SmartCard myCard)
        {
            // Resets only the first TSEC record that points at iIndex.
            return invalidateContainer(iIndex, myCard, false);
        }

        /// <summary>
        ///  
        /// </summary>
        /// <param name="iIndex"></param>
        /// <param name="myCard"></param>
        /// <param name="bDeleteAll"></param>
        /// <returns></returns>
        public static bool invalidateContainer(int iIndex, SmartCard myCard, bool bDeleteAll)
        {
            try
            {
                myCard.BeginTransaction();
                if (!myCard.SelectApplicationbyAppID(AIDCSP).Success)
                     return false;
                // update TSEC file first
                // Note: This is optional and not mandatory.
                if (!myCard.SelectFilebyID(TSECMAPFILE).Success)
                     return false;
                CardResponse cr = myCard.readBinaryFile();
                if ((!cr.Success) || (cr.Response == null))
                     return false;
                byte[] TSECMapContent = cr.Response;
                if (((TSECMapContent.Length - 2) % CSP.TSEC_SIZES) != 0)
                     return false;
                int contIndex = 2;	// offset of the first TSEC structure
                while (contIndex < TSECMapContent.Length)
                {
                    // The non-short-circuit | still means (byte == iIndex) OR bDeleteAll. With
                    // bDeleteAll every record is reset; otherwise only the first record whose byte
                    // 0 equals iIndex is. If none matches, the map is written back unchanged.
                    if (TSECMapContent[contIndex] == iIndex | bDeleteAll)
                    {
                        TSECMapContent[contIndex] = 0xFF;	// reset UciPubKey to 0xFF
                        TSECMapContent[contIndex + 7] = 0;	// reset flag of sig/exchange key to 0x00
                        if (bDeleteAll == false)
                            break;
                    }
                    contIndex += CSP.TSEC_SIZES; // jump into next TSEC structure
                }
                if (!myCard.writeBinaryFile(TSECMapContent).Success)
                    return false;
                // select CMAPFILE 
                if (!myCard.SelectFilebyID(CMAPFILE).Success)
                    return false;
                cr = myCard.readBinaryFile();
                if ((!cr.Success) || (cr.Response == null))
                    return false;
                byte[] CMapContent = cr.Response;
                if (CMapContent == null)
                     return false;

                // Even with bDeleteAll, the container map step clears only record iIndex. An
                // iIndex past the last record leaves the map unchanged but still returns the write
                // result.
                if (((CMapContent.Length - 5) % CMAP_SIZES) != 0)
                    return false;

                int containerIndex = 0;
                contIndex = 5; // offset of first entry in CMAPFILE
                do
                {
                     if (containerIndex == iIndex)
                     {
                         // The whole flags byte is zeroed. This clears both bit 0, which
                         // getNextFreeID tests, and bit 0x02, which setDefaultContainer sets.
                         CMapContent[contIndex + CMAP_FLAGS] = 0x00; // clear CMAP flags of key container with given index
                         break;
                     }
                     contIndex += CMAP_SIZES;
                     containerIndex++;
                } while (contIndex < CMapContent.Length);

                return myCard.writeBinaryFile(CMapContent).Success;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                myCard.EndTransaction();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="myCard"></param>
        /// <returns></returns>
        public static bool ResetTSECMapFile(SmartCard myCard)
        {
            try
            {
                myCard.BeginTransaction();
                // Any other card type returns false without touching the card files.
                if (myCard.getCardType() != AppIDs.IDKey1)
                    return false;

                if (!myCard.SelectApplicationbyAppID(AIDCSP).Success)
                    return false;

                // Check size of TSECMAPFILE, this is crippled until the byte length will 
                // not be 5 after creating the file.
                CardResponse cr = myCard.SelectFilebyID(TSECMAPFILE,eFileInfo.FileInfo_FCP);
                // Stays true when the select fails or the FCP cannot be parsed, so the file is
                // then created afresh. It becomes false only when the reported size equals the
                // length of the initial content.
                bool bDeleteFile = true;
                if (cr.Success)
                {
                    FCP fci = myCard.getFCPFromData(cr.Response);
                    if (fci != null)
                        bDeleteFile = fci.FileSize != HelperClass.HexStringToByte(IDKey_TSECMap_Initial).Length ? true : false;
                    if (bDeleteFile)
                        myCard.deleteFile();
                }
                // The createFile result is ignored; the method's result is that of the final
                // write.
                if (bDeleteFile)
                    myCard.createFile(new FCP_TCOS3(HelperClass.HexStringToByte(IDKey_TSECMap_FCP)));

                // The full initial content is written whether the file was recreated or kept.
                return myCard.writeBinaryFile(HelperClass.HexStringToByte(IDKey_TSECMap_Initial)).Success;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                myCard.EndTransaction();
            }
        }

        /// <summary>
        /// Returns the next free container id if possible of -1 if not
        /// </summary>
        /// <param name="myCard"></param>
        /// <returns></returns>
        public static int getNextFreeID(SmartCard myCard)
        {
            try
            {
                myCard.BeginTransaction();

                if (!myCard.SelectApplicationbyAppID(AIDCSP).Success)
                    return -1;
                if (!myCard.SelectFilebyID(CMAPFILE).Success)
                    return -1;
                CardResponse cr = myCard.readBinaryFile();
                if ((!cr.Success) || (cr.Response == null))
                    return -1;
                byte[] CMapContent = cr.Response;
                if (CMapContent == null)
                    return -1;
                // Reads the whole container map and hands the search to the byte-array overload.
                return getNextFreeID(CMapContent);
            }
            catch (Exception)
            {
                return -1;
            }
            finally
            {
                myCard.EndTransaction();
            }
        }

        /// <summary>
        /// Returns the next free container id if possible or -1 if not
        /// </summary>
        /// <param name="CMapContent"></param>
        /// <returns></returns>
        public static int getNextFreeID(byte[] CMapContent)
        {
            try
            {
                if (CMapContent == null)
                    return -1;
                // The content must be the 5-byte header plus whole 86-byte records. For example,
                // 177 bytes holds two records, with flags at offsets 85 and 171.
                if (((CMapContent.Length - 5) % CMAP_SIZES) != 0)
                    return -1;

                int containerIndex = 0;
                int offsetContent = 5; // offset of first entry in CMAPFILE
                do
                {
                    // Bit 0 of the flags byte marks a used container, and the first record with it
                    // clear is returned. For exactly 5 bytes the do-while still reads offset 85,
                    // throws, and the catch returns -1.
                    if ((CMapContent[offsetContent + CMAP_FLAGS] & 0x01) == 0) // search for free keypair entry
                        return containerIndex;
                    offsetContent += CMAP_SIZES;
                    containerIndex++;
                }
                while (offsetContent < CMapContent.Length);
                return -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="iIndex"></param>
        /// <param name="myCard"></param>
        /// <returns></returns>
        public static bool setDefaultContainer(int iIndex, SmartCard myCard)
        {
            try
            {
                myCard.BeginTransaction();
                if (!myCard.SelectApplicationbyAppID(AIDCSP).Success)
                    return false;
                if (!myCard.SelectFilebyID(CMAPFILE).Success)
                    return false;
                CardResponse cr = myCard.readBinaryFile();
                if ((!cr.Success) || (cr.Response == null))
                    return false;
                byte[] CMapContent = cr.Response;
                if (((CMapContent.Length - 5) % CMAP_SIZES) != 0)
                    return false;

                int containerIndex = 0;
                int contIndex = 5; // offset of first entry in CMAPFILE
                do
                {
                    // Every record loses flag 0x02 and only record iIndex gets it back, so at most
                    // one container is the default. Flags 0x03 on the target become 0x01 and then
                    // 0x03 again. An iIndex outside the records clears the default everywhere.
                    if ((CMapContent[contIndex + CMAP_FLAGS] & 0x02) != 0) // clear default key generation flag 
                        CMapContent[contIndex + CMAP_FLAGS] -= 0x02;
                    // check for default ke
                    if (containerIndex == iIndex)
                        CMapContent[contIndex + CMAP_FLAGS] += 0x02; // set flag	
                    contIndex += CMAP_SIZES;
                    containerIndex++;
                }
                while (contIndex < CMapContent.Length);
                return myCard.writeBinaryFile(CMapContent).Success;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                myCard.EndTransaction();
            }

        }

        /// <summary>
        ///     Updates the card cache file by increasing the changecounter.
        ///     This should be done AFTER LCS creation (LCS can have #attachments)
        ///                                   AFTER Key generation (DM only)
        ///                                   AFTER PIN Installation
        /// cache file has minimum length of 12 bytes.
        /// </summary>
        /// <param name="myCard"></param>
        /// <returns></returns>
        public static bool updateCacheFile(SmartCard myCard)
        {
            bool bRet = false;
            try
            {
                myCard.BeginTransaction();
                if (myCard.SelectApplicationbyAppID(AIDCSP).Success && myCard.SelectFilebyID(CSP.CARDCF).Success)
                {
                    CardResponse cr = myCard.readBinaryFile();
                    // At least 12 bytes are needed. Bytes 7 and 9 are incremented in place,
                    // wrapping from 0xFF to 0x00, and the whole buffer is written back.
                    if (cr.Success && (cr.Response != null) && (cr.Response.Length > 11))
                    {
                        cr.Response[7]++; // change SEQ
                        cr.Response[9]++; // change MINOR
                        bRet = myCard.writeBinaryFile(cr.Response).Success;
                    }
                }
            }
            catch (Exception)
            {
                // do nothing, since function is "silent"
            }
            finally
            {
                myCard.EndTransaction();
            }
            return bRet;
        }
    }
}
