/*
 * Verification of an X.509 PKI certificate built on AbstractCertificateVerification. Constructors
 * take the certificate either from a stored signer verification or directly with a location,
 * together with a validity time, the path length value below, and optional parent and OCSP
 * certificates. IsSelfSignedRoot is computed on first use and then stored behind a flag. Errors
 * adds at most one key-usage message, chosen from KeyUsageStatus, to the errors the base class
 * collects; Warnings passes the base warnings through unchanged.
 */
using System;
using System.DirectoryServices;

using AlleLio.Cryptography;
using AlleLio.Defines.ASN1;
using AlleLio.Defines.PKCS.PKCS10;
using AlleLio.Defines.PKCS.PKCS7;
using AlleLio.Defines.Navigator.CommercialRegister;

namespace AlleLio.Cryptography
{
    /// <summary>
    /// Implementierung des verifizierten PKI Zertifikats
    /// </summary>
    public class PKICertificateVerification : AbstractCertificateVerification, IVerifiedPKICertificate
    {

        /// <summary>
        /// Value read by IsTrusted once i_GotIsTrusted is set.
        /// </summary>
        private bool i_IsTrusted;

        private bool i_GotIsTrusted;

        /// <summary>
        /// Result of getSelfSignedRoot, valid only when i_GotIsSelfSignedRoot is true.
        /// </summary>
        private bool i_IsSelfSignedRoot;

        private bool i_GotIsSelfSignedRoot;

        /// <summary>
        /// Set on the first read of Errors so that the key-usage message is added to i_Errors once.
        /// </summary>
        private bool i_PkiErrorProcessed;
        
        /// <summary>
        /// Builds a PKI - Certificate with Data from an Enterprise-CA
        /// </summary>
        /// <param name="storedSignerVerification"></param>
        /// <param name="isEECertificate"></param>
        /// <param name="signatureCertificates"></param>
        /// <param name="l_ValidityDateTime"></param>
        /// <param name="l_PathlenBelow"></param>
        /// <param name="parentCertificate"></param>
        /// <param name="ocspCertificate"></param>
        public PKICertificateVerification(IStoredSignerVerification storedSignerVerification, bool isEECertificate,
                                          IVerifiablePKICertificate[] signatureCertificates, DateTime l_ValidityDateTime,
                                          PathLenValue l_PathlenBelow, IVerifiedCertificate parentCertificate,
                                          IVerifiedCertificate ocspCertificate)
            : base(storedSignerVerification, isEECertificate, signatureCertificates, l_ValidityDateTime,
                   l_PathlenBelow, parentCertificate, ocspCertificate)
        {
            // De-Referenzierung des übergebenen Zertifikates
            i_Certificate = i_StoredSignerVerification.Certificate;
        }
        /// <summary>
        /// Builds a PKI - Certificate Verification with a given Certificate from Browser or File
        /// </summary>
        /// <param name="certificate"></param>
        /// <param name="isEECertificate"></param>
        /// <param name="location"></param>
        /// <param name="signatureCertificates"></param>
        /// <param name="l_ValidityDateTime"></param>
        /// <param name="l_PathlenBelow"></param>
        /// <param name="parentCertificate"></param>
        /// <param name="ocspCertificate"></param>
        public PKICertificateVerification(IVerifiableCertificate certificate, bool isEECertificate, LocationEnum location,
                                          IVerifiablePKICertificate[] signatureCertificates,
                                          DateTime l_ValidityDateTime, PathLenValue l_PathlenBelow,
                                          IVerifiedCertificate parentCertificate, IVerifiedCertificate ocspCertificate)
            : base(certificate, isEECertificate, location, signatureCertificates, l_ValidityDateTime,
                   l_PathlenBelow, parentCertificate, ocspCertificate)
        {
        }

