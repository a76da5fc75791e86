/*
 * Creates application folders and files on a TCOS smart card through libSmartCard SmartCard calls.
 * Each method runs a fixed sequence of select, create, write or append, and activate commands. It
 * returns false at the first failed step and does not undo the steps that already succeeded. Four
 * static ACL objects built from fixed byte tables serve as access conditions. ExtKeyACL is shared
 * by both new application folders and ExtKeyEFSEACL by both EF_SE files. The other two ACLs serve
 * the key file and the data files.
 */
using System;
using System.Windows.Forms;

namespace libInterface
{
    public class AppManager
    {
        static private libSmartCard.Types.ACL ExtKeyACL = new libSmartCard.Types.ACL(new byte[] { 0x84, 0x01, 0xA4, 0x84, 0x01, 0xE0, 0x84, 0x01, 0xA2, 0x90, 0x00, 0x84, 0x01, 0xE4, 0xA4, 0x06, 0x95, 0x01, 0x08, 0x83, 0x01, 0x00 });
        static private libSmartCard.Types.ACL ExtKeyEFSEACL = new libSmartCard.Types.ACL(new byte[] { 0x84, 0x01, 0xB2, 0x84, 0x01, 0xB3, 0x90, 0x00, 0x84, 0x01, 0xE4, 0xA4, 0x06, 0x95, 0x01, 0x08, 0x83, 0x01, 0x00 });
        static private libSmartCard.Types.ACL ExtKeyEFKEYDACL = new libSmartCard.Types.ACL(new byte[] { 0x84, 0x01, 0xB2, 0x84, 0x01, 0xB3, 0x84, 0x01, 0xA2, 0x90, 0x00, 0x84, 0x01, 0xE2, 0x84, 0x01, 0xDC, 0x84, 0x01, 0xE4, 0xA4, 0x06, 0x95, 0x01, 0x08, 0x83, 0x01, 0x00 });
        static private libSmartCard.Types.ACL P11DataACL = new libSmartCard.Types.ACL(new byte[] { 0x84, 0x01, 0xB0, 0x84, 0x01, 0xB1, 0x84, 0x01, 0xD6, 0x84, 0x01, 0xD7, 0x84, 0x01, 0xE4, 0xA4, 0x06, 0x95, 0x01, 0x08, 0x83, 0x01, 0x00 });

