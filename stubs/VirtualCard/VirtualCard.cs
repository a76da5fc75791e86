// Stand-in for the smart card (a device that is not here). It connects to the vpcd reader
// driver of pcscd and answers the commands the libraries send, like the card of the profile it
// is started with. Every answer is computed from the card's state: its file tree, PINs and keys.
//
//   mono VirtualCard.exe <profile> [port] [host]      (default port 35963, host 127.0.0.1)
//
// Profiles: see Profiles.cs. The card stays in the reader until the program ends.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace VirtualCard
{
    /// <summary>
    /// A file of the card: a DF (with children, PINs) or an EF (transparent or records).
    /// </summary>
    public class CardFile
    {
        public ushort FID;
        public byte[] AID;
        public bool IsDF;
        public bool IsRecord;
        public int Size;
        public int RecordLength;
        public int MaxRecords;
        public byte LCS = 0x05;
        public byte[] FCP;
        public byte[] Content = new byte[0];
        public List<byte[]> Records = new List<byte[]>();
        public CardFile Parent;
        public List<CardFile> Children = new List<CardFile>();
        public List<Pin> Pins = new List<Pin>();
        /// <summary>
        /// Computes the records on each read (the key descriptions of EF.KEYD).
        /// </summary>
        public Func<List<byte[]>> RecordSource;

        public List<byte[]> CurrentRecords { get { return RecordSource != null ? RecordSource() : Records; } }

        public CardFile Add(CardFile child)
        {
            child.Parent = this;
            Children.Add(child);
            return child;
        }

        /// <summary>
        /// The FCP the card reports, with the current life cycle state.
        /// </summary>
        public byte[] CurrentFCP()
        {
            List<TLV> items = TLV.ParseList(TLV.Parse(FCP).Value);
            items.RemoveAll(t => t.Tag == 0x8A);
            items.Add(new TLV(0x8A, new byte[] { LCS }));
            return new TLV(0x62, items.SelectMany(t => t.Encode()).ToArray()).Encode();
        }
    }

    /// <summary>
    /// A password with its reset key: retry counter, transport state, verified state, and the
    /// PUK's retry and use counters.
    /// </summary>
    public class Pin
    {
        public byte Number;
        public string Value;
        public int Retry = 3;
        public const int MaxRetry = 3;
        public bool Transport;
        public string TransportValue;
        public bool Verified;
        public string Puk;
        public int PukRetry = 3;
        public int PukUseCount = 10;
    }

    /// <summary>
    /// A key of the card: TripleDES (24 bytes), RSA or ECC (imported key data).
    /// </summary>
    public class CardKey
    {
        public byte ID;
        public string Name;
        public byte[] DES;
        public System.Security.Cryptography.RSAParameters RSA;
        public bool IsRSA;
        public byte[] KeyData;
        public byte LCS = 0x05;
        public int ErrorCount;
        public int UseCount;
    }

    public class TLV
    {
        public int Tag;
        public byte[] Value;

        public TLV(int tag, byte[] value) { Tag = tag; Value = value ?? new byte[0]; }

        public static TLV Parse(byte[] data) { int pos = 0; return Read(data, ref pos); }

        public static List<TLV> ParseList(byte[] data)
        {
            List<TLV> list = new List<TLV>();
            int pos = 0;
            while (pos < data.Length)
            {
                TLV t = Read(data, ref pos);
                if (t == null) break;
                list.Add(t);
            }
            return list;
        }

        private static TLV Read(byte[] d, ref int pos)
        {
            if (pos + 2 > d.Length) return null;
            int tag = d[pos++];
            if ((tag & 0x1F) == 0x1F)
                tag = (tag << 8) | d[pos++];
            int len = d[pos++];
            if (len == 0x81) len = d[pos++];
            else if (len == 0x82) { len = (d[pos] << 8) | d[pos + 1]; pos += 2; }
            if (pos + len > d.Length) return null;
            byte[] v = new byte[len];
            Array.Copy(d, pos, v, 0, len);
            pos += len;
            return new TLV(tag, v);
        }

        public static TLV Find(List<TLV> list, int tag) { return list.FirstOrDefault(t => t.Tag == tag); }

        public byte[] Encode()
        {
            List<byte> b = new List<byte>();
            if (Tag > 0xFF) b.Add((byte)(Tag >> 8));
            b.Add((byte)Tag);
            if (Value.Length < 0x80) b.Add((byte)Value.Length);
            else if (Value.Length < 0x100) { b.Add(0x81); b.Add((byte)Value.Length); }
            else { b.Add(0x82); b.Add((byte)(Value.Length >> 8)); b.Add((byte)Value.Length); }
            b.AddRange(Value);
            return b.ToArray();
        }
    }

    /// <summary>
    /// The card: its ATR, files, PINs, keys, and what is selected.
    /// </summary>
    public partial class Card
    {
        public byte[] ATR;
        public CardFile MF;
        public byte[] VersionInfo;
        /// <summary>
        /// False for a plain ISO card, which knows no CLA 80 commands.
        /// </summary>
        public bool Proprietary = true;
        /// <summary>
        /// True for a health-professional card: PINs arrive only as format-2 blocks.
        /// </summary>
        public bool Format2Only;
        public Dictionary<byte, CardKey> Keys = new Dictionary<byte, CardKey>();
        private CardFile currentDF;
        private CardFile currentEF;
        private byte[] challenge;
        private CardKey currentKey;
        private readonly Random random = new Random();

        public const ushort SW_OK = 0x9000;

        /// <summary>
        /// Power on or reset: the MF is selected and no PIN counts as verified.
        /// </summary>
        public void Reset()
        {
            currentDF = MF;
            currentEF = null;
            challenge = null;
            currentKey = null;
            foreach (Pin p in AllPins(MF)) p.Verified = false;
        }

        private static IEnumerable<Pin> AllPins(CardFile df)
        {
            return df.Pins.Concat(df.Children.SelectMany(AllPins));
        }

        private static IEnumerable<CardFile> AllFiles(CardFile df)
        {
            return new[] { df }.Concat(df.Children.SelectMany(AllFiles));
        }

        private static byte[] SW(int sw, byte[] data = null)
        {
            data = data ?? new byte[0];
            byte[] r = new byte[data.Length + 2];
            data.CopyTo(r, 0);
            r[data.Length] = (byte)(sw >> 8);
            r[data.Length + 1] = (byte)sw;
            return r;
        }

        /// <summary>
        /// Splits a command APDU (short or extended) into its parts. Le is -1 when absent and
        /// 0 means "as much as there is".
        /// </summary>
        private static bool Decode(byte[] c, out byte[] data, out int le)
        {
            data = new byte[0];
            le = -1;
            if (c.Length < 4) return false;
            if (c.Length == 4) return true;
            int rest = c.Length - 4;
            if (c[4] == 0 && rest >= 3)
            {
                // extended
                if (rest == 3) { le = ExtendedLe(c[5], c[6]); return true; }
                int lc = (c[5] << 8) | c[6];
                if (rest < 3 + lc) return false;
                data = c.Skip(7).Take(lc).ToArray();
                if (rest == 3 + lc + 2) le = ExtendedLe(c[7 + lc], c[8 + lc]);
                return rest == 3 + lc || rest == 3 + lc + 2;
            }
            if (rest == 1) { le = c[4] == 0 ? 256 : c[4]; return true; }
            int slc = c[4];
            if (rest < 1 + slc) return false;
            data = c.Skip(5).Take(slc).ToArray();
            if (rest == 1 + slc + 1) le = c[5 + slc] == 0 ? 256 : c[5 + slc];
            return rest == 1 + slc || rest == 1 + slc + 1;
        }

        private static int ExtendedLe(byte hi, byte lo)
        {
            int le = (hi << 8) | lo;
            return le == 0 ? 65536 : le;
        }

        public byte[] Process(byte[] apdu)
        {
            byte[] data;
            int le;
            if (!Decode(apdu, out data, out le)) return SW(0x6700);
            byte cla = apdu[0], ins = apdu[1], p1 = apdu[2], p2 = apdu[3];
            if (cla != 0x00 && (cla != 0x80 || !Proprietary)) return SW(0x6E00);
            try
            {
                if (cla == 0x80)
                {
                    switch (ins)
                    {
                        case 0x20: return PinStatusHBA(p2);
                        case 0xAA: return CardInfo(p1, data);
                        case 0x54: return ImportKey(data);
                        default: return SW(0x6D00);
                    }
                }
                switch (ins)
                {
                    case 0xA4: return Select(p1, p2, data);
                    // P1 and P2 always form one 16-bit offset. ISO 7816-4 reads a P1 with bit 0x80
                    // set as a short EF identifier in its low five bits, with the offset in P2.
                    // This card does not. Such a command gets an offset of 32768 or more, so it is
                    // refused as lying past the end of the selected EF (6B00 on read, 6A84 on
                    // update), or with 6986 if no EF is selected.
                    case 0xB0: return ReadBinary((p1 << 8) | p2, le);
                    case 0xD6: return UpdateBinary((p1 << 8) | p2, data);
                    // Only P1 is used, as a record number in the selected EF; P2 is ignored here
                    // and for the next two commands. The ISO 7816-4 P2 choices (a short EF
                    // identifier, or first, last, next and previous record) have no effect: the
                    // record with that number in the current EF is always the one meant.
                    case 0xB2: return ReadRecord(p1);
                    case 0xDC: return UpdateRecord(p1, data);
                    case 0xE2: return AppendRecord(data);
                    case 0x0C: return EraseRecord(p1);
                    case 0xA2: return SearchRecord(data);
                    case 0xE0: return CreateFile(data);
                    case 0xE4: return DeleteFile(p1, data);
                    // With any P1 other than 21, ACTIVATE (44) and DEACTIVATE (04) ignore P1, P2
                    // and the data. They act on the selected EF, or on the current DF if no EF is
                    // selected, even where ISO 7816-9 lets the command data name another file.
                    case 0x44: return p1 == 0x21 ? ActivateKey(data) : SetLifeCycle(0x05);
                    case 0x04: return SetLifeCycle(0x04);
                    case 0x20: return data.Length == 0 ? PinStatus(p2) : Verify(p2, data);
                    case 0x24: return ChangeReferenceData(p1, p2, data);
                    case 0x2C: return ResetRetryCounter(p1, p2, data);
                    case 0x84: return GetChallenge(le);
                    case 0x82: return ExternalAuthenticate(p2, data);
                    case 0x22: return ManageSecurityEnvironment(data);
                    case 0x2A: return PerformSecurityOperation(p1, p2, data);
                    default: return SW(0x6D00);
                }
            }
            catch (Exception)
            {
                return SW(0x6F00);
            }
        }

        #region files
        private CardFile Child(CardFile df, ushort fid)
        {
            return df.Children.FirstOrDefault(f => f.FID == fid);
        }

        private byte[] Select(byte p1, byte p2, byte[] data)
        {
            CardFile f = null;
            ushort fid = data.Length == 2 ? (ushort)((data[0] << 8) | data[1]) : (ushort)0;
            switch (p1)
            {
                case 0x00:
                    if (data.Length == 0 || fid == 0x3F00) f = MF;
                    else f = Child(currentDF, fid) ?? (currentDF.Parent != null ? Child(currentDF.Parent, fid) : null);
                    break;
                case 0x01:
                    f = Child(currentDF, fid);
                    if (f != null && !f.IsDF) f = null;
                    break;
                case 0x02:
                    f = Child(currentDF, fid);
                    if (f != null && f.IsDF) f = null;
                    break;
                case 0x04:
                    f = AllFiles(MF).FirstOrDefault(x => x.IsDF && x.AID != null && x.AID.SequenceEqual(data));
                    break;
                case 0x08:
                case 0x09:
                    f = p1 == 0x08 ? MF : currentDF;
                    for (int i = 0; f != null && i + 1 < data.Length; i += 2)
                    {
                        ushort id = (ushort)((data[i] << 8) | data[i + 1]);
                        if (!(i == 0 && id == 0x3F00)) f = Child(f, id);
                    }
                    break;
                default:
                    return SW(0x6A86);
            }
            if (f == null) return SW(0x6A82);
            if (f.IsDF) { currentDF = f; currentEF = null; }
            else { currentDF = f.Parent; currentEF = f; }
            // Only P2 with both bits 0x0C set suppresses the answer. ISO 7816-4 asks for FCI with
            // 00, FCP with 04 and FMD with 08, but this card returns the same FCP template (62)
            // for all three.
            if ((p2 & 0x0C) == 0x0C) return SW(SW_OK);
            return SW(SW_OK, f.CurrentFCP());
        }

        private byte[] ReadBinary(int offset, int le)
        {
            if (currentEF == null) return SW(0x6986);
            if (currentEF.IsRecord) return SW(0x6981);
            if (offset > currentEF.Content.Length) return SW(0x6B00);
            // With Le absent, everything from the offset to the end of the file is returned (at
            // most 65536 bytes). Under ISO 7816-4, a missing Le means no response data is
            // expected. A short Le of 00 (256) or an extended 0000 (65536) is limited the same way
            // here as on a card.
            int max = le < 0 ? 65536 : le;
            int n = Math.Min(max, currentEF.Content.Length - offset);
            return SW(SW_OK, currentEF.Content.Skip(offset).Take(n).ToArray());
        }

        private byte[] UpdateBinary(int offset, byte[] data)
        {
            if (currentEF == null) return SW(0x6986);
            if (currentEF.IsRecord) return SW(0x6981);
            if (offset + data.Length > currentEF.Content.Length) return SW(0x6A84);
            Array.Copy(data, 0, currentEF.Content, offset, data.Length);
            return SW(SW_OK);
        }

        private byte[] ReadRecord(int number)
        {
            if (currentEF == null) return SW(0x6986);
            if (!currentEF.IsRecord) return SW(0x6981);
            List<byte[]> records = currentEF.CurrentRecords;
            if (number < 1 || number > records.Count) return SW(0x6A83);
            return SW(SW_OK, records[number - 1]);
        }

        private byte[] UpdateRecord(int number, byte[] data)
        {
            if (currentEF == null) return SW(0x6986);
            if (!currentEF.IsRecord) return SW(0x6981);
            if (number < 1 || number > currentEF.Records.Count) return SW(0x6A83);
            if (currentEF.RecordLength > 0 && data.Length > currentEF.RecordLength) return SW(0x6700);
            currentEF.Records[number - 1] = data;
            return SW(SW_OK);
        }

        private byte[] AppendRecord(byte[] data)
        {
            if (currentEF == null) return SW(0x6986);
            if (!currentEF.IsRecord) return SW(0x6981);
            if (currentEF.Records.Count >= currentEF.MaxRecords) return SW(0x6A84);
            if (currentEF.RecordLength > 0 && data.Length > currentEF.RecordLength) return SW(0x6700);
            currentEF.Records.Add(data);
            return SW(SW_OK);
        }

        /// <summary>
        /// Erases the record's content: it stays, filled with zeros.
        /// </summary>
        private byte[] EraseRecord(int number)
        {
            if (currentEF == null) return SW(0x6986);
            if (!currentEF.IsRecord) return SW(0x6981);
            if (number < 1 || number > currentEF.Records.Count) return SW(0x6A83);
            currentEF.Records[number - 1] = new byte[currentEF.Records[number - 1].Length];
            return SW(SW_OK);
        }

        /// <summary>
        /// Gives the numbers of the records that contain the data.
        /// </summary>
        private byte[] SearchRecord(byte[] data)
        {
            if (currentEF == null) return SW(0x6986);
            if (!currentEF.IsRecord) return SW(0x6981);
            List<byte> found = new List<byte>();
            List<byte[]> records = currentEF.CurrentRecords;
            for (int i = 0; i < records.Count; i++)
            {
                for (int j = 0; j + data.Length <= records[i].Length; j++)
                {
                    if (records[i].Skip(j).Take(data.Length).SequenceEqual(data)) { found.Add((byte)(i + 1)); break; }
                }
            }
            return found.Count == 0 ? SW(0x6A83) : SW(SW_OK, found.ToArray());
        }

        /// <summary>
        /// Builds a file from its FCP (62 template, or a bare list) under the
        /// current DF; the new file becomes the selected one.
        /// </summary>
        public static CardFile FromFCP(byte[] fcp)
        {
            TLV root = TLV.Parse(fcp);
            List<TLV> items = (root != null && root.Tag == 0x62) ? TLV.ParseList(root.Value) : TLV.ParseList(fcp);
            CardFile f = new CardFile();
            TLV t;
            if ((t = TLV.Find(items, 0x83)) != null) f.FID = (ushort)((t.Value[0] << 8) | t.Value[1]);
            if ((t = TLV.Find(items, 0x84)) != null) f.AID = t.Value;
            if ((t = TLV.Find(items, 0x80) ?? TLV.Find(items, 0x81)) != null) f.Size = t.Value.Aggregate(0, (a, b) => (a << 8) | b);
            if ((t = TLV.Find(items, 0x8A)) != null) f.LCS = t.Value[0];
            t = TLV.Find(items, 0x82);
            byte fdb = (t != null && t.Value.Length > 0) ? t.Value[0] : (byte)0x01;
            f.IsDF = (fdb & 0x38) == 0x38;
            f.IsRecord = !f.IsDF && (fdb & 0x07) != 0x01 && (fdb & 0x07) != 0;
            if (f.IsRecord && t.Value.Length >= 5)
            {
                f.RecordLength = (t.Value[2] << 8) | t.Value[3];
                f.MaxRecords = t.Value[4];
            }
            else if (f.IsRecord && t.Value.Length == 3)
            {
                f.RecordLength = t.Value[2];
                f.MaxRecords = f.RecordLength > 0 ? Math.Max(1, f.Size / f.RecordLength) : 255;
            }
            if (!f.IsDF && !f.IsRecord) f.Content = new byte[f.Size];
            f.FCP = new TLV(0x62, items.SelectMany(i => i.Encode()).ToArray()).Encode();
            return f;
        }

        private byte[] CreateFile(byte[] data)
        {
            // FCI and FMD may follow the FCP; only the FCP describes the file.
            TLV root = TLV.Parse(data);
            CardFile f = FromFCP(root != null && root.Tag == 0x62 ? root.Encode() : data);
            if (f.FID == 0) return SW(0x6A80);
            if (Child(currentDF, f.FID) != null) return SW(0x6A89);
            if (f.AID != null && AllFiles(MF).Any(x => x.AID != null && x.AID.SequenceEqual(f.AID))) return SW(0x6A89);
            currentDF.Add(f);
            if (f.IsDF) { currentDF = f; currentEF = null; }
            else currentEF = f;
            return SW(SW_OK);
        }

        private byte[] DeleteFile(byte p1, byte[] data)
        {
            CardFile f;
            if (data.Length == 2)
                f = Child(currentDF, (ushort)((data[0] << 8) | data[1]));
            else
                f = currentEF ?? currentDF;
            if (f == null) return SW(0x6A82);
            if (f == MF) return SW(0x6985);
            f.Parent.Children.Remove(f);
            currentDF = f.Parent;
            currentEF = null;
            return SW(SW_OK);
        }

        private byte[] SetLifeCycle(byte lcs)
        {
            CardFile f = currentEF ?? currentDF;
            f.LCS = lcs;
            return SW(SW_OK);
        }

        /// <summary>
        /// 80 AA: 01 the DFs and 02 the EFs of the current DF (two-byte FIDs), 03 their short
        /// IDs, 04 the memory size and 05 the free memory (four bytes each), 06 the version
        /// data, 09 the state of the password named in the data (83 01 ref).
        /// </summary>
        private byte[] CardInfo(byte p1, byte[] data)
        {
            const int memory = 72 * 1024;
            switch (p1)
            {
                case 0x01:
                case 0x02:
                    return SW(SW_OK, currentDF.Children.Where(f => f.IsDF == (p1 == 0x01)).SelectMany(f => new[] { (byte)(f.FID >> 8), (byte)f.FID }).ToArray());
                case 0x03:
                    return SW(SW_OK, currentDF.Children.Where(f => !f.IsDF).Select(f => (byte)(f.FID & 0x1F)).ToArray());
                case 0x04:
                case 0x05:
                    int used = AllFiles(MF).Sum(f => f.Content.Length + f.Records.Sum(r => r.Length) + f.FCP.Length);
                    int value = p1 == 0x04 ? memory : memory - used;
                    return SW(SW_OK, new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
                case 0x06:
                    return VersionInfo == null ? SW(0x6A88) : SW(SW_OK, VersionInfo);
                case 0x09:
                    TLV t = TLV.Find(TLV.ParseList(data), 0x83);
                    Pin pin = t == null ? null : FindPin(t.Value[0]);
                    if (pin == null) return SW(0x6A88);
                    byte[] info = new TLV(0x83, t.Value).Encode().Concat(new TLV(0x92, new[] { (byte)pin.PukUseCount }).Encode()).ToArray();
                    return SW(SW_OK, new TLV(0xA0, info).Encode());
                default:
                    return SW(0x6A86);
            }
        }
        #endregion

        #region PINs
        /// <summary>
        /// A reference with bit 0x80 names a password of the current DF (or, failing that, of a
        /// DF above it), otherwise a password of the MF; the low bits are its number.
        /// </summary>
        private Pin FindPin(byte reference)
        {
            byte number = (byte)(reference & 0x1F);
            if ((reference & 0x80) == 0)
                return MF.Pins.FirstOrDefault(p => p.Number == number);
            for (CardFile df = currentDF; df != null; df = df.Parent)
            {
                Pin p = df.Pins.FirstOrDefault(x => x.Number == number);
                if (p != null) return p;
            }
            return null;
        }

        private static int Tries(int sw, int n) { return sw | Math.Min(n, 15); }

        /// <summary>
        /// The card-specific status query 80 20: 9000 once verified, 63Cx tries left, 62C1 in
        /// transport state, 63C0 blocked, 6A88 no such PIN.
        /// </summary>
        private byte[] PinStatusHBA(byte reference)
        {
            Pin p = FindPin(reference);
            if (p == null) return SW(0x6A88);
            if (p.Transport) return SW(0x62C1);
            if (p.Retry == 0) return SW(0x63C0);
            if (p.Verified) return SW(SW_OK);
            return SW(Tries(0x63C0, p.Retry));
        }

        /// <summary>
        /// VERIFY without data: 63Cx tries left, 6983 blocked, 6985 transport state.
        /// </summary>
        private byte[] PinStatus(byte reference)
        {
            Pin p = FindPin(reference);
            if (p == null) return SW(0x6A88);
            if (p.Retry == 0) return SW(0x6983);
            if (p.Transport) return SW(0x6985);
            return SW(Tries(0x63C0, p.Retry));
        }

        /// <summary>
        /// A PIN arrives as an ISO 9564 format-2 block (2L digits F...) or as ASCII digits.
        /// </summary>
        private string DecodePin(byte[] block)
        {
            bool format2 = block.Length == 8 && (block[0] >> 4) == 2;
            if (Format2Only && !format2)
                return null;
            if (format2)
            {
                int len = block[0] & 0x0F;
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < len && i < 14; i++)
                {
                    int nibble = (block[1 + i / 2] >> (i % 2 == 0 ? 4 : 0)) & 0x0F;
                    sb.Append((char)('0' + nibble));
                }
                return sb.ToString();
            }
            return Encoding.ASCII.GetString(block);
        }

        /// <summary>
        /// Splits old and new PIN: two format-2 blocks, or ASCII where the old one has the length
        /// of the value it must match.
        /// </summary>
        private void SplitPins(byte[] data, int oldLength, out string sOld, out string sNew)
        {
            if (data.Length == 16 && (data[0] >> 4) == 2 && (data[8] >> 4) == 2)
            {
                sOld = DecodePin(data.Take(8).ToArray());
                sNew = DecodePin(data.Skip(8).ToArray());
                return;
            }
            sOld = sNew = null;
            if (Format2Only)
                return;
            oldLength = Math.Min(oldLength, data.Length);
            sOld = Encoding.ASCII.GetString(data, 0, oldLength);
            sNew = Encoding.ASCII.GetString(data, oldLength, data.Length - oldLength);
        }

        private byte[] WrongPin(Pin p)
        {
            p.Verified = false;
            if (p.Retry > 0) p.Retry--;
            return p.Retry == 0 ? SW(0x63C0) : SW(Tries(0x63C0, p.Retry));
        }

        private byte[] Verify(byte reference, byte[] data)
        {
            Pin p = FindPin(reference);
            if (p == null) return SW(0x6A88);
            if (p.Retry == 0) return SW(0x6983);
            if (p.Transport) return SW(0x6985);
            if (DecodePin(data) != p.Value) return WrongPin(p);
            p.Retry = Pin.MaxRetry;
            p.Verified = true;
            return SW(SW_OK);
        }

        /// <summary>
        /// Old and new PIN; in transport state the old one is the transport PIN, and the change
        /// ends the transport state.
        /// </summary>
        private byte[] ChangeReferenceData(byte p1, byte reference, byte[] data)
        {
            Pin p = FindPin(reference);
            if (p == null) return SW(0x6A88);
            if (p.Retry == 0) return SW(0x6983);
            string expected = p.Transport ? p.TransportValue : p.Value;
            string sOld, sNew;
            SplitPins(data, expected.Length, out sOld, out sNew);
            if (sOld != expected) return WrongPin(p);
            if (sNew == null || sNew.Length < 4 || !sNew.All(char.IsDigit)) return SW(0x6A80);
            p.Value = sNew;
            p.Transport = false;
            p.Retry = Pin.MaxRetry;
            p.Verified = true;
            return SW(SW_OK);
        }

        /// <summary>
        /// P1 00: PUK and new PIN; P1 01: PUK only. A right PUK unblocks the PIN and uses up one
        /// of the PUK's uses.
        /// </summary>
        private byte[] ResetRetryCounter(byte p1, byte reference, byte[] data)
        {
            Pin p = FindPin(reference);
            if (p == null || p.Puk == null) return SW(0x6A88);
            if (p.PukUseCount == 0 || p.PukRetry == 0) return SW(0x6983);
            string sPuk, sNew = null;
            if (p1 == 0x00) SplitPins(data, p.Puk.Length, out sPuk, out sNew);
            else sPuk = DecodePin(data);
            if (sPuk != p.Puk)
            {
                p.PukRetry--;
                return p.PukRetry == 0 ? SW(0x6983) : SW(Tries(0x63C0, p.PukRetry));
            }
            if (sNew != null && (sNew.Length < 4 || !sNew.All(char.IsDigit))) return SW(0x6A80);
            p.PukRetry = 3;
            p.PukUseCount--;
            p.Retry = Pin.MaxRetry;
            p.Verified = false;
            if (sNew != null)
            {
                p.Value = sNew;
                p.Transport = false;
            }
            return SW(SW_OK);
        }
        #endregion
    }

    public static class Program
    {
        /// <summary>
        /// Connects to vpcd and serves it until the connection ends. Each message in either
        /// direction is a two-byte big-endian length and the payload; a one-byte payload from vpcd
        /// is a control: 0 power off, 1 power on, 2 reset, 4 send the ATR.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !Profiles.Names.Contains(args[0]))
            {
                Console.Error.WriteLine("usage: VirtualCard.exe <" + string.Join("|", Profiles.Names) + "> [port] [host]");
                return 2;
            }
            Card card = Profiles.Create(args[0]);
            int port = args.Length > 1 ? int.Parse(args[1]) : 35963;
            string host = args.Length > 2 ? args[2] : "127.0.0.1";
            card.Reset();
            using (TcpClient client = new TcpClient(host, port))
            {
                NetworkStream stream = client.GetStream();
                Console.WriteLine("card " + args[0] + " inserted at " + host + ":" + port);
                while (true)
                {
                    byte[] msg = ReadMessage(stream);
                    if (msg == null) return 0;
                    byte[] answer = null;
                    if (msg.Length == 1)
                    {
                        switch (msg[0])
                        {
                            case 0:
                            case 1:
                            case 2: card.Reset(); break;
                            case 4: answer = card.ATR; break;
                        }
                    }
                    else
                    {
                        answer = card.Process(msg);
                    }
                    if (answer != null)
                    {
                        stream.Write(new[] { (byte)(answer.Length >> 8), (byte)answer.Length }, 0, 2);
                        stream.Write(answer, 0, answer.Length);
                    }
                }
            }
        }

        private static byte[] ReadMessage(Stream s)
        {
            byte[] head = ReadExactly(s, 2);
            if (head == null) return null;
            return ReadExactly(s, (head[0] << 8) | head[1]);
        }

        private static byte[] ReadExactly(Stream s, int n)
        {
            byte[] buf = new byte[n];
            int got = 0;
            while (got < n)
            {
                int r = s.Read(buf, got, n - got);
                if (r <= 0) return null;
                got += r;
            }
            return buf;
        }
    }
}
