/*
 * Reads and builds TCOS3 file control parameter (FCP) templates. The properties read their values
 * from sub-objects of the inherited parsed TLV myTLV: 0x80 size, 0x82 descriptor, 0x85 type, 0x88
 * short EF, 0x8A life cycle and 0xAB access rules. A missing tag yields a default such as 0,
 * false, null or Unknown rather than an exception. The two generator methods work in reverse,
 * joining the same tags in a fixed order and wrapping them in an outer 0x62 template. The record
 * properties read back the byte positions that generateFileFCP writes. Every constructor hands its
 * arguments to FCP_TCOS2 unchanged.
 */
using System;
using libPCSC;

namespace libSmartCard.Types
{
    [System.Runtime.InteropServices.ComVisible(true)]
	public class FCP_TCOS3 : FCP_TCOS2
    {
        #region Constructors

        public FCP_TCOS3()
            : base()
        {
        }
        public FCP_TCOS3(byte[] bData)
            : base(bData)
        {
        }

        public FCP_TCOS3(Int16 FileSize, UInt16 FileID, byte ShortEF, LifeCycleStatus LifeCycle, InternalFileType FileType, bool KeyData, bool PasswordData, ACL AcccessRules)
            : base(FileSize, FileID, ShortEF, LifeCycle, FileType, KeyData, PasswordData, AcccessRules)
        {

        }

        public FCP_TCOS3(Int16 FileSize, UInt16 FileID, Int16 RecordLength, byte RecordCount, byte ShortEF, FileDescriptor Descriptor, LifeCycleStatus LifeCycle, InternalFileType FileType, bool KeyData, bool PasswordData, ACL AcccessRules)
            : base(FileSize, FileID, RecordLength, RecordCount,  ShortEF, Descriptor, LifeCycle, FileType, KeyData, PasswordData, AcccessRules)
        {
        }
        public FCP_TCOS3(byte[] DirectoryName, UInt16 FileID, LifeCycleStatus LifeCycle, ACL AcccessRules)
            : base(DirectoryName, FileID, LifeCycle, AcccessRules)
        {
        }
        #endregion

        #region Properties
            /// <summary>
            /// Returns the first byte of the 0x88 value; a missing tag or a null value gives 0x00.
            /// </summary>
            public override byte ShortEF
            {
                get
                {
                    TLVObject myTLV2 = myTLV.getSubObject(0x88);

                    if (myTLV2 != null)
                    {
                        if (myTLV2.Value != null)
                            return myTLV2.Value[0];
                        else
                            return 0x00;
                    }
                    else return 0x00;
                }
            }
            /// <summary>
            /// Only the first byte of the 0x85 value is cast to the enum, so the 0x40 or 0x80
            /// second byte that generateFileFCP adds for key or password data is ignored. A missing
            /// tag counts as DataFile.
            /// </summary>
            public override InternalFileType FileType
            {
                get
                {
                    TLVObject myTLV2 = myTLV.getSubObject(0x85);
                    if (myTLV2 != null)
                    {
                        byte[] bDATA = myTLV2.Value;
                        return (InternalFileType)bDATA[0];
                    }
                    else
                        return InternalFileType.DataFile;
                }
            }

            /// <summary>
            /// The first byte of the 0x8A value is cast to LifeCycleStatus; a missing tag gives
            /// Unknown.
            /// </summary>
            public override LifeCycleStatus LifeCycle
            {
                get
                {
                    TLVObject myTLV2 = myTLV.getSubObject(0x8A);

                    if (myTLV2 != null)
                    {
                        byte[] bDATA = myTLV2.Value;
                        return (LifeCycleStatus)bDATA[0];
                    }
                    else
                        return LifeCycleStatus.Unknown;
                }
            }

            /// <summary>
            /// The size is read big-endian from the first two value bytes, so 01 00 gives 256. A
            /// missing tag or null value gives 0.
            /// </summary>
            public override int FileSize
            {
                get
                {
                    TLVObject myTLV2 = myTLV.getSubObject(0x80);

                    if (myTLV2 == null)
                        return 0;

                    byte[] bDATA = myTLV2.Value;
                    if (bDATA == null)
                        return 0;

                    return (bDATA[0] << 8) + bDATA[1];
                }
            }

