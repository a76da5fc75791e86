/*
 * Exercises the key operations of TCOS2, TCOS3 and TCOS4 cards and compares the card results with
 * local .NET cryptography. CardKeys supplies the shared pieces: a TripleDES helper matching the
 * card's symmetric key, the RSA public key read from the card, and a lookup of a key's EF.KEYD
 * record. The tests change key states and files in sequence, so later assertions depend on the
 * earlier steps of the same test.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using libPCSC;
using libSmartCard;
using libSmartCard.Types;
using Xunit;

namespace Tests.libSmartCard
{
    /// <summary>
    /// The TCOS cards' keys: TripleDES key 01 (its value is the stand-in's) and RSA key 02, whose
    /// public key is in EF 4531; EF.KEYD (0013) describes them.
    /// </summary>
    public class CardKeys
    {
        /// <summary>
        /// 24 bytes select the three-key form of TripleDES; every comparison with card output
        /// depends on this matching the card's key 01.
        /// </summary>
        public static readonly byte[] DESKey = HelperClass.HexStringToByte("0123456789ABCDEFFEDCBA98765432100123456789ABCDEF");

        /// <summary>
        /// ECB with no padding encrypts each 8-byte block on its own, so data must be a multiple of
        /// 8 bytes or TransformFinalBlock throws; 16 bytes in give exactly 16 bytes out.
        /// </summary>
        public static byte[] DES3(byte[] data, bool encrypt)
        {
            using (TripleDES des = TripleDES.Create())
            {
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.None;
                des.Key = DESKey;
                ICryptoTransform t = encrypt ? des.CreateEncryptor() : des.CreateDecryptor();
                return t.TransformFinalBlock(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Takes tag 0x81 of the TLV as modulus and 0x82 as exponent; the card is left with EF 4531
        /// selected.
        /// </summary>
        public static RSACryptoServiceProvider PublicKey(SmartCard card)
        {
            card.SelectApplicationbyAppID("D2760000030102");
            card.SelectFilebyID("4531");
            TLVObject key = new TLVObject(card.readBinaryFile().Response);
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(new RSAParameters() { Modulus = key.getSubObject(0x81).Value, Exponent = key.getSubObject(0x82).Value });
            return rsa;
        }

        /// <summary>
        /// Reads EF.KEYD from record 1 upward and returns the first record whose KeyID starts with
        /// keyId. The first unreadable record ends the scan with null, so a key absent from three
        /// records returns null when record 4 fails. The MF is selected first because 0013 is
        /// listed there.
        /// </summary>
        public static KeyDRecord Status(SmartCard card, byte keyId)
        {
            card.SelectMF();
            card.SelectFilebyID(0x0013);
            for (int i = 1; ; i++)
            {
                CardResponse r = card.readRecord(i);
                if (!r.Success) return null;
                KeyDRecord k = new KeyDRecord(r.Response);
                if (k.KeyID[0] == keyId) return k;
            }
        }
    }

    public class TCOS2KeyTests : IClassFixture<TCOS2Card>
    {
        private readonly SmartCard card = new CardFactory().Connect(StandIn.Reader);

        [Fact]
        public void AuthenticatesWithTheCardsChallenge()
        {
            // Each getRandom replaces the challenge the card holds: a response built from the
            // first challenge fails once the second was fetched, and only the latest is accepted.
            byte[] first = card.getRandom(8).Response;
            Assert.Equal(8, first.Length);
            byte[] challenge = card.getRandom(8).Response;
            Assert.NotEqual(first, challenge);
            Assert.False(card.ExternalAuthenticate(0x01, CardKeys.DES3(first, true)).Success);
            challenge = card.getRandom(8).Response;
            Assert.True(card.ExternalAuthenticate(0x01, CardKeys.DES3(challenge, true)).Success);
        }

        [Fact]
        public void DeciphersWithTheSymmetricKey()
        {
            // Bytes 1 to 16 fill two 8-byte blocks, as DES3 without padding needs.
            byte[] plain = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            Assert.Equal(plain, card.SKCrypt(0x01, 0x01, CardKeys.DES3(plain, true), true).Response);
            Assert.Equal(plain, ((SmartCard_TCOS2)card).DoDES3(false, 0x01, 0x01, CardKeys.DES3(plain, true)).Response);
            // Differs from the successful MSESet in SignsAndDeciphersWithTheRSAKey only in its
            // second argument, 0x09 instead of 0x02, and is expected to fail.
            Assert.False(card.MSESet(0x00, 0x09, 0x84, 0x41, 0xB8, false).Success);
        }

        [Fact]
        public void SignsAndDeciphersWithTheRSAKey()
        {
            RSACryptoServiceProvider rsa = CardKeys.PublicKey(card);
            byte[] hash = SHA256.Create().ComputeHash(new byte[] { 1, 2, 3 });
            // The DER DigestInfo header for SHA-256 (19 bytes) followed by the 32-byte hash, 51
            // bytes in all, is what VerifyHash with PKCS #1 v1.5 expects the signature to cover.
            byte[] digestInfo = HelperClass.HexStringToByte("3031300D060960864801650304020105000420").Concat(hash).ToArray();
            byte[] signature = card.SignData(digestInfo, false).Response;
            Assert.True(rsa.VerifyHash(hash, CryptoConfig.MapNameToOID("SHA256"), signature));

            // MSESet must succeed before SignData with true deciphers; rsa.Encrypt with false pads
            // with PKCS #1 v1.5 rather than OAEP.
            Assert.True(card.MSESet(0x00, 0x02, 0x84, 0x41, 0xB8, false).Success);
            byte[] secret = { 0x53, 0x45, 0x43, 0x52, 0x45, 0x54 };
            Assert.Equal(secret, card.SignData(rsa.Encrypt(secret, false), true).Response);
            Assert.Equal(2, SBConvert.BytesToInt(CardKeys.Status(card, 0x02).BZ));
        }
    }

    public class TCOS3KeyTests : IClassFixture<TCOS3Card>
    {
        private readonly SmartCard card = new CardFactory().Connect(StandIn.Reader);
        /// <summary>
        /// n consecutive values from seed, e.g. Bytes(4, 40) is {40, 41, 42, 43}; different seeds
        /// keep the import arguments distinct.
        /// </summary>
        private static byte[] Bytes(int n, int seed) { return Enumerable.Range(seed, n).Select(i => (byte)i).ToArray(); }

        [Fact]
        public void EnciphersAndDeciphersWithTripleDES()
        {
            byte[] plain = Bytes(16, 40);
            byte[] cipher = card.DoDES3(true, 0x01, 0x01, plain).Response;
            Assert.Equal(CardKeys.DES3(plain, true), cipher);
            Assert.Equal(plain, card.DoDES3(false, 0x01, 0x01, cipher).Response);
        }

        [Fact]
        public void ImportsAnECCKey()
        {
            // A freshly imported key 05 is expected to start OperationalDeactivated.
            Assert.True(card.ImportKeyData(0x05, Bytes(8, 0), Bytes(32, 1), Bytes(32, 2), Bytes(32, 3), Bytes(65, 4), Bytes(32, 5), Bytes(32, 6), new byte[] { 1 }, "").Success);
            KeyDRecord status = CardKeys.Status(card, 0x05);
            Assert.Equal((byte)LifeCycleStatus.OperationalDeactivated, status.LifeCycle);

            card.SelectApplicationbyAppID("D2760000030102");
            // readBinaryFile below runs without a further select, so createFile is expected to
            // leave the new 300-byte file C300 selected.
            Assert.True(card.createFile(card.createBinaryFCP(300, 0xC300, 0, LifeCycleStatus.OperationalActivated, InternalFileType.DataFile, false, false, ACL.TCOS3_ALL)).Success);
            Assert.True(card.ImportPublicKeyData(Bytes(8, 0), Bytes(32, 1), Bytes(32, 2), Bytes(32, 3), Bytes(65, 4), Bytes(32, 5), Bytes(65, 7), new byte[] { 1 }, "").Success);
            TLVObject key = new TLVObject(card.readBinaryFile().Response);
            // The seventh argument lands under tag 0x86, as it does in the TCOS4 record.
            Assert.Equal(Bytes(65, 7), key.getSubObject(0x86).Value);
        }
    }

    public class TCOS4KeyTests : IClassFixture<TCOS4Card>
    {
        private readonly SmartCard card = new CardFactory().Connect(StandIn.Reader);

        [Fact]
        public void ActivatesAndImportsKeys()
        {
            // Key 03 moves from OperationalDeactivated to OperationalActivated, while key 09
            // cannot be activated.
            Assert.Equal((byte)LifeCycleStatus.OperationalDeactivated, CardKeys.Status(card, 0x03).LifeCycle);
            Assert.True(card.activateKey(0xB6, 0x03).Success);
            Assert.Equal((byte)LifeCycleStatus.OperationalActivated, CardKeys.Status(card, 0x03).LifeCycle);
            Assert.False(card.activateKey(0xB6, 0x09).Success);

            card.SelectApplicationbyAppID("D2760000030102");
            card.SelectFilebyID("5100");
            byte[] d = Enumerable.Repeat((byte)0x11, 32).ToArray();
            // With record "1" the key goes into record 1 of EF 5100 as TLV 0x86: tag, length 0x20
            // and 32 bytes, 34 in all. An empty record argument throws NotImplementedException.
            Assert.True(card.ImportKeyData(0x03, null, null, null, null, null, null, d, null, "1").Success);
            Assert.Equal(TLVObject.generateTLVObject(0x86, d), card.readRecord(1).Response);
            Assert.Throws<NotImplementedException>(() => card.ImportKeyData(0x03, null, null, null, null, null, null, d, null, ""));
            Assert.True(card.ImportPublicKeyData(new byte[] { 0x2A }, null, null, null, null, null, new byte[] { 0x04, 0x01 }, null, "2").Success);
            // 7F49 with length 7 wraps 06 01 2A, the first argument as an OID, and 86 02 04 01,
            // the seventh argument; 3 + 4 = 7.
            Assert.Equal(HelperClass.HexStringToByte("7F49070601 2A86020401".Replace(" ", "")), card.readRecord(2).Response);
            Assert.True(card.eraseRecord("1").Success);
            // Erasing zeroes record 1 but keeps its 34-byte length.
            Assert.Equal(new byte[34], card.readRecord(1).Response);
        }
    }
}
