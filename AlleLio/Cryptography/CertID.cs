/*
 * Builds the OCSP certificate identifier sequence: a SHA-1 algorithm identifier with NULL
 * parameters, the issuer name hash, the issuer key hash and the serial number. The certificate
 * overload takes both hashes from the issuer certificate's subject name and public key info.
 */
namespace AlleLio.Cryptography
{
    using Org.BouncyCastle.Math;
    using AlleLio.Cryptography.OID;

    public class CertId : AsnSequence
    {
        public CertId(TLVNode node) : base(node)
        {
        }

        public CertId(Certificate issuer, BigInteger serialNumber)
            : base(GetCertId(issuer, serialNumber))
        {
        }

        public CertId(byte[] issuerNameHash, byte[] issuerPublicKeyHash, BigInteger serialNumber)
            : base(GetCertId(issuerNameHash, issuerPublicKeyHash, serialNumber))
        {
        }

        public static TLVNode GetCertId(Certificate issuer, BigInteger serialNumber)
        {
            byte[] issuerNameHash = issuer.SubjectNameHash;
            byte[] issuerPublicKeyHash = issuer.SubjectPublicKeyInfoHash;
            return GetCertId(issuerNameHash, issuerPublicKeyHash, serialNumber);
        }

        public static TLVNode GetCertId(byte[] issuerNameHash, byte[] issuerPublicKeyHash, BigInteger serialNumber)
        {
            // The algorithm identifier is fixed to SHA-1, so the supplied hashes must be SHA-1
            // digests for a responder to match them. Nothing here computes or checks those hashes.
            AsnSequence hashAlgo = new AsnSequence();
            AsnObjectIdentifier hashOid = new Sha1HashAlgorithm();
            AsnNull hashParameter = new AsnNull();
            hashAlgo.ChildNodes = new TLVNode[] { hashOid, hashParameter };
            AsnOctetString issuerNameHashOc = new AsnOctetString(issuerNameHash);
            AsnOctetString issuerPublicKeyHashOc = new AsnOctetString(issuerPublicKeyHash);
            AsnInteger serialAsn = new AsnInteger(serialNumber);
            TLVNode certId = new AsnSequence(new TLVNode[] { hashAlgo, issuerNameHashOc, issuerPublicKeyHashOc, serialAsn });
            return certId;
        }
    }
}