        /// <summary>
        /// Builds a data file sized to Data, with P11DataACL, then selects it, writes Data and
        /// activates it; true only when all four card calls succeed.
        /// </summary>
        public static bool createDataFile(libSmartCard.SmartCard myCard, UInt16 FileID, Byte[] Data)
        {
            // Data.Length is narrowed to short, so the data must fit in 32767 bytes.
            libSmartCard.Types.FCP_TCOS3 newfile = new libSmartCard.Types.FCP_TCOS3(
                    (short)Data.Length,
                    FileID,
                    0x00,
                    libSmartCard.Types.LifeCycleStatus.IinitialisationState,
                    libSmartCard.Types.InternalFileType.DataFile,
                    false,
                    false,
                    P11DataACL);
            if (!myCard.createFile(newfile).Success)
            {
                return false;
            }
            // writeBinaryFile and activateFile take no file argument, so the new file has to be
            // selected by its ID before they run.
            if (!myCard.SelectFilebyID((Int16)FileID).Success)
            {
                return false;
            }
            if (!myCard.writeBinaryFile(Data).Success)
            {
                return false;
            }
            if (!myCard.activateFile().Success)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds the External application: it requires a TCOS card of major version 3 or higher that
        /// already has the NetKey application and does not yet have the External one.
        /// </summary>
        static public bool generateExternalKey(libSmartCard.SmartCard myCard)
        {
            if (myCard == null)
            {
                return false;
            }
            if (!myCard.TCOS)
            {
                return false;
            }
            // Version 3 is required here, while generateP11Data accepts version 2.
            if (myCard.getMajorVersion() < 3)
            {
                return false;
            }

            if (!myCard.SelectApplicationbyAppID(libSmartCard.AppIDs.NetKey).Success)
            {
                return false;
            }

            // A successful select means External already exists; this returns false rather than
            // true, unlike the PKCS11Data check in generateP11Data.
            if (myCard.SelectApplicationbyAppID(libSmartCard.AppIDs.External).Success)
            {
                return false;
            }

            // The earlier application selects change the card's current selection, so the master
            // file is selected again before the folder is created.
            if (!myCard.SelectMF().Success)
            {
                return false;
            }

            // The folder takes the External application ID as bytes from its hex string, file ID
            // 0x4101, and is created already activated.
            libSmartCard.Types.FCP_TCOS3 newDF = new libSmartCard.Types.FCP_TCOS3(libSmartCard.SBConvert.HexStringToByte(libSmartCard.AppIDs.External), 0x4101, libSmartCard.Types.LifeCycleStatus.OperationalActivated, ExtKeyACL);

            if (!myCard.createFile(newDF).Success)
            {
                return false;
            }
            // Selecting by application ID both enters the new folder and confirms that the ID
            // written into newDF is found.
            if (!myCard.SelectApplicationbyAppID(libSmartCard.AppIDs.External).Success)
            {
                return false;
            }
            // The EF_SE file is created in initialisation state so that its record can be appended
            // before activateFile runs.
            libSmartCard.Types.FCP_TCOS3 newEFSE = new libSmartCard.Types.FCP_TCOS3(128, 0x5345, 64, 0x02, 0x00, libSmartCard.Types.FileDescriptor.LinearVariable, libSmartCard.Types.LifeCycleStatus.IinitialisationState, libSmartCard.Types.InternalFileType.EF_SE, false, false, ExtKeyEFSEACL);
            if (!myCard.createFile(newEFSE).Success)
            {
                return false;
            }
            // appendRecord and activateFile act on the selected file, so the EF_SE file is
            // selected by its ID 0x5345 first.
            if (!myCard.SelectFilebyID(0x5345).Success)
            {
                return false;
            }
            // One fixed record is written while the file is still in initialisation state.
            if (!myCard.appendRecord(new byte[] { 0x7B, 0x0E, 0x80, 0x01, 0x01, 0x8A, 0x01, 0x05, 0xA4, 0x06, 0x95, 0x01, 0x08, 0x83, 0x01, 0x00 }).Success)
            {
                return false;
            }
            if (!myCard.activateFile().Success)
            {
                return false;
            }
            // The key file is created already activated and left without records, so it needs no
            // select or activate step.
            libSmartCard.Types.FCP_TCOS3 newEF = new libSmartCard.Types.FCP_TCOS3(592, 0x5183, 128, 0x03, 0x00, libSmartCard.Types.FileDescriptor.LinearVariable, libSmartCard.Types.LifeCycleStatus.OperationalActivated, libSmartCard.Types.InternalFileType.EF_KeyD, false, false, ExtKeyEFKEYDACL);
            if (!myCard.createFile(newEF).Success)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds the PKCS11Data application on a TCOS card of major version 2 or higher. It repeats
        /// the folder and EF_SE steps of generateExternalKey with folder ID 0xDF44 and creates no
        /// key file.
        /// </summary>
        static public bool generateP11Data(libSmartCard.SmartCard myCard)
        {
            if (myCard == null)
            {
                return false;
            }
            if (!myCard.TCOS)
            {
                return false;
            }
            if (myCard.getMajorVersion() < 2)
            {
                return false;
            }

            // An existing application counts as success, so calling this again on a prepared card
            // changes nothing and returns true.
            if (myCard.SelectApplicationbyAppID(libSmartCard.AppIDs.PKCS11Data).Success)
            {
                /* Allready there nothing to do */
                return true;
            }

            if (!myCard.SelectMF().Success)
            {
                return false;
            }

            // The folder reuses ExtKeyACL, the same access conditions as the External folder.
            libSmartCard.Types.FCP_TCOS3 newDF = new libSmartCard.Types.FCP_TCOS3(libSmartCard.SBConvert.HexStringToByte(libSmartCard.AppIDs.PKCS11Data), 0xDF44, libSmartCard.Types.LifeCycleStatus.OperationalActivated, ExtKeyACL);

            if (!myCard.createFile(newDF).Success)
            {
                return false;
            }

            if (!myCard.SelectApplicationbyAppID(libSmartCard.AppIDs.PKCS11Data).Success)
            {
                return false;
            }
            libSmartCard.Types.FCP_TCOS3 newEFSE = new libSmartCard.Types.FCP_TCOS3(128, 0x5345, 64, 0x02, 0x00, libSmartCard.Types.FileDescriptor.LinearVariable, libSmartCard.Types.LifeCycleStatus.IinitialisationState, libSmartCard.Types.InternalFileType.EF_SE, false, false, ExtKeyEFSEACL);
            if (!myCard.createFile(newEFSE).Success)
            {
                return false;
            }
            if (!myCard.SelectFilebyID(0x5345).Success)
            {
                return false;
            }
            // This is the same fixed record that generateExternalKey writes into its EF_SE file.
            if (!myCard.appendRecord(new byte[] { 0x7B, 0x0E, 0x80, 0x01, 0x01, 0x8A, 0x01, 0x05, 0xA4, 0x06, 0x95, 0x01, 0x08, 0x83, 0x01, 0x00 }).Success)
            {
                return false;
            }
            if (!myCard.activateFile().Success)
            {
                return false;
            }
            return true;
        }
    }
}
