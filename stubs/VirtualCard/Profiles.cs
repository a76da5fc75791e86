// Stand-in for the smart card: the cards it can be (see VirtualCard.cs).
//
// ATRs: the historical bytes (their number is the low nibble of T0; they end one byte before the
// check byte) read: H0 category (80 TCOS card, 81 health-professional card), H2 manufacturer,
// H3 chip, H4 and H5 the TCOS version or the health card's generation. TCOS 4 uses the short ATR
// 3B 10 96 and reports its version in the card info.

using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace VirtualCard
{
    public static class Profiles
    {
        public static readonly string[] Names = { "HBA", "HBA-transport", "SMCB", "TCOS2", "TCOS3", "TCOS4", "ISO" };

        /// <summary>
        /// The TripleDES key 01 of the TCOS cards.
        /// </summary>
        public static readonly byte[] DESKey = Hex("0123456789ABCDEFFEDCBA98765432100123456789ABCDEF");

        /// <summary>
        /// RSA key 02 (1024 bits): modulus and private exponent; public exponent 65537.
        /// </summary>
        private const string RSAModulus = "E147DE4CBFFEF806F90043135860B1165D372AFD83416FB8224D7BEB846DB7AAB774C39698A9DB8824F9A31652C6E663B3921DD0AB5F3511C5CF769F720836CB14E99AF05ED4FE9B265EA62C68C2782F4A11A0E4BB0540C2C37F811C7B9EF01F3B97097B10E7C61BD726B7C5ECB8ED88FEE39D2F3BB6281C2560CC5A928870AF";
        private const string RSAExponent = "170D359000ED640FC296E6462A7AEA63F171DDB2472600FA84780D401232EFE246176A941456FD21B736DC1B42A91B96041FE5711EB80544264B8E45CE734CB7D5EC04CB74BE51583429A24272BE8D327FC63AAC7A688146ABF104202F92B7ECB209E02A3E02B9FACBC3761625524C85BC6170709E2D4BCFCD6B281A2D5CBC51";

        /// <summary>
        /// The card holder's certificate in EF C000 of the NKS, self-signed with key 02
        /// (CN=Max Muster, O=Praxis Muster).
        /// </summary>
        private const string Certificate = "308202243082018DA00302010202021267300D06092A864886F70D01010B0500302D3113301106035504030C0A4D6178204D757374657231163014060355040A0C0D507261786973204D7573746572301E170D3236313231343036343131375A170D3436313230393036343131375A302D3113301106035504030C0A4D6178204D757374657231163014060355040A0C0D507261786973204D757374657230819F300D06092A864886F70D010101050003818D0030818902818100E147DE4CBFFEF806F90043135860B1165D372AFD83416FB8224D7BEB846DB7AAB774C39698A9DB8824F9A31652C6E663B3921DD0AB5F3511C5CF769F720836CB14E99AF05ED4FE9B265EA62C68C2782F4A11A0E4BB0540C2C37F811C7B9EF01F3B97097B10E7C61BD726B7C5ECB8ED88FEE39D2F3BB6281C2560CC5A928870AF0203010001A3533051301D0603551D0E041604144E0897E664E5CC4B6114E201A8909604189B65C4301F0603551D230418301680144E0897E664E5CC4B6114E201A8909604189B65C4300F0603551D130101FF040530030101FF300D06092A864886F70D01010B050003818100230CDEBAB44C1D457E1B9CEA2CCC4BFB1C5A0F4BE54277F464E8868547A95DB383D05F85B508C097550ADB0330227F988B0558CE3FBF814AB01A7E2DBB4A8C359575FCF4710274C567326371DA7DFA877DB5BCBB61FAFA4C10C1B1ED8B6DEC762050E4A6AA4F337B0AC5B3A11885E469094B750AE687BC2609C04055DD02ACA7";

        public static byte[] Hex(string s)
        {
            s = s.Replace(" ", "");
            return Enumerable.Range(0, s.Length / 2).Select(i => Convert.ToByte(s.Substring(2 * i, 2), 16)).ToArray();
        }

        private static byte[] ATR(params byte[] historical)
        {
            byte[] head = { 0x3B, (byte)(0x90 | historical.Length), 0x11, 0x01 };
            byte[] atr = head.Concat(historical).Concat(new byte[1]).ToArray();
            for (int i = 1; i < atr.Length - 1; i++) atr[atr.Length - 1] ^= atr[i];
            return atr;
        }

        private static byte[] Fcp(params byte[][] items)
        {
            return new TLV(0x62, items.SelectMany(i => i).ToArray()).Encode();
        }

        private static byte[] T(int tag, params byte[] value) { return new TLV(tag, value).Encode(); }

        private static byte[] Id(ushort fid) { return new[] { (byte)(fid >> 8), (byte)fid }; }

        public static CardFile DF(ushort fid, string aid)
        {
            return Card.FromFCP(Fcp(T(0x82, 0x38), T(0x83, Id(fid)), aid == null ? new byte[0] : T(0x84, Hex(aid))));
        }

        public static CardFile EF(ushort fid, byte[] content)
        {
            CardFile f = Card.FromFCP(Fcp(T(0x80, Id((ushort)content.Length)), T(0x82, 0x01), T(0x83, Id(fid)), T(0x88)));
            f.Content = content;
            return f;
        }

        public static CardFile RecordEF(ushort fid, int recordLength, int maxRecords, params byte[][] records)
        {
            CardFile f = Card.FromFCP(Fcp(T(0x80, Id((ushort)(recordLength * maxRecords))), T(0x82, 0x04, 0x41, (byte)(recordLength >> 8), (byte)recordLength, (byte)maxRecords), T(0x83, Id(fid)), T(0x88)));
            f.Records.AddRange(records);
            return f;
        }

        private static byte[] DirEntry(string aid, string label)
        {
            return T(0x61, T(0x4F, Hex(aid)).Concat(T(0x50, Encoding.ASCII.GetBytes(label))).ToArray());
        }

        private static Pin Pin(byte number, string value, string puk)
        {
            return new Pin() { Number = number, Value = value, Puk = puk };
        }

        /// <summary>
        /// A health-professional card: EF.DIR naming its applications, card number in EF.GDO, PIN
        /// 01 with PUK in the MF, and a second PIN (reference 81) with its PUK in the DF of the
        /// second application.
        /// </summary>
        private static Card HealthCard(string cardNumber, string secondAid, params byte[][] applications)
        {
            Card c = new Card() { ATR = ATR(0x81, 0x00, 0x05, 0xFF, 0x03, 0x00, 0x00, 0x00), Format2Only = true };
            c.MF = DF(0x3F00, null);
            c.MF.Add(RecordEF(0x2F00, 64, 4, applications));
            c.MF.Add(EF(0x2F01, T(0xD3, Encoding.ASCII.GetBytes("TSYSITCOSFC20100"))));
            c.MF.Add(EF(0x2F02, T(0x5A, Hex(cardNumber))));
            c.MF.Pins.Add(Pin(0x01, "123456", "12345678"));
            CardFile second = c.MF.Add(DF(0x0300, secondAid));
            second.Pins.Add(Pin(0x01, "654321", "87654321"));
            return c;
        }

        /// <summary>
        /// A TCOS card: EF.DIR with the application labels, EF.GDO, a global PIN, the TripleDES
        /// key 01, an RSA key 02 whose public key is in EF 4531 of the NKS application and whose
        /// certificate is in EF C000, and EF.KEYD (0013) describing the keys.
        /// </summary>
        private static Card TcosCard(byte[] atr, byte[] versionInfo, string label)
        {
            Card c = new Card() { ATR = atr, VersionInfo = versionInfo };
            c.MF = DF(0x3F00, null);
            c.MF.Add(RecordEF(0x2F00, 64, 8, DirEntry("D2760000030102", label)));
            c.MF.Add(EF(0x2F02, T(0x5A, Hex("89490100001234567890"))));
            c.MF.Pins.Add(Pin(0x00, "123456", "12345678"));
            CardFile nks = c.MF.Add(DF(0x4000, "D2760000030102"));
            nks.Pins.Add(Pin(0x01, "234567", "23456789"));

            c.Keys[0x01] = new CardKey() { ID = 0x01, Name = "DES3", DES = DESKey };
            c.Keys[0x02] = new CardKey() { ID = 0x02, Name = "RSA", IsRSA = true, RSA = new RSAParameters() { Modulus = Hex(RSAModulus), Exponent = Hex("010001"), D = Hex(RSAExponent) } };
            nks.Add(EF(0x4531, new TLV(0x7F49, T(0x81, Hex(RSAModulus)).Concat(T(0x82, Hex("010001"))).ToArray()).Encode()));
            nks.Add(EF(0xC000, Hex(Certificate)));
            CardFile keyd = c.MF.Add(RecordEF(0x0013, 128, 16));
            keyd.RecordSource = c.KeyDescriptions;
            return c;
        }

        /// <summary>
        /// A VFS file table entry: version 1, size, flags (08 directory), access (1 public,
        /// else protected), record number, container, secret, file and directory name.
        /// </summary>
        private static byte[] VfsEntry(int size, byte flags, byte access, byte record, byte container, ushort secret, string name, string dir)
        {
            byte[] e = new byte[34];
            e[0] = 1;
            e[1] = (byte)(size >> 24); e[2] = (byte)(size >> 16); e[3] = (byte)(size >> 8); e[4] = (byte)size;
            e[5] = flags; e[6] = access; e[7] = 0; e[8] = record; e[9] = container;
            e[10] = (byte)(secret >> 8); e[11] = (byte)secret;
            Encoding.ASCII.GetBytes(name).CopyTo(e, 16);
            Encoding.ASCII.GetBytes(dir).CopyTo(e, 25);
            return e;
        }

        /// <summary>
        /// The MS-CSP application MSCP: the TSEC key map 80FF (16 free records), the TSEC file
        /// 80FD, the virtual file 8080, and the card's virtual file system: system file 8041
        /// (container 0 on secret 0901), file table 8042, public records 8043 and protected
        /// records 8044.
        /// </summary>
        private static void CspApplication(CardFile mf)
        {
            CardFile mscp = mf.Add(DF(0x5000, "4D534350"));
            byte[] tsec = new byte[2 + 16 * 32];
            tsec[1] = 0x01;
            for (int i = 0; i < 16; i++)
            {
                byte[] r = Hex("FF4E0000" + "1D2200004331534453490007D2760000030C01000000000000000000");
                r[2] = (byte)(i + 1); r[3] = (byte)(0x81 + i);
                r.CopyTo(tsec, 2 + i * 32);
            }
            mscp.Add(EF(0x80FF, tsec));
            mscp.Add(EF(0x80FD, new byte[102]));
            mscp.Add(EF(0x8080, new byte[5]));
            byte[] system = new byte[3 + 16 + 32 * 6];
            system[0] = 1; system[1] = 0x53; system[2] = 0x43;
            byte[] container0 = { 1, 0x01, 0x09, 0x01, 0x01, 0x01 };
            container0.CopyTo(system, 19);
            mscp.Add(EF(0x8041, system));
            byte[] guid = Encoding.Unicode.GetBytes("8949010000123456789-DF02-C000");
            byte[] cmap = new byte[86];
            guid.CopyTo(cmap, 0);
            cmap[80] = 0x03; cmap[84] = 0x00; cmap[85] = 0x08;
            byte[] cert = Hex("308203A0A003020102");
            byte[][] table = {
                VfsEntry(0, 0x08, 1, 0, 0, 0, "mscp", ""),
                VfsEntry(16, 0, 1, 1, 0, 0, "cardid", ""),
                VfsEntry(6, 0, 1, 2, 0, 0, "cardcf", ""),
                VfsEntry(86, 0, 1, 3, 0, 0, "cmapfile", "mscp"),
                VfsEntry(cert.Length, 0, 1, 4, 0, 0, "kxc00", "mscp"),
                VfsEntry(256, 0, 2, 1, 0, 0x0901, "ksec00", "mscp") };
            mscp.Add(EF(0x8042, new byte[] { 1, (byte)table.Length }.Concat(table.SelectMany(e => e)).ToArray()));
            mscp.Add(RecordEF(0x8043, 255, 8, Hex("89490100001234567890000000000000"), new byte[6], cmap, cert));
            mscp.Add(RecordEF(0x8044, 256, 8, Enumerable.Range(0, 256).Select(i => (byte)i).ToArray()));
        }

        public static Card Create(string name)
        {
            Card c;
            switch (name)
            {
                case "HBA":
                    return HealthCard("80276001081234567890", "D27600006601", DirEntry("D27600014601", "HBA"), DirEntry("D27600006601", "QES"));
                case "HBA-transport":
                    c = HealthCard("80276001081234567890", "D27600006601", DirEntry("D27600014601", "HBA"), DirEntry("D27600006601", "QES"));
                    c.MF.Pins[0].Transport = true;
                    c.MF.Pins[0].TransportValue = "000000";
                    return c;
                case "SMCB":
                    return HealthCard("80276001731234567890", "D27600014607", DirEntry("D27600014607", "SMC-B"));
                case "TCOS2":
                    return TcosCard(ATR(0x80, 0x00, 0x05, 0x60, 0x02, 0x00, 0x00, 0x00), null, "NKS V2.2");
                case "TCOS3":
                    c = TcosCard(ATR(0x80, 0x00, 0x05, 0x6D, 0x03, 0x01, 0x00, 0x00), Hex("056D0000000000000303010000"), "NKS V3.0");
                    CspApplication(c.MF);
                    return c;
                case "TCOS4":
                    // ECC keys are held in records of EF 5100; key 03 waits to be activated.
                    c = TcosCard(new byte[] { 0x3B, 0x10, 0x96 }, Hex("05FF0000000000000C03040000"), "TCKEY V1.1");
                    c.MF.Children.First(f => f.IsDF).Add(RecordEF(0x5100, 128, 4, new byte[0], new byte[0], new byte[0], new byte[0]));
                    c.Keys[0x03] = new CardKey() { ID = 0x03, Name = "ECC", LCS = 0x04 };
                    return c;
                default:
                    // A plain ISO card: no TCOS commands (CLA 80 unknown), one data file.
                    c = new Card() { ATR = new byte[] { 0x3B, 0x02, 0x14, 0x50 }, Proprietary = false };
                    c.MF = DF(0x3F00, null);
                    c.MF.Add(EF(0x0101, Encoding.ASCII.GetBytes("ISO 7816 card")));
                    return c;
            }
        }
    }
}
