using System;
using System.Linq;
using libPCSC;

namespace libSmartCard.Utility
{
    /// <summary>
    /// A Container Info with IDs from the minidriver
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class MiniDriverContainerInfo{
        /// <summary>
        /// the main information
        /// </summary>
        public CardContainerInfo myInfo;
        /// <summary>
        /// the CMAP entry
        /// </summary>
        public CMAPEntry myCMAP;
        /// <summary>
        /// Container Index
        /// </summary>
        public int iIndex;
        /// <summary>
        /// Only stores the references; the CMAP entry is not copied.
        /// </summary>
        public MiniDriverContainerInfo(
            CardContainerInfo c, 
            CMAPEntry entry,
            int Index
            )
        {
            myInfo = c;
            myCMAP = entry;
            iIndex = Index;
        }

    }



    /// <summary>
    /// a container info from the minidriver
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public struct CardContainerInfo{
        /// <summary>
        /// Version
        /// </summary>
        public byte bVersion;
        /// <summary>
        /// SecretID
        /// </summary>
        public UInt16 wTcosSecretID;
        /// <summary>
        /// KeySpec
        /// </summary>
        public byte bKeySpec;
        /// <summary>
        /// association flag
        /// </summary>
        public byte bAssociated;
        /// <summary>
        /// PIN ID
        /// </summary>
        public byte bPinID;
        private void Clear() {
            bVersion = 0;
            wTcosSecretID = 0;
            bPinID = 0;
            bAssociated = 0;
            bKeySpec = 0;
        }

    }


    /// <summary>
    /// CMAPInfo for TCOS from the minidriver
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class CMAPInfo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bContent">the content</param>
        /// <param name="iOffset">the offset</param>
        public CMAPInfo(byte[] bContent, int iOffset) {
        }
    }
    /// <summary>
    /// card data from minidriver
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class serializedCardCSPData
    {
        /// <summary>
        /// Version
        /// </summary>
        public byte bVersion;
        /// <summary>
        /// Magic
        /// </summary>
        public Int32 wMagic;
        /// <summary>
        /// Cardid
        /// </summary>
        public byte[] pbCardID = new byte[16];
        /// <summary>
        /// Containers
        /// </summary>
        public CardContainerInfo[] cci = new CardContainerInfo[32];
        /// <summary>
        /// Expects at least 3 + 16 + 32 * 6 = 211 bytes, a version byte, a big-endian magic word, a
        /// 16-byte card ID, then 32 six-byte container records; a shorter array throws
        /// IndexOutOfRangeException.
        /// </summary>
        public serializedCardCSPData(byte[] pbSystem) {
            bVersion = pbSystem[0];
            wMagic = ContainerInfo.MakeWord(pbSystem[1], pbSystem[2]);

            System.Array.Copy(pbSystem, 3, pbCardID, 0, 16);
            // Container records start after the version byte, the two magic bytes and the 16-byte
            // card ID, so the first one is at offset 19.
            Int32 iOffset = 3 + 16;
            for (int i = 0; i < 32; i++)
            {

                cci[i].bVersion = pbSystem[iOffset++];
                // The secret ID is stored low byte first: the byte at iOffset is the low byte and
                // the next one the high byte. Bytes 0x01 0x09 give 0x0901.
                cci[i].wTcosSecretID = (UInt16) ContainerInfo.MakeWord(pbSystem[iOffset + 1], pbSystem[iOffset++]);
                // The post-increment inside the call only moved past the low byte, so this skips
                // the high byte as well.
                iOffset++;
                cci[i].bKeySpec = pbSystem[iOffset++];
                cci[i].bAssociated = pbSystem[iOffset++];
                // Each record takes 6 bytes (version, two-byte secret ID, key spec, association,
                // PIN ID), so record i starts at 19 + 6 * i.
                cci[i].bPinID = pbSystem[iOffset++];
            }
        }
    }
}