            /// <summary>
            /// Only a one-byte descriptor equal to 0x38 or 0x78 counts as a directory.
            /// generateDirectoryFCP writes 0x38, while a transparent file's descriptor 0x01 and a
            /// five-byte record descriptor both give false.
            /// </summary>
            public override bool isDirectory
            {
                get
                {
                    TLVObject myTLV2 = myTLV.getSubObject(0x82);
                    if (myTLV2 == null)
                        return false;

                    byte[] bDATA = myTLV2.Value;
                    if (bDATA == null)
                        return false;

                    if (bDATA.Length == 1)
                    {
                        if (bDATA[0] == 0x38 || bDATA[0] == 0x78)
                            return true;
                        else
                            return false;
                    }
                    else
                        return false;
                }
            }

            /// <summary>
            /// Anything that is not a directory counts as a file, including an FCP with no 0x82 tag
            /// at all.
            /// </summary>
            public override bool isFile
            {
                get
                {
                    return !this.isDirectory;
                }
            }

            /// <summary>
            /// A transparent descriptor and a missing descriptor both count as binary, because
            /// neither is a five-byte record descriptor.
            /// </summary>
            public override bool isBinaryFile
            {
                get
                {
                    return (isFile && !isRecord);
                }
            }

            /// <summary>
            /// Record files are recognised only by a descriptor value of exactly five bytes, the
            /// layout generateFileFCP writes for every non-transparent descriptor.
            /// </summary>
            public override bool isRecord
            {
                get
                {
                    TLVObject myTLV2 = myTLV.getSubObject(0x82);
                    if (myTLV2 == null)
                        return false;

                    byte[] bDATA = myTLV2.Value;
                    if (bDATA == null)
                        return false;

                    if (bDATA.Length == 5)
                        return true;
                    else
                        return false;
                }
            }

            /// <summary>
            /// Wraps the whole 0xAB sub-object in an AccessRuleObject, or returns null when the tag
            /// is absent.
            /// </summary>
            public override AccessRuleObject AccessRules
            {
                get
                {
                    TLVObject myTLV2 = myTLV.getSubObject(0xAB);

                    if (myTLV2 != null)
                    {
                        return new AccessRuleObject(myTLV2);
                    }
                    else
                        return null;
                }
            }

            /// <summary>
            /// The count is the fifth descriptor byte, so it ranges from 0 to 255. Any descriptor
            /// that is not five bytes long gives 0.
            /// </summary>
            public override int RecordCount
            {
                get
                {
                    TLVObject myTLV2 = myTLV.getSubObject(0x82);
                    if (myTLV2 == null)
                        return 0;

                    byte[] bDATA = myTLV2.Value;
                    if (bDATA == null)
                        return 0;

                    if (bDATA.Length != 5)
                        return 0;

                    return bDATA[4];
                }
            }

            /// <summary>
            /// The size is read big-endian from descriptor bytes 2 and 3. For example, the value
            /// {d, 0x41, 0x00, 0x80, 0x0A} gives RecordSize 128 and RecordCount 10.
            /// </summary>
            public override int RecordSize
            {
                get
                {
                    TLVObject myTLV2 = myTLV.getSubObject(0x82);
                    if (myTLV2 == null)
                        return 0;

                    byte[] bDATA = myTLV2.Value;
                    if (bDATA == null)
                        return 0;

                    if (bDATA.Length != 5)
                       return 0;

                    return (bDATA[2] << 8) + bDATA[3];
                }
            }
        #endregion

        #region FCP Generator

