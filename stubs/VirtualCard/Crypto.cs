// Stand-in for the smart card: its key operations (see VirtualCard.cs).

using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;

namespace VirtualCard
{
    public partial class Card
    {
        /// <summary>
        /// GET CHALLENGE: fresh random bytes; the first eight are what EXTERNAL AUTHENTICATE
        /// must answer.
        /// </summary>
        private byte[] GetChallenge(int le)
        {
            byte[] r = new byte[le < 0 ? 8 : le];
            random.NextBytes(r);
            challenge = r.Take(8).ToArray();
            return SW(SW_OK, r);
        }

        private static byte[] DES3(byte[] key, byte[] data, bool encrypt)
        {
            using (TripleDES des = TripleDES.Create())
            {
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.None;
                des.Key = key;
                ICryptoTransform t = encrypt ? des.CreateEncryptor() : des.CreateDecryptor();
                return t.TransformFinalBlock(data, 0, data.Length);
            }
        }

        /// <summary>
        /// EXTERNAL AUTHENTICATE: the data must be the last challenge enciphered with the key.
        /// </summary>
        private byte[] ExternalAuthenticate(byte keyId, byte[] data)
        {
            CardKey k;
            if (!Keys.TryGetValue(keyId, out k) || k.DES == null) return SW(0x6A88);
            if (challenge == null) return SW(0x6985);
            bool ok = DES3(k.DES, challenge, true).SequenceEqual(data);
            challenge = null;
            if (!ok)
            {
                k.ErrorCount++;
                return SW(0x6300);
            }
            k.UseCount++;
            return SW(SW_OK);
        }

        /// <summary>
        /// MSE SET: the key named by tag 83 or 84 is used by the next operations.
        /// </summary>
        private byte[] ManageSecurityEnvironment(byte[] data)
        {
            List<TLV> items = TLV.ParseList(data);
            TLV t = TLV.Find(items, 0x83) ?? TLV.Find(items, 0x84);
            CardKey k;
            if (t == null || t.Value.Length != 1 || !Keys.TryGetValue(t.Value[0], out k)) return SW(0x6A88);
            currentKey = k;
            return SW(SW_OK);
        }

        private static BigInteger ToInt(byte[] bigEndian)
        {
            return new BigInteger(bigEndian.Reverse().Concat(new byte[] { 0 }).ToArray());
        }

        private static byte[] FromInt(BigInteger v, int length)
        {
            byte[] le = v.ToByteArray();
            byte[] r = new byte[length];
            for (int i = 0; i < length && i < le.Length; i++) r[length - 1 - i] = le[i];
            return r;
        }

        private static byte[] RSAPrivate(RSAParameters key, byte[] block)
        {
            return FromInt(BigInteger.ModPow(ToInt(block), ToInt(key.D), ToInt(key.Modulus)), key.Modulus.Length);
        }

        /// <summary>
        /// PERFORM SECURITY OPERATION: 9E 9A signs (PKCS#1 v1.5 padding around the data) with an
        /// RSA key; 80 86 / 80 84 decipher (RSA with PKCS#1 v1.5 padding, or TripleDES);
        /// 86 80 / 84 80 encipher with TripleDES.
        /// </summary>
        private byte[] PerformSecurityOperation(byte p1, byte p2, byte[] data)
        {
            int op = (p1 << 8) | p2;
            CardKey k = currentKey;
            if (op == 0x9E9A && (k == null || !k.IsRSA)) k = Keys.Values.FirstOrDefault(x => x.IsRSA);
            if (k == null) return SW(0x6985);
            if (k.LCS != 0x05) return SW(0x6985);
            byte[] result;
            switch (op)
            {
                case 0x9E9A:
                    if (!k.IsRSA) return SW(0x6985);
                    int n = k.RSA.Modulus.Length;
                    if (data.Length > n - 11) return SW(0x6700);
                    byte[] block = new byte[n];
                    block[1] = 0x01;
                    for (int i = 2; i < n - data.Length - 1; i++) block[i] = 0xFF;
                    data.CopyTo(block, n - data.Length);
                    result = RSAPrivate(k.RSA, block);
                    break;
                case 0x8086:
                case 0x8084:
                    if (k.IsRSA)
                    {
                        byte[] plain = RSAPrivate(k.RSA, data);
                        int sep = Array.IndexOf(plain, (byte)0, 2);
                        if (plain[0] != 0 || plain[1] != 2 || sep < 10) return SW(0x6A80);
                        result = plain.Skip(sep + 1).ToArray();
                    }
                    else if (k.DES != null && data.Length % 8 == 0) result = DES3(k.DES, data, false);
                    else return SW(0x6A80);
                    break;
                case 0x8680:
                case 0x8480:
                    if (k.DES == null || data.Length % 8 != 0) return SW(0x6A80);
                    result = DES3(k.DES, data, true);
                    break;
                default:
                    return SW(0x6A86);
            }
            k.UseCount++;
            return SW(SW_OK, result);
        }

        /// <summary>
        /// 80 54: imports an ECC private key: B8 {84 01 id} then 7F48 with the key data.
        /// </summary>
        private byte[] ImportKey(byte[] data)
        {
            List<TLV> items = TLV.ParseList(data);
            TLV crt = TLV.Find(items, 0xB8);
            TLV keyData = TLV.Find(items, 0x7F48);
            TLV id = crt == null ? null : TLV.Find(TLV.ParseList(crt.Value), 0x84);
            if (id == null || keyData == null || TLV.Find(TLV.ParseList(keyData.Value), 0x86) == null) return SW(0x6A80);
            Keys[id.Value[0]] = new CardKey() { ID = id.Value[0], Name = "ECC", KeyData = keyData.Value, LCS = 0x04 };
            return SW(SW_OK);
        }

        /// <summary>
        /// 00 44 21 00: activates the key named by 84 01 id in the data.
        /// </summary>
        private byte[] ActivateKey(byte[] data)
        {
            int i = Array.IndexOf(data, (byte)0x84);
            CardKey k;
            if (i < 0 || i + 2 >= data.Length || data[i + 1] != 1 || !Keys.TryGetValue(data[i + 2], out k)) return SW(0x6A88);
            k.LCS = 0x05;
            return SW(SW_OK);
        }

        /// <summary>
        /// The records of EF.KEYD, one per key: 83 id, 84 name, 8A life cycle, 90 error
        /// counter, 91 use counter.
        /// </summary>
        public List<byte[]> KeyDescriptions()
        {
            return Keys.Values.OrderBy(k => k.ID).Select(k => new TLV(0x30,
                new TLV(0x83, new[] { k.ID }).Encode()
                .Concat(new TLV(0x84, System.Text.Encoding.ASCII.GetBytes(k.Name)).Encode())
                .Concat(new TLV(0x8A, new[] { k.LCS }).Encode())
                .Concat(new TLV(0x90, new[] { (byte)k.ErrorCount }).Encode())
                .Concat(new TLV(0x91, new[] { (byte)(k.UseCount >> 8), (byte)k.UseCount }).Encode()).ToArray()).Encode()).ToList();
        }
    }
}
