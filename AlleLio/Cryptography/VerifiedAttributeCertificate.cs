using System;
using AlleLio.Cryptography.X509;

namespace AlleLio.Cryptography
{
    /// <summary>
    /// Für Fälle, in denen das verifizierte Zertifikat benötigt wird
    /// </summary>
    public class VerifiedAttributeCertificate : AttributeCertificateVerification
    {
        /// <summary>
        /// Constructs an attribute certificate verification, which is verified immediately
        /// </summary>
        /// <param name="storedSignerVerification"></param>
        /// <param name="isEECertificate"></param>
        /// <param name="signatureCertificates"></param>
        /// <param name="l_VerifiedSignerCertificate"></param>
        public VerifiedAttributeCertificate(IStoredSignerVerification storedSignerVerification, bool isEECertificate,
                                            IVerifiablePKICertificate[] signatureCertificates,
                                            VerifiedCertificate l_VerifiedSignerCertificate)
            : base(storedSignerVerification, isEECertificate, signatureCertificates, l_VerifiedSignerCertificate)
        {
        }

        /// <summary>
        /// Unlike the stored-signer constructor, this one takes an explicit reference time, which
        /// is passed on as the validity time.
        /// </summary>
        public VerifiedAttributeCertificate(IVerifiableCertificate certificate, bool isEECertificate, LocationEnum location,
                                            IVerifiablePKICertificate[] signatureCertificates,
                                            VerifiedCertificate l_VerifiedSignerCertificate, DateTime l_RefTime)
            : base(certificate, isEECertificate, location, signatureCertificates, l_VerifiedSignerCertificate, l_RefTime)
        {
        }
    }
}