            public override byte[] generateFileFCP(Int16 FileSize, UInt16 FileID, Int16 RecordLength, byte RecordCount, byte ShortEF, FileDescriptor Descriptor, LifeCycleStatus LifeCycle, InternalFileType FileType, bool KeyData, bool PasswordData, ACL AcccessRules)
            {
                byte[] myFCP;

                byte[] myFileSize = TLVObject.generateTLVObject(0x80, FileSize);

                byte[] myDescriptor;
                // A transparent file gets the one-byte descriptor 0x01. Any other descriptor gets
                // five bytes: the descriptor, 0x41, the record length high then low, and the
                // record count.
                if (Descriptor == FileDescriptor.Transparent)
                    myDescriptor = TLVObject.generateTLVObject(0x82, (byte)0x01);
                else
                {
                    byte[] temp = new byte[5];
                    temp[0] = (byte)Descriptor;
                    temp[1] = 0x41;
                    temp[2] = HelperClass.HiByte(RecordLength);
                    temp[3] = HelperClass.LoByte(RecordLength);
                    temp[4] = RecordCount;
                    myDescriptor = TLVObject.generateTLVObject(0x82, temp);
                }

                byte[] myFileID = TLVObject.generateTLVObject(0x83, FileID);

                byte[] myType;
                // KeyData wins over PasswordData and appends 0x40 after the type byte;
                // PasswordData alone appends 0x80; with neither flag the type is a single byte.
                if (KeyData)
                    myType = TLVObject.generateTLVObject(0x85, (byte)FileType, (byte)0x40);
                else
                    if (PasswordData)
                        myType = TLVObject.generateTLVObject(0x85, (byte)FileType, (byte)0x80);
                    else
                        myType = TLVObject.generateTLVObject(0x85, (byte)FileType);

                byte[] myShortEF;
                // A short EF of zero is still written, as tag 0x88 with length zero, instead of
                // being left out.
                if (ShortEF == 0x00)
                {
                    myShortEF = new byte[2]; // TLV container 0x88...
                    myShortEF[0] = 0x88;
                    myShortEF[1] = 0x00;
                }
                else
                    myShortEF = TLVObject.generateTLVObject(0x88, ShortEF);

                byte[] myLifecycle = null;
                // With LifeCycle Unknown no 0x8A object is built, and null is passed in its place.
                if (LifeCycle != LifeCycleStatus.Unknown)
                    myLifecycle = TLVObject.generateTLVObject(0x8A, (byte)LifeCycle);

                // The order of the objects is 0x80, 0x82, 0x83, 0x85, 0x88, 0x8A, followed by the
                // access rules.
                byte[] FCP = TLVObject.ConcateByte(myFileSize, myDescriptor, myFileID, myType, myShortEF, myLifecycle);

                // The access-rule bytes are appended as they come, so getBytes must return an
                // already encoded object; a null ACL or null bytes add nothing.
                if (AcccessRules != null)
                {
                    byte[] temp = AcccessRules.getBytes();
                    if (temp != null)
                        FCP = TLVObject.ConcateByte(FCP, temp);
                }

                // All parts are wrapped in the outer FCP template, tag 0x62.
                myFCP = TLVObject.generateTLVObject(0x62, FCP);
                return myFCP;
            }

            /// <summary>
            /// A directory FCP has no 0x80 size object, so FileSize reads 0 for it. Its 0x8A life
            /// cycle is always written, even when it is Unknown. The 0x38 descriptor makes
            /// isDirectory true when the template is parsed back.
            /// </summary>
            public override byte[] generateDirectoryFCP(byte[] DirectoryName, UInt16 FileID, LifeCycleStatus LifeCycle, ACL AcccessRules)
            {
                byte[] myFileID = TLVObject.generateTLVObject(0x83, FileID);
                byte[] myDirName = TLVObject.generateTLVObject(0x84, DirectoryName);
                byte[] myDescriptor = TLVObject.generateTLVObject(0x82, new byte[] { 0x38 });
                byte[] myLifecycle = TLVObject.generateTLVObject(0x8A, (byte)LifeCycle);

                byte[] FCP = TLVObject.ConcateByte(myFileID, myDirName, myDescriptor, myLifecycle);

                if (AcccessRules != null)
                {
                    byte[] temp = AcccessRules.getBytes();
                    if (temp != null)
                        FCP = TLVObject.ConcateByte(FCP, temp);
                }

                byte[] myFCP = TLVObject.generateTLVObject(0x62, FCP);
                return myFCP;
            }
        #endregion

    }
}
