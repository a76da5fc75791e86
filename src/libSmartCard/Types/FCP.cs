/*
 * Models an FCP TLV for a smart-card file or directory, either parsed from card bytes or generated
 * from creation parameters. The abstract FCP class turns the subclass's raw readings (file ID,
 * AID, short EF, type, life cycle, descriptor flags, sizes and access rules) into strings and
 * descriptions. FCP_TCOS2 decides where those values sit in the TLV and how a new file or
 * directory TLV is built. Generation runs from the base constructors through the abstract
 * generateFileFCP and generateDirectoryFCP, and every reading goes through the shared myTLV field.
 */
using System;
using libPCSC;
using System.IO;
using System.Runtime.InteropServices;

namespace libSmartCard.Types
{
    [ComVisible(true)]
    public abstract class FCP
    {
        /// <summary>
        /// Holds the whole FCP TLV that all readings use. The parameterless constructor leaves it
        /// null until DATA is assigned.
        /// </summary>
        protected TLVObject myTLV;

        public FCP()
        {

        }
        public FCP(byte[] bData)
        {
            myTLV = new TLVObject(bData);
        }

        /// <summary>
        /// Creating a transparent file passes a record length and count of zero to generateFileFCP.
        /// The generate methods are virtual calls made from the base constructor, so they run
        /// before any subclass constructor body and may rely only on their parameters, as
        /// FCP_TCOS2's methods do.
        /// </summary>
        public FCP(Int16 FileSize, UInt16 FileID, byte ShortEF, LifeCycleStatus LifeCycle, InternalFileType FileType, bool KeyData, bool PasswordData, ACL AcccessRules)
        {
            myTLV = new TLVObject(generateFileFCP(FileSize, FileID, 0, 0, ShortEF, FileDescriptor.Transparent, LifeCycle, FileType, KeyData, PasswordData, AcccessRules));
        }
        public FCP(Int16 FileSize, UInt16 FileID, Int16 RecordLength, byte RecordCount, byte ShortEF, FileDescriptor Descriptor, LifeCycleStatus LifeCycle, InternalFileType FileType, bool KeyData, bool PasswordData, ACL AcccessRules)
        {
            myTLV = new TLVObject(generateFileFCP(FileSize, FileID, RecordLength, RecordCount, ShortEF, Descriptor, LifeCycle, FileType, KeyData, PasswordData, AcccessRules));
        }
        public FCP(byte[] DirectoryName, UInt16 FileID, LifeCycleStatus LifeCycle, ACL AcccessRules)
        {
            myTLV = new TLVObject(generateDirectoryFCP(DirectoryName, FileID, LifeCycle, AcccessRules));
        }
        /// <summary>
        /// Returns the whole TLV, including tag and length. Setting null clears myTLV; any other
        /// value is parsed again.
        /// </summary>
        public byte[] DATA
        {
            get
            {
                return myTLV.TLV;
            }
            set
            {
                if (value == null) myTLV = null;
                else
                    myTLV = new TLVObject(value);
            }
        }
        /// <summary>
        /// Returns an empty string when the subclass finds no file ID; otherwise HelperClass
        /// formats the ID bytes as hex text.
        /// </summary>
        public String FileIDAsString
        {
            get
            {
                byte[] id = this.FileID;
                if (id == null) return "";
                else
                    return HelperClass.HexValuesToHexString(id);
            }
        }
        /// <summary>
        /// HelperClass turns the ID bytes into an integer, which is then cast to 16 bits. No ID
        /// gives 0.
        /// </summary>
        public UInt16 FileIDAsShort
        {
            get
            {
                byte[] id = this.FileID;
                if (id == null) return 0;
                return (UInt16)HelperClass.BytesToInt(id);
            }
        }

        public String AIDAsString
        {
            get
            {
                byte[] id = this.AID;
                if (id == null) return "";
                else
                    return HelperClass.HexValuesToHexString(id);
            }
        }
        public abstract byte[] FileID
        {
            get;
        }
        public abstract byte[] AID
        {
            get;
        }
        public abstract byte ShortEF
        {
            get;
        }
        public abstract InternalFileType FileType
        {
            get;
        }
        public abstract LifeCycleStatus LifeCycle
        {
            get;
        }
        /// <summary>
        /// A short EF of 00 is treated as absent and shown as an empty string.
        /// </summary>
        public String ShortEFAsString
        {
            get
            {
                if (ShortEF == 0x00) return "";
                else
                    return HelperClass.HexValuesToHexString(new byte[] { ShortEF });
            }
        }

