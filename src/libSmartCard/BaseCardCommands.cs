/*
 * Wraps the results of smart card commands and turns raw status words into readable states.
 * CardResponse holds the instruction, status word, reply bytes and, optionally, the sent APDU. Its
 * success flag is fixed by which constructor is used: the overloads taking an error text mark
 * failure, and the others mark success. Each PinStatus subclass decodes a status word or count
 * once, in its constructor, into the found, locked, null-PIN and retry-count flags that the shared
 * base exposes. KeyStatus and CardVersion are small holders whose state comes from a number or
 * from setters.
 */
using System;
using libPCSC;

namespace libSmartCard
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class CardResponse
    {
        // Card response data:
        private byte ins;
        private short StatusWord;
        private byte[] ResponseData;
        private APDU APDUData;
        private bool Succeeded;
        private string ErrorDescription = "";
        private String FunctionName = "";

        /// <summary>
        /// Builds a new instance on every read through the error constructor, so Success is false,
        /// SW and Instruction are zero, and Response is null.
        /// </summary>
        public static CardResponse Empty
        {
            get
            {
                return new CardResponse(0, 0, null, "", "");
            }
        }

        public CardResponse(byte instruction, short sw, byte[] bData, String Function)
        {
            StatusWord = sw;
            ResponseData = bData;
            Succeeded = true;
            FunctionName = Function;
        }

        public CardResponse(byte instruction, Int16 sw, byte[] bData, String Error, String Function)
        {
            ins = instruction;
            StatusWord = sw;
            ResponseData = bData;
            Succeeded = false;
            ErrorDescription = Error;
            FunctionName = Function;
        }

        public CardResponse(APDU a, byte instruction, short sw, byte[] bData, String Function)
        {
            APDUData = a;
            StatusWord = sw;
            ResponseData = bData;
            Succeeded = true;
            FunctionName = Function;
        }

        public CardResponse(APDU a, byte instruction, short sw, byte[] bData, String Error, String Function)
        {
            APDUData = a;
            ins = instruction;
            StatusWord = sw;
            ResponseData = bData;
            Succeeded = false;
            ErrorDescription = Error;
            FunctionName = Function;
        }

        public Byte Instruction
        {
            get { return ins; }
        }


        public Int16 SW
        {
            get { return StatusWord; }
        }

        /// <summary>
        /// The short is sign-extended when widened to int, so 0x9000, stored as -28672, becomes
        /// 0xFFFF9000; masking with 0xFFFF brings it back to 0x9000 before the comparison.
        /// </summary>
        public bool SW9000
        {
            get { return (StatusWord & 0xFFFF) == 0x9000 ? true : false; }
        }

        public byte[] Response
        {
            get { return ResponseData; }
        }

        public String ResponseHexString
        {
            get { return HelperClass.HexValuesToHexString(ResponseData); }
        }

        public String APDUHexString
        {
            // Returns an empty string when the response came from a constructor without an APDU.
            get { if (APDUData != null) return HelperClass.HexValuesToHexString(APDUData.COMMAND); else return ""; }
        }

        public bool Success
        {
            get { return Succeeded; }
        }

        public string Info
        {
            get { return ErrorDescription; }
        }

        public string Function
        {
            get { return FunctionName; }
        }
    }

    [System.Runtime.InteropServices.ComVisible(true)]
    public abstract class PinStatus
    {
        /// <summary>
        /// Starts true; the subclass constructors overwrite it with their decoded result.
        /// </summary>
        protected bool found = true;

        protected bool nullPin;
        protected bool locked;
        protected int retryCount;

        protected short sw;

        public PinStatus(short Status)
        {
            sw = Status;
        }

        public bool Found
        {
            get { return found; }
        }

        public short statusword
        {
            get { return sw; }
        }

        public bool NullPin
        {
            get { return nullPin; }            
        }

        public bool Locked
        {
            get { return locked; }
        }

        /// <summary>
        /// The setter lets callers overwrite the decoded count, but it does not update Locked.
        /// </summary>
        public int RetryCount
        {
            get { return retryCount; }
            set
            {
                retryCount = value;
            }
        }

    }

    [System.Runtime.InteropServices.ComVisible(true)]
    public class PinStatus_TCOS3 : PinStatus
    {
        public PinStatus_TCOS3(Int16 Status)
            : base(Status)
        {
            nullPin = false;
            locked = false;
            found = true;
            retryCount = 0;


            // Integer division drops the low nibble, so any status from 0x63C0 to 0x63CF lands
            // here. For 0x63C2 the count is 0x63C2 - 0x63C0 = 2, while 0x63C0 gives 0 and marks
            // the PIN locked.
            switch (Status / 0x10)
            {
                case 0x63c:
                    retryCount = Status - 0x63c0;

                    if (retryCount == 0) locked = true;
                    break;

                default:
                    // Other words are matched exactly. 0x6983 means locked, 0x6985 means locked
                    // with a null PIN, and anything else, 0x6A88 included, sets found to false.
                    switch (Status)
                    {
                        case 0x6983:
                            retryCount = 0;
                            locked = true;
                            break;


                        case 0x6985:
                            retryCount = 0;
                            locked = true;
                            nullPin = true;
                            break;

                        case 0x6a88:
                            found = false;
                            break;
                        default:
                            found = false;
                            break;
                    }
                    break;
            }


        }

    }

    [System.Runtime.InteropServices.ComVisible(true)]
    public class PinStatus_HBA : PinStatus
    {
        /// <summary>
        /// Takes the status unsigned so case labels like 0x9000 fit, then stores it in the base as
        /// a short, so statusword reads 0x9000 back as -28672.
        /// </summary>
        public PinStatus_HBA(UInt16 Status)
            : base((short)Status)
        {
            nullPin = false;
            locked = false;
            found = true;
            retryCount = 0;


            // Each known word maps to a fixed state. 0x63C3 to 0x63C1 give counts of 3 to 1,
            // 0x63C0 and 0x6983 lock with zero retries, and 0x62C1 and 0x6985 lock and flag a null
            // PIN. 0x9000 counts as 3 retries, and 0x6A88 or any other word sets found to false.
            switch (Status)
            {
                case 0x63c3:
                    retryCount = 3;
                    break;

                case 0x63c2:
                    retryCount = 2;
                    break;

                case 0x63c1:
                    retryCount = 1;
                    break;

                case 0x63c0:
                case 0x6983:
                    retryCount = 0;
                    locked = true;
                    break;

                case 0x62c1:
                    nullPin = true;
                    retryCount = 0;
                    locked = true;
                    break;

                case 0x6985:
                    retryCount = 0;
                    locked = true;
                    nullPin = true;
                    break;

                case 0x6a88:
                    found = false;
                    break;

                case 0x9000:
                    retryCount = 3;
                    break;

                default:
                    found = false;
                    break;
            }


        }

    }

    [System.Runtime.InteropServices.ComVisible(true)]
    public class PukStatus_HBA : PinStatus
    {
        public PukStatus_HBA(Int16 FBZ)
            : base(FBZ)
        {
            // -1 and -2 are handled the same way: not found, not locked, zero retries.
            if (FBZ == -1)
            {
                nullPin = false;
                locked = false;
                found = false;
                retryCount = 0;
            }
            else
                if (FBZ == -2)
                {
                    nullPin = false;
                    locked = false;
                    found = false;
                    retryCount = 0;
                }
                else
                {
                    // Any other value becomes the retry count directly, and a count of 0 marks the
                    // PUK locked.
                    nullPin = false;
                    locked = false;
                    found = true;
                    retryCount = FBZ;

                    if (FBZ == 0) locked = true;
                }
        }

    }



    [System.Runtime.InteropServices.ComVisible(true)]
    public struct CardVersion
    {
        // Card version:
        private byte bMajorVersion;
        private byte bMinoVersion;
        private byte bFilesystemVersion;

        /// <summary>
        /// Because this constructor is private, outside code gets instances through default
        /// construction, which zeroes all three bytes, and fills them through the setters.
        /// </summary>
        private CardVersion(byte Major, byte Minor, byte Filesystem)
        {
            bMajorVersion = Major;
            bMinoVersion = Minor;
            bFilesystemVersion = Filesystem;
        }

        public byte FilesystemVersion
        {
            get { return bFilesystemVersion; }
            set { bFilesystemVersion = value; }
        }

        public byte MinoVersion
        {
            get { return bMinoVersion; }
            set { bMinoVersion = value; }
        }

        public byte MajorVersion
        {
            get { return bMajorVersion; }
            set { bMajorVersion = value; }
        }
    }


    [System.Runtime.InteropServices.ComVisible(true)]
    public class KeyStatus
    {
        /// <summary>
        /// One number serves as both the retry count and the state: a positive value means usable,
        /// and zero or below reads as locked.
        /// </summary>
        private int status;

        public KeyStatus(int Status)
        {
            status = Status;
        }

        public bool StatusOK
        {
            get { return status > 0 ? true : false; }
        }

        public bool Locked
        {
            get { return status > 0 ? false : true; }
        }

        public int RetryCount
        {
            get { return status; }
            // Setting the count also changes StatusOK and Locked, since both are computed from it
            // on each read.
            set
            {
                status = value;
            }
        }
    }

}
