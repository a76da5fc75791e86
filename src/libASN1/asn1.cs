namespace libASN1
{
    /// <summary>
    /// Base of the ASN.1 objects that the attribute definitions hand out.
    /// </summary>
    public abstract class asn1
    {
    }

    /// <summary>
    /// An OBJECT IDENTIFIER given in dotted form, e.g. "1.3.6.1.5.5.7.3.2".
    /// </summary>
    public class asn1ObjectIdentifier : asn1
    {
        private string myOID;

        public asn1ObjectIdentifier(string sOID)
        {
            myOID = sOID;
        }
    }

    /// <summary>
    /// The X.509 key usage bits (RFC 5280); a definition names one of them. invalid stands for
    /// a name that is none of them.
    /// </summary>
    public enum KeyUsage
    {
        invalid = -1,
        digitalSignature = 0,
        nonRepudiation = 1,
        keyEncipherment = 2,
        dataEncipherment = 3,
        keyAgreement = 4,
        keyCertSign = 5,
        cRLSign = 6,
        encipherOnly = 7,
        decipherOnly = 8
    }
}
