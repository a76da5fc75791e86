/*
 * Reads a small virtual file system kept on the smart card. A file table in one card file lists
 * the entries, and each entry's data sits as a numbered record in either a public or a protected
 * card file. Each card access begins a card transaction, selects the application by AIDCSP,
 * selects the needed card file and ends the transaction in a finally block; on a failed step or an
 * exception it returns null or false. Name-based reads and updates first list the table through
 * ListFiles and search it, then open a second transaction for the record itself. The CMAP helpers
 * cut one such file into 86-byte entries and pair them by position with container data parsed from
 * the system file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace libSmartCard.Utility
{
    /// <summary>
    /// One row of the card's file table as decoded by tcosVFS.ListFiles, together with the file and
    /// directory names stored after the fixed fields in the same row.
    /// </summary>
    [ComVisible(true)]
    public class FileEntry
    {
        /// <summary>
        /// Layout version of the row; ListFiles only decodes rows whose version is 1.
        /// </summary>
        private byte entryVersion;
        private int fileSize;
        private byte flags;
        private byte accessrights;
        private byte appID;
        private byte recordNr;
        private byte containerIndex;
        private short wSecretID;
        private int dwReserved;      // Unused

        // Zusaetzliche Felder
        private string filename;
        /// <summary>
        /// Filename and Dirname come from 9-byte zero-padded fields, so each holds at most 9
        /// characters and is an empty string, not null, for rows built by ListFiles.
        /// </summary>
        private string dirname;

        [Browsable(false)]
        public byte EntryVersion
        {
            get { return entryVersion; }
            set { entryVersion = value; }
        }

        public string Dirname
        {
            get { return dirname; }
            set { dirname = value; }
        }

        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }

        public int FileSize
        {
            get { return fileSize; }
            set { fileSize = value; }
        }

        public byte Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        public byte Accessrights
        {
            get { return accessrights; }
            set { accessrights = value; }
        }

        public byte AppID
        {
            get { return appID; }
            set { appID = value; }
        }

        public byte RecordNr
        {
            get { return recordNr; }
            set { recordNr = value; }
        }

        public byte ContainerIndex
        {
            get { return containerIndex; }
            set { containerIndex = value; }
        }

        public short SecretID
        {
            get { return wSecretID; }
            set { wSecretID = value; }
        }

        [Browsable(false)]
        public int Reserved
        {
            get { return dwReserved; }
            set { dwReserved = value; }
        }

        public bool isSecured
        {
            get
            {
                // Access right values 1 and 3 mean unprotected; every other value, 0 and 2
                // included, counts as secured and makes readFile and updateFile use the protected
                // record file instead of the public one.
                return !(accessrights == 1 || accessrights == 3);
            }
        }

        public bool isDirectory
        {
            get
            {
                // Tests bit 0x08 of the flags byte, so flags 0x0C report a directory and 0x04 do
                // not.
                return tcosVFS.isFlagSet(flags, tcosVFS.FLAG_VFS_FILE_DIRECTORY);
            }
        }
    }

    /// <summary>
    /// Static helpers only; no state is kept between calls, and each call works on the SmartCard
    /// passed in.
    /// </summary>
    [ComVisible(true)]
    public class tcosVFS
    {
        /// <summary>
        /// True when any bit of iFlag is also set in iData, so a multi-bit iFlag already matches
        /// when one of its bits is present.
        /// </summary>
        public static bool isFlagSet(int iData, int iFlag)
        {
            return ((iData & iFlag) != 0);
        }

        public static string AIDCSP = "4D534350";       // "MSCP"
        public static string NAME_MSCP = "mscp";
        public static string TSEC_Info = "8040";
        public static string TSEC_System = "8041";
        public static string TSEC_Filetable = "8042";
        public static string TSEC_Public = "8043";
        public static string TSEC_Protected = "8044";

        // File-Flags
        public static int FLAG_VFS_FILE_DIRECTORY = 0x08;

        /// <summary>
        /// An empty directory filter returns only the entries whose directory name is empty, that
        /// is, the top level.
        /// </summary>
        public static List<FileEntry> ListMFiles(SmartCard myCard)
        {
            return ListFiles(myCard, "");
        }

        /// <summary>
        /// The marker string is recognised by the filter in ListFiles and turns directory filtering
        /// off.
        /// </summary>
        public static List<FileEntry> ListAllFileEntries(SmartCard myCard)
        {
            return ListFiles(myCard, "-ALL_ENTRIES-");
        }

        /// <summary>
        /// Returns the matching entries, an empty list when none match, and null when the
        /// application or table file cannot be selected, the table response is null, or a row runs
        /// past the end of the table, because that index exception is swallowed by the catch.
        /// </summary>
        public static List<FileEntry> ListFiles(SmartCard myCard, string sDirectory)
        {
            try
            {
                // The finally block ends this transaction on every path, including the return of
                // the list from inside the try.
                myCard.BeginTransaction();

                if (myCard.SelectApplicationbyAppID(AIDCSP).Success)
                {
                    if (myCard.SelectFilebyID(TSEC_Filetable).Success)
                    {
                        // The whole table is read as one binary file; when Response is null the
                        // method falls through to return null.
                        byte[] bTable = myCard.readBinaryFile().Response;

                        if (bTable != null)
                        {
                            List<FileEntry> fList = new List<FileEntry>();
                            int idx = 2;      // First 2 bytes are the header, the second one holds the entry count

                            int entryCnt = 0;
                            // Stops after bTable[1] rows or at the end of the data, whichever
                            // comes first, so at most 255 rows are read; rows of other versions
                            // still count toward that number.
                            while (idx < bTable.Length && entryCnt < bTable[1])
                            {
                                entryCnt++;
                                FileEntry fEntry = new FileEntry();
                                fEntry.Filename = "";
                                fEntry.Dirname = "";

                                fEntry.EntryVersion = bTable[idx++];
                                // A row of any other version consumes only its version byte, so
                                // the next iteration reads the following byte as a new version.
                                if (fEntry.EntryVersion == 1)
                                {
                                    // A version 1 row holds 34 bytes: version, 4-byte size, five
                                    // single bytes, 2-byte secret ID, 4 reserved bytes and two
                                    // 9-byte names. Multi-byte values are big-endian and the
                                    // post-increments run left to right, so size bytes 00 00 01 00
                                    // give 256.
                                    fEntry.FileSize = ((bTable[idx++] << 24) + (bTable[idx++] << 16) + (bTable[idx++] << 8) + bTable[idx++]);
                                    fEntry.Flags = bTable[idx++];
                                    fEntry.Accessrights = bTable[idx++];
                                    fEntry.AppID = bTable[idx++];
                                    fEntry.RecordNr = bTable[idx++];
                                    fEntry.ContainerIndex = bTable[idx++];
                                    fEntry.SecretID = (short)((bTable[idx++] << 8) + bTable[idx++]);
                                    fEntry.Reserved = (bTable[idx++] << 24) + (bTable[idx++] << 16) + (bTable[idx++] << 8) + bTable[idx++];

                                    // Filename and directory name (2x9)
                                    bool nullEnd = false;

                                    // Each name takes exactly 9 bytes: characters are appended
                                    // until the first zero byte, after which nullEnd stays set and
                                    // later bytes are ignored, while idx still moves on by one per
                                    // byte. For example 'a', 'b', 00, 'x' gives "ab".
                                    fEntry.Filename += (nullEnd || (bTable[idx] == 0x00) ? "" : Convert.ToChar(bTable[idx]).ToString());
                                    nullEnd |= (bTable[idx] == 0x00);
                                    idx++;
                                    fEntry.Filename += (nullEnd || (bTable[idx] == 0x00) ? "" : Convert.ToChar(bTable[idx]).ToString());
                                    nullEnd |= (bTable[idx] == 0x00);
                                    idx++;
                                    fEntry.Filename += (nullEnd || (bTable[idx] == 0x00) ? "" : Convert.ToChar(bTable[idx]).ToString());
                                    nullEnd |= (bTable[idx] == 0x00);
                                    idx++;
                                    fEntry.Filename += (nullEnd || (bTable[idx] == 0x00) ? "" : Convert.ToChar(bTable[idx]).ToString());
                                    nullEnd |= (bTable[idx] == 0x00);
                                    idx++;
                                    fEntry.Filename += (nullEnd || (bTable[idx] == 0x00) ? "" : Convert.ToChar(bTable[idx]).ToString());
                                    nullEnd |= (bTable[idx] == 0x00);
                                    idx++;
                                    fEntry.Filename += (nullEnd || (bTable[idx] == 0x00) ? "" : Convert.ToChar(bTable[idx]).ToString());
                                    nullEnd |= (bTable[idx] == 0x00);
                                    idx++;
                                    fEntry.Filename += (nullEnd || (bTable[idx] == 0x00) ? "" : Convert.ToChar(bTable[idx]).ToString());
                                    nullEnd |= (bTable[idx] == 0x00);
                                    idx++;
                                    fEntry.Filename += (nullEnd || (bTable[idx] == 0x00) ? "" : Convert.ToChar(bTable[idx]).ToString());
                                    nullEnd |= (bTable[idx] == 0x00);
                                    idx++;
                                    fEntry.Filename += (nullEnd || (bTable[idx] == 0x00) ? "" : Convert.ToChar(bTable[idx]).ToString());
                                    nullEnd |= (bTable[idx] == 0x00);
                                    idx++;

                                    // nullEnd is cleared so that a short file name does not blank
                                    // the directory name that follows.
                                    nullEnd = false;
                                    fEntry.Dirname += (nullEnd || (bTable[idx] == 0x00) ? "" : Convert.ToChar(bTable[idx]).ToString());
                                    nullEnd |= (bTable[idx] == 0x00);
                                    idx++;
                                    fEntry.Dirname += (nullEnd || (bTable[idx] == 0x00) ? "" : Convert.ToChar(bTable[idx]).ToString());
                                    nullEnd |= (bTable[idx] == 0x00);
                                    idx++;
                                    fEntry.Dirname += (nullEnd || (bTable[idx] == 0x00) ? "" : Convert.ToChar(bTable[idx]).ToString());
                                    nullEnd |= (bTable[idx] == 0x00);
                                    idx++;
                                    fEntry.Dirname += (nullEnd || (bTable[idx] == 0x00) ? "" : Convert.ToChar(bTable[idx]).ToString());
                                    nullEnd |= (bTable[idx] == 0x00);
                                    idx++;
                                    fEntry.Dirname += (nullEnd || (bTable[idx] == 0x00) ? "" : Convert.ToChar(bTable[idx]).ToString());
                                    nullEnd |= (bTable[idx] == 0x00);
                                    idx++;
                                    fEntry.Dirname += (nullEnd || (bTable[idx] == 0x00) ? "" : Convert.ToChar(bTable[idx]).ToString());
                                    nullEnd |= (bTable[idx] == 0x00);
                                    idx++;
                                    fEntry.Dirname += (nullEnd || (bTable[idx] == 0x00) ? "" : Convert.ToChar(bTable[idx]).ToString());
                                    nullEnd |= (bTable[idx] == 0x00);
                                    idx++;
                                    fEntry.Dirname += (nullEnd || (bTable[idx] == 0x00) ? "" : Convert.ToChar(bTable[idx]).ToString());
                                    nullEnd |= (bTable[idx] == 0x00);
                                    idx++;
                                    fEntry.Dirname += (nullEnd || (bTable[idx] == 0x00) ? "" : Convert.ToChar(bTable[idx]).ToString());
                                    nullEnd |= (bTable[idx] == 0x00);
                                    idx++;

                                    // Filter matching directory, use "-ALL_ENTRIES-" for request of all

                                    if ((string.Compare(fEntry.Dirname, sDirectory) == 0) ||
                                        ((sDirectory.Length == 0) && (fEntry.Dirname.Length == 0)) ||
                                        (string.Compare(sDirectory, "-ALL_ENTRIES-")) == 0)
                                    {
                                        // The match uses string.Compare with its default
                                        // case-sensitive, culture-sensitive comparison, so a
                                        // directory name must match exactly in case.
                                        fList.Add(fEntry);
                                    }
                                }
                            }

                            return fList;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                myCard.EndTransaction();
            }

            // Reached when a selection fails, the table is null, or an exception was swallowed
            // above.
            return null;
        }

        /// <summary>
        /// The CMAP data is the file named cmapfile in directory NAME_MSCP; the result is null when
        /// that entry is missing or its record cannot be read.
        /// </summary>
        public static byte[] readCMAPFile(SmartCard myCard)
        {
            return readFile(myCard, NAME_MSCP, "cmapfile");
        }

        /// <summary>
        /// Returns the first entry whose file and directory names both match, or null when the
        /// listing fails or nothing matches; each call reads the whole table from the card again.
        /// </summary>
        private static FileEntry getEntry(SmartCard myCard, string sDirName, string sFileName)
        {
            List<FileEntry> fList = ListFiles(myCard, sDirName);

            if (fList != null)
            {
                foreach (FileEntry fEntry in fList)
                {
                    if ((string.Compare(fEntry.Filename, sFileName) == 0) && (string.Compare(fEntry.Dirname, sDirName) == 0))
                    {
                        return fEntry;
                    }
                }
            }

            return null;
        }

        private static bool deleteEntry(SmartCard myCard, FileEntry f)
        {
            return false;
        }

        /// <summary>
        /// If the name is not found, f is null and updateFile returns false without touching the
        /// card.
        /// </summary>
        public static bool deleteFile(SmartCard myCard, string sDirName, string sFileName)
        {
            FileEntry f = getEntry(myCard, sDirName, sFileName);

            // The entry's record is overwritten with a single zero byte; because &&
            // short-circuits, deleteEntry is called only when this update succeeds.
            bool r = updateFile(myCard, f, new byte[] { 0x00 });
            return r && deleteEntry(myCard, f);
        }

        public static byte[] readFile(SmartCard myCard, string sDirName, string sFileName)
        {
            FileEntry f = getEntry(myCard, sDirName, sFileName);
            return readFile(myCard, f);
        }

        /// <summary>
        /// Returns the record's raw content as the card sends it, or null for a null entry, a
        /// failed selection, a failed read or an exception.
        /// </summary>
        public static byte[] readFile(SmartCard myCard, FileEntry f)
        {
            if (f != null)
            {
                try
                {
                    myCard.BeginTransaction();

                    if (myCard.SelectApplicationbyAppID(AIDCSP).Success)
                    {
                        // The entry's access rights choose the record file: protected when
                        // isSecured, public otherwise.
                        if (myCard.SelectFilebyID(f.isSecured ? TSEC_Protected : TSEC_Public).Success)
                        {
                            CardResponse cR = myCard.readRecord(f.RecordNr);
                            if (cR.Success)
                            {
                                return cR.Response;
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }
                finally
                {
                    myCard.EndTransaction();
                }
            }

            return null;
        }

        public static bool updateFile(SmartCard myCard, string sDirName, string sFileName, byte[] bData)
        {
            FileEntry f = getEntry(myCard, sDirName, sFileName);
            return updateFile(myCard, f, bData);
        }

        /// <summary>
        /// Writes bData over record RecordNr of the card file chosen from isSecured and returns the
        /// card's success flag; false for a null entry or any failure.
        /// </summary>
        public static bool updateFile(SmartCard myCard, FileEntry f, byte[] bData)
        {
            if (f != null)
            {
                try
                {
                    myCard.BeginTransaction();

                    if (myCard.SelectApplicationbyAppID(AIDCSP).Success)
                    {
                        if (myCard.SelectFilebyID(f.isSecured ? TSEC_Protected : TSEC_Public).Success)
                        {
                            return myCard.updateRecord(f.RecordNr, bData).Success;
                        }
                    }
                }
                catch (Exception)
                {

                }
                finally
                {
                    myCard.EndTransaction();
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike the other readers here, this returns an empty list rather than null when the CMAP
        /// file cannot be read.
        /// </summary>
        public static List<CMAPEntry> readCMAPEntries(SmartCard myCard)
        {
            List<CMAPEntry> cmapEntries = new List<CMAPEntry>();
            byte[] cmapfile = tcosVFS.readCMAPFile(myCard);

            if (cmapfile != null)
            {
                int idx = 0;

                // Only whole 86-byte entries are taken; trailing bytes that do not fill one are
                // dropped, so a 200-byte file gives 2 entries and ignores 28 bytes.
                while (idx + 86 <= cmapfile.Length)
                {
                    CMAPEntry cmapEntry;
                    // Each entry gets its own 86-byte copy, independent of the file buffer.
                    cmapEntry.CMAPData = new byte[86];
                    Array.Copy(cmapfile, idx, cmapEntry.CMAPData, 0, 86);
                    idx += 86;

                    cmapEntries.Add(cmapEntry);
                }
            }

            return cmapEntries;
        }

        /// <summary>
        /// Pairs each container record from the system file with the CMAP entry at the same
        /// position and passes that position along; null is returned when the system file cannot be
        /// read or parsing throws.
        /// </summary>
        public static List<MiniDriverContainerInfo> readContainerInfo(SmartCard myCard)
        {
            try
            {
                // readCMAPEntries begins and ends its own card transactions and has finished
                // before this method begins its transaction.
                List<CMAPEntry> cmapEntries = readCMAPEntries(myCard);
                List<MiniDriverContainerInfo> mdcInfo = new List<MiniDriverContainerInfo>();
                CMAPEntry[] ceArr = cmapEntries.ToArray();

                myCard.BeginTransaction();

                if (myCard.SelectApplicationbyAppID(AIDCSP).Success)
                {
                    if (myCard.SelectFilebyID(TSEC_System).Success)
                    {
                        byte[] csp = myCard.readBinaryFile().Response;

                        if (csp != null)
                        {
                            // serializedCardCSPData parses the raw system file bytes; any
                            // exception it throws is caught below and yields null.
                            serializedCardCSPData cspData = new serializedCardCSPData(csp);

                            int idx = 0;
                            foreach (CardContainerInfo cci in cspData.cci)
                            {
                                // Stops once the CMAP entries run out, so the list is as long as
                                // the shorter of the two sources.
                                if (idx >= ceArr.Length)
                                    break;
                                mdcInfo.Add(new MiniDriverContainerInfo(cci, ceArr[idx], idx));
                                idx++;
                            }

                            return mdcInfo;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                myCard.EndTransaction();
            }

            return null;
        }
    }
}