        /// <summary>
        /// Dummy zur Vermeidung der Dotfuscator Optimierung
        /// </summary>
        public bool DotfuscatorWorkaround
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Der verifizierte Name des Inhabers
        /// </summary>
        public X509Name SubjectName
        {
            get
            {
                // The cast throws InvalidCastException if i_Certificate does not implement
                // IVerifiablePKICertificate.
                return ((IVerifiablePKICertificate)i_Certificate).SubjectName;
            }
        }

        public AsnSequence SubjectPublicKeyInfo
        {
            get
            {
                return ((IVerifiablePKICertificate)i_Certificate).SubjectPublicKeyInfo;
            }
        }

        /// <summary>
        /// True wenn das Zertifikat vertrauenswürdig ist
        /// </summary>
        public override bool IsTrusted
        {
            get
            {
                // Returns the stored value if the flag is set; otherwise asks
                // CertificateStore.IsTrustedRoot with the certificate as Certificate and stores
                // the answer.
                if (i_GotIsTrusted)
                    return i_IsTrusted;
                i_IsTrusted = CertificateStore.IsTrustedRoot(i_Certificate as Certificate, true);
                return i_IsTrusted;
            }
        }

        /// <summary>
        /// True wenn das Zertifikat ein verifiziertes Wurzel - Zertifikat ist
        /// </summary>
        public override bool IsSelfSignedRoot
        {
            get
            {
                getSelfSignedRoot();
                return i_IsSelfSignedRoot;
            }
        }

        /// <summary>
        /// A certificate counts as self-signed root only if IsRoot holds and its signature checks
        /// out against its own SubjectPublicKeyInfo; IsRoot alone with a signature that fails that
        /// check gives false.
        /// </summary>
        private void getSelfSignedRoot()
        {
            if (i_GotIsSelfSignedRoot)
                return;
            // getHashOK returns a BoolUnknown, so any result other than OK, including an undecided
            // one, counts as not self-signed.
            i_IsSelfSignedRoot = i_Certificate.IsRoot &&
                                 getHashOK(i_Certificate, ((IVerifiablePKICertificate)i_Certificate).SubjectPublicKeyInfo) == BoolUnknown.OK;
            i_GotIsSelfSignedRoot = true;
        }

        /// <summary>
        /// Die bei der Prüfung aufgetretenen Fehler
        /// </summary>
        public override string[] Errors
        {
            get
            {
                // Base errors are collected first, so the key-usage message comes after them.
                GetErrors();

                if (!i_PkiErrorProcessed)
                {
                    i_PkiErrorProcessed = true;
                    // Only these four statuses add a message; any other KeyUsageStatus value adds
                    // nothing.
                    switch (this.KeyUsageStatus)
                    {
                        case KeyUsageStatusEnum.EndUserNonRepudationBitNotSet:
                            i_Errors.Add(i_Resources.GetString("AbstractCertificateVerification.EndUserNonRepudationBitNotSet"));
                            break;
                        case KeyUsageStatusEnum.EndUserOtherBitSet:
                            i_Errors.Add(i_Resources.GetString("AbstractCertificateVerification.EndUserOtherBitSet"));
                            break;
                        case KeyUsageStatusEnum.CAcRLSignBitNotSet:
                            i_Errors.Add(i_Resources.GetString("AbstractCertificateVerification.CAcRLSignBitNotSet"));
                            break;
                        case KeyUsageStatusEnum.CAOtherBitSet:
                            i_Errors.Add(i_Resources.GetString("AbstractCertificateVerification.CAOtherBitSet"));
                            break;
                    }                   
                }
                
                // Copies i_Errors into a new string array, so callers cannot change the list
                // through the result.
                return i_Errors.ToArray(typeof (string)) as string[];
            }
        }

        /// <summary>
        /// Die bei der Prüfung des Zertifikats aufgetretenen Warnungen
        /// </summary>
        public override string[] Warnings
        {
            get
            {
                // Unlike Errors, no PKI-specific entries are added to the warnings.
                GetWarnings();
                return i_Warnings.ToArray(typeof(string)) as string[];
            }
        }
    }
}
