using System;

using AlleLio.Cryptography;
using AlleLio.Defines.ASN1;

namespace AlleLio.Cryptography
{
    /// <summary>
    /// Implementierung eines verifizierten X509 Zertifikates.
    /// </summary>
    public class VerifiedCertificate : PKICertificateVerification
    {
        /// <summary>
        /// Konstruktor für den StoredSigner
        /// </summary>
        /// <param name="storedSignerVerification"></param>
        /// <param name="isEECertificate"></param>
        /// <param name="signatureCertificates"></param>
        /// <param name="validityTime"></param>
        /// <param name="parentCertificate"></param>
        /// <param name="ocspCertificate"></param>
        public VerifiedCertificate(IStoredSignerVerification storedSignerVerification, bool isEECertificate,
                                   IVerifiablePKICertificate[] signatureCertificates, DateTime validityTime,
                                   IVerifiedCertificate parentCertificate, IVerifiedCertificate ocspCertificate)
            : base(storedSignerVerification, isEECertificate, signatureCertificates, validityTime, new PathLenValue(0),
                   parentCertificate, ocspCertificate)
        {
        }

        /// <summary>
        /// Konstruktor für das IStoredSignerVerification
        /// </summary>
        /// <param name="storedSignerVerification"></param>
        /// <param name="isEECertificate"></param>
        /// <param name="signatureCertificates"></param>
        /// <param name="validityTime"></param>
        /// <param name="amountOfCAsBelow"></param>
        /// <param name="parentCertificate"></param>
        /// <param name="ocspCertificate"></param>
        public VerifiedCertificate(IStoredSignerVerification storedSignerVerification, bool isEECertificate,
                                   IVerifiablePKICertificate[] signatureCertificates, DateTime validityTime,
                                   PathLenValue amountOfCAsBelow, IVerifiedCertificate parentCertificate,
                                   IVerifiedCertificate ocspCertificate)
            : base(storedSignerVerification, isEECertificate, signatureCertificates, validityTime,
                   amountOfCAsBelow, parentCertificate, ocspCertificate)
        {
        }

        /// <summary>
        /// Konstruktor von Hand
        /// </summary>
        /// <param name="certificate"></param>
        /// <param name="isEECertificate"></param>
        /// <param name="location"></param>
        /// <param name="signatureCertificates"></param>
        /// <param name="validityTime"></param>
        /// <param name="parentCertificate"></param>
        /// <param name="ocspCertificate"></param>
        public VerifiedCertificate(IVerifiableCertificate certificate, bool isEECertificate, LocationEnum location,
                                   IVerifiablePKICertificate[] signatureCertificates, DateTime validityTime,
                                   IVerifiedCertificate parentCertificate, IVerifiedCertificate ocspCertificate)
            : base(certificate, isEECertificate, location, signatureCertificates, validityTime,
                   isEECertificate ? new PathLenValue(0) : new PathLenValue(1), parentCertificate, ocspCertificate)
        {
        }

        /// <summary>
        /// Konstruktor von Hand
        /// </summary>
        /// <param name="certificate"></param>
        /// <param name="isEECertificate"></param>
        /// <param name="location"></param>
        /// <param name="signatureCertificates"></param>
        /// <param name="validityTime"></param>
        /// <param name="amountOfCAsBelow"></param>
        /// <param name="parentCertificate"></param>
        /// <param name="ocspCertificate"></param>
        public VerifiedCertificate(IVerifiableCertificate certificate, bool isEECertificate, LocationEnum location,
                                   IVerifiablePKICertificate[] signatureCertificates, DateTime validityTime,
                                   PathLenValue amountOfCAsBelow, IVerifiedCertificate parentCertificate, IVerifiedCertificate ocspCertificate)
            : base(certificate, isEECertificate, location, signatureCertificates, validityTime, amountOfCAsBelow,
                   parentCertificate, ocspCertificate)
        {
        }        
    }
}