        /// <summary>
        /// Directories are reported as Directory before FileType is consulted. For FCP_TCOS2, a
        /// directory's one-byte 85 would otherwise read as a data file.
        /// </summary>
        public String FileTypeAsString
        {
            get
            {
                if (isDirectory)
                    return "Directory";
                return FCP.getFileTypeDescription(FileType);
            }
        }
        public String LifeCycleAsString
        {
            get
            {
                return FCP.getLifeCycleDescription(LifeCycle);
            }
        }

        /// <summary>
        /// Looks up a status by its description. It walks the integer values from
        /// LifeCycleStatus.Unknown up to, but not including, 12, compares each value's description,
        /// and returns Unknown when none matches.
        /// </summary>
        public static LifeCycleStatus getLifeCycleByDescription(String attr)
        {
            for (LifeCycleStatus i = LifeCycleStatus.Unknown; (int)i < 12; i = (LifeCycleStatus)((int)i + 1))
            {
                if (FCP.getLifeCycleDescription(i) == attr)
                    return i;
            }
            return LifeCycleStatus.Unknown;
        }
        /// <summary>
        /// Both description helpers read the enum value's descriptive attribute through
        /// HelperClass.GetAttrDesc.
        /// </summary>
        public static String getLifeCycleDescription(LifeCycleStatus lc)
        {
            return HelperClass.GetAttrDesc<LifeCycleStatus>(lc);
        }
        public static String getFileTypeDescription(InternalFileType lc)
        {
            return HelperClass.GetAttrDesc<InternalFileType>(lc);
        }
        public abstract bool isPasswordFile
        {
            get;
        }
        public abstract bool isKeyFile
        {
            get;
        }
        public abstract bool isDirectory
        {
            get;
        }
        public abstract bool isFile
        {
            get;
        }
        public abstract bool isBinaryFile
        {
            get;
        }
        public abstract bool isRecord
        {
            get;
        }
        /// <summary>
        /// The checks run binary, then record, then directory, so a one-byte descriptor with the
        /// low bit set reports Transparent. A descriptor that matches none of them gives an empty
        /// string.
        /// </summary>
        public String TypeAsString
        {
            get
            {
                if (isBinaryFile)
                    return "Transparent";
                if (isRecord)
                    return "Record";
                if (isDirectory)
                    return "Directory";
                return "";
            }
        }
        public abstract int Descriptor
        {
            get;
        }
        public abstract AccessRuleObject AccessRules
        {
            get;
        }
        public abstract int FileSize { get; }
        public abstract int RecordCount { get; }
        public abstract int RecordSize { get; }

        /// <summary>
        /// Subclasses build the complete FCP bytes, including tag 62, which the constructors then
        /// parse.
        /// </summary>
        public abstract byte[] generateFileFCP(Int16 FileSize, UInt16 FileID, Int16 RecordLength, byte RecordCount, byte ShortEF, FileDescriptor Descriptor, LifeCycleStatus LifeCycle, InternalFileType FileType, bool KeyData, bool PasswordData, ACL AcccessRules);
        public abstract byte[] generateDirectoryFCP(byte[] DirectoryName, UInt16 FileID, LifeCycleStatus LifeCycle, ACL AcccessRules);

        public static ACL generateACL()
        {
            return null;
        }
    }
    /// <summary>
    /// Reads and builds FCPs in the TCOS2 layout: 81 size, 82 descriptor, 83 file ID, 84 AID, 85
    /// type and 86 access rules, all inside tag 62. It keeps no state beyond myTLV and reports no
    /// short EF or life cycle.
    /// </summary>
    [ComVisible(true)]
    public class FCP_TCOS2 : FCP
    {
        public FCP_TCOS2()
        {
        }
        public FCP_TCOS2(byte[] bData) : base(bData)
        {
        }
        public FCP_TCOS2(Int16 FileSize, UInt16 FileID, byte ShortEF, LifeCycleStatus LifeCycle, InternalFileType FileType, bool KeyData, bool PasswordData, ACL AcccessRules)
            : base(FileSize, FileID, ShortEF, LifeCycle, FileType, KeyData, PasswordData, AcccessRules)
        {
        }
        public FCP_TCOS2(Int16 FileSize, UInt16 FileID, Int16 RecordLength, byte RecordCount, byte ShortEF, FileDescriptor Descriptor, LifeCycleStatus LifeCycle, InternalFileType FileType, bool KeyData, bool PasswordData, ACL AcccessRules)
            : base(FileSize, FileID, RecordLength, RecordCount, ShortEF, Descriptor, LifeCycle, FileType, KeyData, PasswordData, AcccessRules)
        {
        }
        public FCP_TCOS2(byte[] DirectoryName, UInt16 FileID, LifeCycleStatus LifeCycle, ACL AcccessRules)
            : base(DirectoryName, FileID, LifeCycle, AcccessRules)
        {
        }
        /// <summary>
        /// Returns the raw 83 value, or null when it is absent. FileIDAsString and FileIDAsShort
        /// depend on that null.
        /// </summary>
        public override byte[] FileID
        {
            get
            {
                TLVObject id = myTLV.getSubObject(0x83);
                if (id != null)
                    return id.Value;
                return null;
            }
        }

