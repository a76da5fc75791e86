/*
 * Holds one set of elliptic-curve domain parameters together with a name and an OID. The
 * constructor fixes all of them, and they are exposed read-only. EqualCurve checks raw curve
 * parameters against an instance, and two static properties return ready-made instances of
 * standard named curves to compare against.
 */
using libPCSC;

namespace libSmartCard.Utility
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ECParams
    {
        private string name;
        /// <summary>
        /// Arrays are kept by reference: the constructor stores the caller's arrays and the getters
        /// hand out the same objects. Changing an array from either side therefore changes this
        /// instance.
        /// </summary>
        private byte[] primeModulus;
        private byte[] firstCoefficient;
        private byte[] secondCoefficient;
        private byte[] basePointG;
        private byte[] orderN;
        private byte[] cofactorH;
        private byte[] oid;

        public string Name
        {
            get
            {
                return name;
            }
        }

        public byte[] PrimeModulus
        {
            get
            {
                return primeModulus;
            }
        }

        public byte[] FirstCoefficient
        {
            get
            {
                return firstCoefficient;
            }
        }

        public byte[] SecondCoefficient
        {
            get
            {
                return secondCoefficient;
            }
        }

        public byte[] BasePointG
        {
            get
            {
                return basePointG;
            }
        }

        public byte[] OrderN
        {
            get
            {
                return orderN;
            }
        }

        public byte[] CofactorH
        {
            get
            {
                return cofactorH;
            }
        }

        public byte[] OID
        {
            get
            {
                return oid;
            }
        }

        /// <summary>
        /// Compares the six numeric parameters with HelperClass.EqualArray and stops at the first
        /// mismatch. Name and OID take no part, so parameters read without an OID can still be
        /// matched to a named curve.
        /// </summary>
        public bool EqualCurve(byte[] PrimeModulus, byte[] FirstCoefficient, byte[] SecondCoefficient, byte[] BasePointG, byte[] OrderN, byte[] CofactorH)
        {
            return 
                HelperClass.EqualArray(this.primeModulus, PrimeModulus) &&
                HelperClass.EqualArray(this.firstCoefficient, FirstCoefficient) &&
                HelperClass.EqualArray(this.secondCoefficient, SecondCoefficient) &&
                HelperClass.EqualArray(this.basePointG, BasePointG) &&
                HelperClass.EqualArray(this.orderN, OrderN) &&
                HelperClass.EqualArray(this.cofactorH, CofactorH);

        }

        /// <summary>
        /// OID is the second argument but is stored last. Callers must keep the order name, OID,
        /// prime, first and second coefficient, base point, order, cofactor.
        /// </summary>
        public ECParams(string Name, byte[] OID, byte[] PrimeModulus, byte[] FirstCoefficient, byte[] SecondCoefficient, byte[] BasePointG, byte[] OrderN, byte[] CofactorH)
        {
            this.name = Name;
            this.primeModulus = PrimeModulus;
            this.firstCoefficient = FirstCoefficient;
            this.secondCoefficient = SecondCoefficient;
            this.basePointG = BasePointG;
            this.orderN = OrderN;
            this.cofactorH = CofactorH;
            this.oid = OID;
        }

        // Set of some well-known parameters

        /// <summary>
        /// NIST (X9.62) secp256r1
        /// </summary>
        public static ECParams secp256r1
        {
            // Each access builds a new instance from the hex strings, so callers never share or
            // alter one stored copy. Two results are therefore never the same object, and
            // comparing them needs EqualCurve rather than reference equality.
            get
            {
                return new ECParams(
                    "secp256r1",
                    HelperClass.HexStringToByte("2A8648CE3D030107"),
                    HelperClass.HexStringToByte("FFFFFFFF00000001000000000000000000000000FFFFFFFFFFFFFFFFFFFFFFFF"),
                    HelperClass.HexStringToByte("FFFFFFFF00000001000000000000000000000000FFFFFFFFFFFFFFFFFFFFFFFC"),
                    HelperClass.HexStringToByte("5AC635D8AA3A93E7B3EBBD55769886BC651D06B0CC53B0F63BCE3C3E27D2604B"),
                    HelperClass.HexStringToByte("046B17D1F2E12C4247F8BCE6E563A440F277037D812DEB33A0F4A13945D898C2964FE342E2FE1A7F9B8EE7EB4A7C0F9E162BCE33576B315ECECBB6406837BF51F5"),
                    HelperClass.HexStringToByte("FFFFFFFF00000000FFFFFFFFFFFFFFFFBCE6FAADA7179E84F3B9CAC2FC632551"),
                    HelperClass.HexStringToByte("01")
                    );
            }
        }
        /// <summary>
        ///  Brainpool brainpoolP256r1
        /// </summary>
        public static ECParams brainpoolP256r1
        {
            // Built the same way as secp256r1, with its arguments in the constructor's order.
            get
            {
                return new ECParams(
                    "brainpoolP256r1",
                    HelperClass.HexStringToByte("2B2403030208010107"),
                    HelperClass.HexStringToByte("A9FB57DBA1EEA9BC3E660A909D838D726E3BF623D52620282013481D1F6E5377"),
                    HelperClass.HexStringToByte("7D5A0975FC2C3057EEF67530417AFFE7FB8055C126DC5C6CE94A4B44F330B5D9"),
                    HelperClass.HexStringToByte("26DC5C6CE94A4B44F330B5D9BBD77CBF958416295CF7E1CE6BCCDC18FF8C07B6"),
                    HelperClass.HexStringToByte("048BD2AEB9CB7E57CB2C4B482FFC81B7AFB9DE27E1E3BD23C23A4453BD9ACE3262547EF835C3DAC4FD97F8461A14611DC9C27745132DED8E545C1D54C72F046997"),
                    HelperClass.HexStringToByte("A9FB57DBA1EEA9BC3E660A909D838D718C397AA3B561A6F7901E0E82974856A7"),
                    HelperClass.HexStringToByte("01")
                    );
            }
        }
    }
}
