using System;
using libPCSC;
using libSmartCard;

namespace libInterface
{
    /// <summary>
    /// One key slot on the card: the application, the files (or records) holding the certificate
    /// and the public key, the ECC key size (0 for RSA) and whether the certificate file may be
    /// deleted.
    /// </summary>
    public class KeyInfo
    {
        public const string ECC = "ECC";

        public KeyInfo(string sAid, string sCertificateFile, string sCertificateRecord, string sPublicKeyFile, string sPublicKeyRecord, int iKeysizeinBitsECC, bool bCertDeletable)
        {
            Aid = sAid;
            CertificateFile = sCertificateFile;
            CertificateRecord = sCertificateRecord;
            PublicKeyFile = sPublicKeyFile;
            PublicKeyRecord = sPublicKeyRecord;
            KeysizeinBitsECC = iKeysizeinBitsECC;
            CertDeletable = bCertDeletable;
        }

        public string Aid { get; private set; }
        public string CertificateFile { get; private set; }
        /// <summary>
        /// Record number as decimal text; "" for a transparent file.
        /// </summary>
        public string CertificateRecord { get; private set; }
        public bool RecordOriented { get { return CertificateRecord != ""; } }
        public string PublicKeyFile { get; private set; }
        public string PublicKeyRecord { get; private set; }
        public int KeysizeinBitsECC { get; private set; }
        public bool CertDeletable { get; private set; }
    }

    /// <summary>
    /// An ECC key to be placed on the card: its size and its public key (the point 04 x y).
    /// </summary>
    public class ECCBundle
    {
        public ECCBundle(int iKeySizeInBits, byte[] PublicKey)
        {
            KeySizeInBits = iKeySizeInBits;
            bPublicKey = PublicKey;
        }

        public int KeySizeInBits { get; private set; }
        public byte[] bPublicKey;
    }

    public static class CertHelper
    {
        public static bool equalByteArray(byte[] a, byte[] b)
        {
            return HelperClass.EqualArray(a, b);
        }

        /// <summary>
        /// True when needle occurs in haystack, e.g. a key's modulus in a certificate's encoded
        /// public key.
        /// </summary>
        public static bool ContainsByteArray(byte[] haystack, byte[] needle)
        {
            if (haystack == null || needle == null || needle.Length == 0)
                return false;
            for (int i = 0; i + needle.Length <= haystack.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && haystack[i + j] == needle[j])
                    j++;
                if (j == needle.Length)
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Reads public keys from the card. They are stored as 7F49 templates: 81 modulus and 82
    /// exponent for RSA, 86 the point for ECC.
    /// </summary>
    public static class KeyManager
    {
        /// <summary>
        /// The public key in the given file (or record) of the application: with bAsTLV as stored,
        /// else only the key value (86 for ECC, 81 for RSA). Null when it cannot be read.
        /// </summary>
        public static byte[] ReadPublicKeyData(SmartCard myCard, string FIDPublic, string sCurveType, string AID, string RNR, bool bAsTLV)
        {
            myCard.BeginTransaction();
            try
            {
                if (!myCard.SelectApplicationbyAppID(AID).Success || !myCard.SelectFilebyID(FIDPublic).Success)
                    return null;
                CardResponse r = string.IsNullOrEmpty(RNR) ? myCard.readBinaryFile() : myCard.readRecordIntNr(RNR);
                if (!r.Success)
                    return null;
                if (bAsTLV)
                    return r.Response;
                TLVObject key = new TLVObject(r.Response).getSubObject(sCurveType == KeyInfo.ECC ? 0x86 : 0x81);
                return key == null ? null : key.Value;
            }
            finally
            {
                myCard.EndTransaction();
            }
        }

        public static byte[] getPublicKeyData(SmartCard myCard, KeyInfo k, bool bAsTLV)
        {
            return ReadPublicKeyData(myCard, k.PublicKeyFile, k.KeysizeinBitsECC > 0 ? KeyInfo.ECC : "", k.Aid, k.PublicKeyRecord, bAsTLV);
        }
    }
}