        public override byte[] AID
        {
            get
            {
                TLVObject id = myTLV.getSubObject(0x84);
                if (id != null)
                    return id.Value;
                return null;
            }
        }
        /// <summary>
        /// Fixed at 00, so ShortEFAsString is always empty for TCOS2.
        /// </summary>
        public override byte ShortEF
        {
            get
            {
                return 0x00;
            }
        }
        public override InternalFileType FileType
        {
            get
            {
                TLVObject fileType = myTLV.getSubObject(0x85);
                if (fileType != null && fileType.Value != null && fileType.Value.Length > 1)
                {
                    byte[] fileTypeData = fileType.Value;
                    // The file type is in the low nibble of the second 85 byte; an 85 with one
                    // byte, as in a directory, counts as a data file like the password and key
                    // checks do.
                    return (InternalFileType)(fileTypeData[1] & 0x0F);
                }
                return InternalFileType.DataFile;
            }
        }
        /// <summary>
        /// Fixed at Unknown, whatever value was passed at creation.
        /// </summary>
        public override LifeCycleStatus LifeCycle
        {
            get
            {
                return LifeCycleStatus.Unknown;
            }
        }

        /// <summary>
        /// Bit 80 of the second 85 byte marks a password file. A one-byte 85 never does.
        /// </summary>
        public override bool isPasswordFile
        {
            get
            {
                TLVObject ftype = myTLV.getSubObject(0x85);
                if (ftype != null)
                {
                    byte[] fileType = ftype.Value;
                    if (fileType.Length <= 1) return false;
                    return ((int)(fileType[1] & 0x80)) != 0;
                }

                return false;
            }
        }
        public override bool isKeyFile
        {
            get
            {
                TLVObject ftype = myTLV.getSubObject(0x85);
                if (ftype != null)
                {
                    byte[] fileType = ftype.Value;
                    if (fileType.Length <= 1) return false;
                    // Bit 40 of the second 85 byte marks a key file.
                    return ((int)(fileType[1] & 0x40)) != 0;
                }
                return false;
            }
        }

