/*
 * Holds one key descriptor record as a parsed TLV and reads its fields by tag: 0x83 KeyID, 0x84
 * KeyName, 0x8A LifeCycle, 0x90 FBZ and 0x91 BZ. A missing tag gives null, or 0 for LifeCycle.
 * FBZAsInt converts FBZ with SBConvert.BytesToInt and gives -1 when the tag is absent.
 */
using System;

namespace libSmartCard.Types
{

    [System.Runtime.InteropServices.ComVisible(true)]
	public class KeyDRecord
    {
        private libPCSC.TLVObject myTLV;

        public KeyDRecord(byte[] bData)
        {
            myTLV = new libPCSC.TLVObject(bData);
        }

        /// <summary>
        /// Setting null clears myTLV, after which every public getter throws a
        /// NullReferenceException when it calls getSubObject.
        /// </summary>
        private byte[] DATA
        {
            get
            {
                return myTLV.TLV;
            }

            set
            {
                if (value == null)
                    myTLV = null;
                else
                    myTLV = new libPCSC.TLVObject(value);
            }
        }

        public byte[] KeyID
        {
            get
            {
                libPCSC.TLVObject myTLV2 = myTLV.getSubObject(0x83);

                if (myTLV2 != null)
                    return myTLV2.Value;
                else
                    return null;
            }
        }

        public byte[] KeyName
        {
            get
            {
                libPCSC.TLVObject myTLV2 = myTLV.getSubObject(0x84);

                if (myTLV2 != null)
                    return myTLV2.Value;
                else
                    return null;
            }
        }

        public byte LifeCycle
        {
            get
            {
                libPCSC.TLVObject myTLV2 = myTLV.getSubObject(0x8A);

                // Only the first byte of the 0x8A value is returned.
                if (myTLV2 != null)
                    return myTLV2.Value[0];
                else
                    return 0;
            }
        }

        /// <summary>
        /// FBZ is looked up twice, once for the null check and once for the conversion; -1 marks a
        /// missing 0x90 tag.
        /// </summary>
        public Int32 FBZAsInt
        {
            get
            {
                if (FBZ != null)
                    return SBConvert.BytesToInt(FBZ);
                else
                    return -1;
            }
        }

        public byte[] FBZ
        {
            get
            {
                libPCSC.TLVObject myTLV2 = myTLV.getSubObject(0x90);

                if (myTLV2 != null)
                    return myTLV2.Value;
                else
                    return null;
            }
        }

        public byte[] BZ
        {
            get
            {

                libPCSC.TLVObject myTLV2 = myTLV.getSubObject(0x91);

                if (myTLV2 != null)
                    return myTLV2.Value;
                else
                    return null;
            }
        }
    }
}
