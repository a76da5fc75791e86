using System;
using System.Collections.Generic;

namespace libPCSC
{
    /// <summary>
    /// Command APDU as ISO 7816-4 encodes it: header, then Lc and data if there is data, then Le
    /// if a response is expected. Lc above 255 or Le above 256 switch to the extended form
    /// (00 Lc1 Lc2 ... Le1 Le2).
    /// </summary>
    public class APDU
    {
        private byte[] myCommand;

        public APDU(byte CLA, byte INS, byte P1, byte P2)
            : this(CLA, INS, P1, P2, null, -1)
        {
        }

        public APDU(byte CLA, byte INS, byte P1, byte P2, byte[] Data)
            : this(CLA, INS, P1, P2, Data, -1)
        {
        }

        /// <summary>
        /// bExpectResponse adds Le = 00, so the card returns whatever data it has (up to 256 bytes).
        /// </summary>
        public APDU(byte CLA, byte INS, byte P1, byte P2, byte[] Data, bool bExpectResponse)
            : this(CLA, INS, P1, P2, Data, bExpectResponse ? 256 : -1)
        {
        }

        /// <summary>
        /// Le is the number of bytes expected; a negative value sends no Le.
        /// </summary>
        public APDU(byte CLA, byte INS, byte P1, byte P2, byte[] Data, int Le)
        {
            List<byte> cmd = new List<byte> { CLA, INS, P1, P2 };
            int iLc = (Data == null) ? 0 : Data.Length;
            bool bExtended = (iLc > 255) || (Le > 256);
            if (iLc > 0)
            {
                if (bExtended)
                {
                    cmd.Add(0x00);
                    cmd.Add(HelperClass.HiByte(iLc));
                }
                cmd.Add(HelperClass.LoByte(iLc));
                cmd.AddRange(Data);
            }
            if (Le >= 0)
            {
                if (bExtended)
                {
                    if (iLc == 0)
                        cmd.Add(0x00);
                    cmd.Add(HelperClass.HiByte(Le > 0xFFFF ? 0 : Le));
                }
                cmd.Add(HelperClass.LoByte(Le));
            }
            myCommand = cmd.ToArray();
        }

        public byte[] COMMAND
        {
            get { return myCommand; }
        }
    }

    /// <summary>
    /// Response APDU: the data and the status word SW1 SW2 that ends it. A missing or too short
    /// response gives status word 0 and no data.
    /// </summary>
    public class RAPDU
    {
        private byte[] myResponse;
        private short mySW;

        public RAPDU(byte[] bResponse)
        {
            if (bResponse == null || bResponse.Length < 2)
                return;
            mySW = (short)((bResponse[bResponse.Length - 2] << 8) | bResponse[bResponse.Length - 1]);
            myResponse = new byte[bResponse.Length - 2];
            Array.Copy(bResponse, myResponse, myResponse.Length);
        }

        public bool is9000
        {
            get { return (ushort)mySW == 0x9000; }
        }

        public short StatusWord
        {
            get { return mySW; }
        }

        /// <summary>
        /// The data without the status word; null if there was no response.
        /// </summary>
        public byte[] Response
        {
            get { return myResponse; }
        }
    }
}