        /// <summary>
        /// The first two value bytes form a big-endian size; for example, 01 2C gives 300. A
        /// missing 81 gives 0.
        /// </summary>
        public override int FileSize
        {
            get
            {
                TLVObject
                    size = myTLV.getSubObject(0x81);
                if (size == null) return 0;
                byte[] sizeData = size.Value;
                if (sizeData == null) return 0;
                return (int)(sizeData[0] << 8) + sizeData[1];
            }
        }
        /// <summary>
        /// Only a one-byte descriptor of exactly 38, as written by generateDirectoryFCP, counts as
        /// a directory. isFile is the negation of this check, so an FCP without an 82 counts as a
        /// file.
        /// </summary>
        public override bool isDirectory
        {
            get
            {
                TLVObject Descriptor = myTLV.getSubObject(0x82);
                if (Descriptor == null)
                    return false;
                byte[] DescriptorValue = Descriptor.Value;
                if (DescriptorValue == null)
                    return false;
                if ((DescriptorValue.Length == 1) && (DescriptorValue[0] == 0x38))
                    return true;
                return false;

            }
        }
        public override bool isFile
        {
            get
            {
                return !this.isDirectory;
            }
        }
        /// <summary>
        /// A one-byte descriptor with its low bit set is transparent. The directory value 38 has
        /// that bit clear, so a directory never counts as transparent.
        /// </summary>
        public override bool isBinaryFile
        {
            get
            {
                TLVObject Descriptor = myTLV.getSubObject(0x82);
                if (Descriptor == null)
                    return false;
                byte[] DescriptorValue = Descriptor.Value;
                if (DescriptorValue == null)
                    return false;
                if ((DescriptorValue.Length == 1) && ((DescriptorValue[0] & 0x01) != 0))
                    return true;
                return false;
            }

        }
        /// <summary>
        /// Any three-byte descriptor counts as record-based. This matches the descriptor, 41,
        /// record-length form that generateFileFCP writes for non-transparent files.
        /// </summary>
        public override bool isRecord
        {
            get
            {
                TLVObject Descriptor = myTLV.getSubObject(0x82);
                if (Descriptor == null)
                    return false;
                byte[] DescriptorValue = Descriptor.Value;
                if (DescriptorValue == null)
                    return false;
                if (DescriptorValue.Length == 3)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Wraps the 86 object in an AccessRuleObject. That constructor builds rule bundles only
        /// from an AB tag, but the raw bytes remain available through DATA.
        /// </summary>
        public override AccessRuleObject AccessRules
        {
            get
            {
                TLVObject AceTCOS = myTLV.getSubObject(0x86);
                if (AceTCOS != null)
                    return new AccessRuleObject(AceTCOS);
                return null;
            }
        }
        /// <summary>
        /// Returns the first descriptor byte, or 0 when the 82 is missing.
        /// </summary>
        public override int Descriptor
        {
            get
            {
                TLVObject desc = myTLV.getSubObject(0x82);
                if (desc == null) return 0;
                byte[] descData = desc.Value;
                if (descData == null) return 0;
                return descData[0];
            }
        }

        /// <summary>
        /// Derived by integer division; for example, a size of 300 with 30-byte records gives 10.
        /// Non-record files give 0.
        /// </summary>
        public override int RecordCount
        {
            get
            {
                if (!this.isRecord)
                    return 0;
                return this.FileSize / this.RecordSize;
            }
        }
        /// <summary>
        /// Returns the third byte of a three-byte descriptor, which is the record length written by
        /// generateFileFCP. Other descriptors give 0.
        /// </summary>
        public override int RecordSize
        {
            get
            {
                TLVObject desc = myTLV.getSubObject(0x82);
                if (desc == null) return 0;
                byte[] descData = desc.Value;
                if (descData == null) return 0;
                if (descData.Length != 3) return 0;
                return descData[2];
            }
        }

        public override byte[] generateFileFCP(Int16 FileSize, UInt16 FileID, Int16 RecordLength, byte RecordCount, byte ShortEF, FileDescriptor Descriptor, LifeCycleStatus LifeCycle, InternalFileType FileType, bool KeyData, bool PasswordData, ACL AcccessRules)
        {
            // Short EF, life cycle, key and password flags are taken but not written; the type is
            // fixed at 01 00. A record file gets descriptor, 41 and its record length; the record
            // count follows from the size.
            byte[] fileSize = TLVObject.generateTLVObject((byte)0x81, FileSize);
            //2nd generate the FileDescripor Byte
            byte[] fileDesc = Descriptor == FileDescriptor.Transparent ? TLVObject.generateTLVObject((byte)0x82, (byte)Descriptor)
                : TLVObject.generateTLVObject((byte)0x82, new byte[] { (byte)Descriptor, 0x41, (byte)RecordLength });
            //3rd generate the FileID Byte
            byte[] fileID = TLVObject.generateTLVObject((byte)0x83, FileID);
            //4th generate the type field
            byte[] fileType = TLVObject.generateTLVObject((byte)0x85, new byte[] { 0x01, 0x00 });

            //generate the whole FCP Header
            byte[] fcp = TLVObject.ConcateByte(
                    fileSize,
                    fileDesc,
                    fileID,
                    fileType);

            //5th append the ACLs
            if ((AcccessRules != null) && (AcccessRules.myBytes != null))
            {
                // The ACL bytes are appended as they are, not through ACL.getBytes, so the table
                // must already be a complete TLV, such as the 86-headed TCOS2 tables.
                fcp = TLVObject.ConcateByte(fcp,
                    AcccessRules.myBytes
                    );
            }
            // Wrapping in tag 62 produces the outer TLV that the FCP constructor parses and that
            // the readers search with getSubObject.
            return TLVObject.generateTLVObject((byte)0x62, fcp);
        }
        public override byte[] generateDirectoryFCP(byte[] DirectoryName, UInt16 FileID, LifeCycleStatus LifeCycle, ACL AcccessRules)
        {
            // Descriptor 38 is the value that isDirectory tests for.
            byte[] directoryType = TLVObject.generateTLVObject((byte)0x82, (byte)0x38);
            byte[] fileID = TLVObject.generateTLVObject((byte)0x83, FileID);
            // The directory name is stored under 84 and read back by the AID property.
            byte[] aID = TLVObject.generateTLVObject((byte)0x84, DirectoryName);
            // A one-byte 85 makes FileType read as DataFile and makes the key and password checks
            // return false.
            byte[] FileType = TLVObject.generateTLVObject((byte)0x85, (byte)0x01);
            // TCOS2 rules carry their own 86 header.
            byte[] AccessControl = AcccessRules.myBytes;
            // AcccessRules must not be null here, because its myBytes is read without the null
            // check that generateFileFCP makes.
            byte[] DirectoryData = TLVObject.ConcateByte(
                directoryType,
                fileID,
                aID,
                FileType,

                AccessControl);
            return TLVObject.generateTLVObject((byte)0x62, DirectoryData);

        }
    }
}
