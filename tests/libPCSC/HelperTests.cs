/*
 * Checks libPCSC's helpers without a reader. It covers parsing of remote command strings, hex and
 * byte conversions, enum descriptions, level-tagged trace logging, APDU encoding for each ISO 7816
 * command case, splitting responses into data and status word, and parsing and building TLV
 * objects. Expected bytes are written out by hand, so each assert fixes the exact encoding.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using libPCSC;
using libPCSC.pcscRemote;
using Xunit;

namespace Tests.libPCSC
{
    public class CommandArgsTests
    {
        [Fact]
        public void ParsesARemoteCommand()
        {
            // Key=value pairs are joined by &. The CAPDU hex becomes bytes, ID is parsed as a
            // number, DAD 2 maps to Target.HOST, and HASH is kept as text.
            CommandArgs args = new CommandArgs("ID=7&CAPDU=00A4040C&DAD=2&HASH=ab12");
            Assert.True(args.Valid);
            Assert.Equal(new byte[] { 0x00, 0xA4, 0x04, 0x0C }, args.APDU);
            Assert.Equal(7, args.ID);
            Assert.Equal(Target.HOST, args.DAD);
            Assert.Equal("ab12", args.Hash);
        }

        /// <summary>
        /// Each row breaks one rule. Any broken rule leaves Valid false and APDU null.
        /// </summary>
        [Theory]
        [InlineData("ID=7&CAPDU=00A4XX&DAD=0")]   // not hex
        [InlineData("ID=7&CAPDU=00A&DAD=0")]      // odd number of digits
        [InlineData("ID=7&CAPDU=00A4&DAD=5")]     // no such target
        [InlineData("CAPDU=00A4&DAD=0")]          // no ID
        [InlineData("ID=x&CAPDU=00A4")]           // ID not a number
        public void RefusesABrokenCommand(string sCommand)
        {
            CommandArgs args = new CommandArgs(sCommand);
            Assert.False(args.Valid);
            Assert.Null(args.APDU);
        }
    }

    public class HelperClassTests
    {
        [Fact]
        public void ConvertsBetweenHexTextAndBytes()
        {
            Assert.Equal(new byte[] { 0x3F, 0x00, 0xab }, HelperClass.HexStringToByte("3F00ab"));
            // A non-hex digit gives null rather than partly converted bytes.
            Assert.Null(HelperClass.HexStringToByte("3G00"));
            Assert.Equal("3F00AB", HelperClass.HexValuesToHexString(new byte[] { 0x3F, 0x00, 0xAB }));
            // The second argument limits the output to the first 2 bytes.
            Assert.Equal("3F00", HelperClass.HexValuesToHexString(new byte[] { 0x3F, 0x00, 0xAB }, 2));
            // A null array gives the fixed text instead of throwing.
            Assert.Equal("Unknown Number", HelperClass.HexValuesToHexString(null, 0));
            Assert.Equal("TCOS", HelperClass.HexValuesToString(HelperClass.StringToHexValues("TCOS")));
            // StringToWHexValues gives two bytes per character, low byte first, so 'A' becomes 41
            // 00.
            Assert.Equal(new byte[] { 0x41, 0x00 }, HelperClass.StringToWHexValues("A"));
            Assert.Equal(0x2F02, HelperClass.BytesToInt(new byte[] { 0x2F, 0x02 }));
            Assert.Equal(0x12, HelperClass.HiByte(0x1234));
            Assert.Equal(0x34, HelperClass.LoByte(0x1234));
            // LoWord keeps the lower 16 bits: 0x1C000 & 0xFFFF = 0xC000.
            Assert.Equal(0xC000, HelperClass.LoWord(0x1C000));
            Assert.True(HelperClass.EqualArray(new byte[] { 1, 2 }, new byte[] { 1, 2 }));
            Assert.False(HelperClass.EqualArray(new byte[] { 1, 2 }, new byte[] { 1, 3 }));
        }

        [Fact]
        public void DescribesAnEnumValue()
        {
            // GetAttrDesc returns the description attached to the enum value where it has one, and
            // the enum name otherwise.
            Assert.Equal("Es wird ein Kartenreset durchgeführt.", HelperClass.GetAttrDesc(SCARD_Disposition.SCARD_RESET_CARD));
            Assert.Equal("SCARD_PROTOCOL_T1", HelperClass.GetAttrDesc(Protocols.SCARD_PROTOCOL_T1));
        }

        [Fact]
        public void LogsEachStepWithItsLevel()
        {
            // Trace output goes to an in-memory writer. The listener is removed in finally, so
            // later tests do not write into it.
            StringWriter sw = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(sw);
            Trace.Listeners.Add(listener);
            try
            {
                pcscLogging log = new pcscLogging();
                log.LogAPDU(new byte[] { 0x00, 0xA4 }, true);
                log.Log("Read block failed", LogLevel.Error);
                // The listener can buffer, so it is flushed before the text is checked.
                listener.Flush();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            // Each line is the level name followed by the message. An APDU logged with true gets
            // the C-APDU prefix and its bytes in hex.
            Assert.Contains("Debug: C-APDU: 00A4", sw.ToString());
            Assert.Contains("Error: Read block failed", sw.ToString());
        }
    }

    public class APDUTests
    {
        [Fact]
        public void EncodesEachCommandCase()
        {
            // Case 1 is the header only. Case 3 adds Lc 02 and the data. Passing true adds Le 00,
            // and an int gives that Le (08). Case 4 puts the data first and then Le 00.
            Assert.Equal(new byte[] { 0x00, 0x44, 0x00, 0x00 }, new APDU(0x00, 0x44, 0x00, 0x00).COMMAND);
            Assert.Equal(new byte[] { 0x00, 0xA4, 0x00, 0x0C, 0x02, 0x3F, 0x00 }, new APDU(0x00, 0xA4, 0x00, 0x0C, new byte[] { 0x3F, 0x00 }).COMMAND);
            Assert.Equal(new byte[] { 0x00, 0xB0, 0x00, 0x00, 0x00 }, new APDU(0x00, 0xB0, 0x00, 0x00, null, true).COMMAND);
            Assert.Equal(new byte[] { 0x00, 0x84, 0x00, 0x00, 0x08 }, new APDU(0x00, 0x84, 0x00, 0x00, null, 8).COMMAND);
            Assert.Equal(new byte[] { 0x00, 0x2A, 0x80, 0x86, 0x01, 0x55, 0x00 }, new APDU(0x00, 0x2A, 0x80, 0x86, new byte[] { 0x55 }, true).COMMAND);
        }

        [Fact]
        public void SwitchesToExtendedLengths()
        {
            // An Le above 255 (here 0xFFFF) forces the extended form: a 00 marker, Lc in two bytes
            // (00 03), the data, then Le as FF FF.
            Assert.Equal(new byte[] { 0x80, 0xAA, 0x09, 0x00, 0x00, 0x00, 0x03, 0x83, 0x01, 0x81, 0xFF, 0xFF },
                new APDU(0x80, 0xAA, 0x09, 0x00, new byte[] { 0x83, 0x01, 0x81 }, 0xFFFF).COMMAND);
            // 300 data bytes do not fit a one-byte Lc, so Lc becomes 00 01 2C (300 = 0x012C). The
            // length is 4 header + 3 Lc + 300 = 307.
            byte[] cmd = new APDU(0x80, 0x54, 0x00, 0x00, new byte[300]).COMMAND;
            Assert.Equal(new byte[] { 0x80, 0x54, 0x00, 0x00, 0x00, 0x01, 0x2C }, cmd.Take(7).ToArray());
            Assert.Equal(307, cmd.Length);
        }

        [Fact]
        public void SplitsAResponseIntoDataAndStatusWord()
        {
            // The last two bytes form the status word and the rest is Response. Two bytes alone
            // give an empty Response, and null gives 0 and a null Response.
            RAPDU ok = new RAPDU(new byte[] { 0x5A, 0x01, 0x90, 0x00 });
            Assert.True(ok.is9000);
            Assert.Equal(new byte[] { 0x5A, 0x01 }, ok.Response);
            RAPDU wrong = new RAPDU(new byte[] { 0x63, 0xC2 });
            Assert.False(wrong.is9000);
            // StatusWord is a signed short, so 0x63C2 is compared through an unchecked cast.
            Assert.Equal(unchecked((short)0x63C2), wrong.StatusWord);
            Assert.Empty(wrong.Response);
            RAPDU none = new RAPDU(null);
            Assert.False(none.is9000);
            Assert.Equal(0, none.StatusWord);
            Assert.Null(none.Response);
        }
    }

    public class TLVObjectTests
    {
        [Fact]
        public void FindsTheChildrenOfAnFCP()
        {
            // 62 0E wraps four children, 80, 82, 83 and 8A, whose sizes 4 + 3 + 4 + 3 add up to
            // 0x0E = 14.
            byte[] fcp = HelperClass.HexStringToByte("620E8002010082010183022F028A0105");
            TLVObject t = new TLVObject(fcp);
            Assert.Equal(0x62, t.Tag);
            Assert.Equal(fcp, t.TLV);
            Assert.Equal(new byte[] { 0x2F, 0x02 }, t.getSubObject(0x83).Value);
            Assert.Equal(4, t.getSubObjects().Length);
            Assert.Null(t.getSubObject(0x84));
            // A primitive child such as 83 has no sub-objects and gives null, not an empty array.
            Assert.Null(t.getSubObject(0x83).getSubObjects());
            // A zero length gives a null Value.
            Assert.Null(new TLVObject(new byte[] { 0x88, 0x00 }).Value);
        }

        [Fact]
        public void ReadsTwoByteTagsAndLongLengths()
        {
            // Passing 0x7F49 as a short makes a two-byte tag. A value longer than 127 bytes gets
            // 81 and one length byte.
            byte[] key = TLVObject.generateTLVObject((short)0x7F49, TLVObject.ConcateByte(
                TLVObject.generateTLVObject(0x06, new byte[] { 0x2A, 0x86 }),
                TLVObject.generateTLVObject(0x86, new byte[200]),
                TLVObject.generateTLVObject(0x87, new byte[128])));
            // The total is 338 = 4 (06 02 2A 86) + 203 (86 81 C8 and 200 bytes) + 131 (87 81 80
            // and 128 bytes). That is above 255, so the length is written as 82 01 52.
            Assert.Equal(new byte[] { 0x7F, 0x49, 0x82, 0x01, 0x52 }, key.Take(5).ToArray());
            TLVObject t = new TLVObject(key);
            Assert.Equal(200, t.getSubObject(0x86).Length);
            Assert.Equal(128, t.getSubObject(0x87).Length);
            // 300 needs two length bytes, so it is written as 82 01 2C.
            Assert.Equal(new byte[] { 0x82, 0x01, 0x2C }, TLVObject.generateTLVObject(0x04, new byte[300]).Skip(1).Take(3).ToArray());
        }

        [Fact]
        public void BuildsValuesOfEachForm()
        {
            // Numbers are written big-endian: the short 0x100 gives 01 00.
            Assert.Equal(new byte[] { 0x80, 0x02, 0x01, 0x00 }, TLVObject.generateTLVObject(0x80, (short)0x100));
            Assert.Equal(new byte[] { 0x83, 0x02, 0x2F, 0x02 }, TLVObject.generateTLVObject(0x83, (ushort)0x2F02));
            Assert.Equal(new byte[] { 0x85, 0x02, 0x01, 0x40 }, TLVObject.generateTLVObject(0x85, (byte)0x01, (byte)0x40));
            // ConcateByte skips null parts.
            Assert.Equal(new byte[] { 0x01, 0x02, 0x03 }, TLVObject.ConcateByte(new byte[] { 0x01 }, null, new byte[] { 0x02, 0x03 }));
        }

        [Fact]
        public void GivesAnEmptyObjectForBrokenData()
        {
            // The length 5 claims more bytes than the one that follows. The constructor then gives
            // tag 0 and null value and children instead of throwing.
            TLVObject t = new TLVObject(new byte[] { 0x62, 0x05, 0x80 });
            Assert.Equal(0, t.Tag);
            Assert.Null(t.Value);
            Assert.Null(t.getSubObjects());
            Assert.Null(new TLVObject(null).TLV);
        }
    }
}
