/*
 * Wraps an attribute certificate in the shared verification logic of
 * AbstractCertificateVerification and adds checks of its own. Both constructors fix the path
 * length to zero and pass no parent or OCSP certificate. The first takes the certificate from a
 * stored signer verification with DateTime.MinValue as time; the second takes it directly with a
 * reference time. Holder, names, base certificate ID and attributes are read straight from the
 * wrapped certificate. BaseCertificate compares the holder's issuer and serial with a separately
 * supplied signer certificate, and Warnings turns the outcome into at most one extra warning after
 * the base class warnings.
 */
using System;
using AlleLio.Cryptography.X509;
using AlleLio.Defines.ASN1;
using AlleLio.Defines.PKIX.AttributeCertificate;

using IssuerSerial = AlleLio.Cryptography.X509.IssuerSerial;

namespace AlleLio.Cryptography
{
    /// <summary>
    /// Liefert ein verifiziertes Attributzertifikat zurück
    /// </summary>
    public class AttributeCertificateVerification : AbstractCertificateVerification, IVerifiedAttributeCertificate
    {
        /// <summary>
        /// Das zum Signieren der Attributzertifikatverifizierung verwendete Signiererzertifikat
        /// </summary>
        private VerifiedCertificate i_VerifiedSignerCertificate;

        /// <summary>
        /// Set on the first read of Warnings, so that the base-certificate warning is added to
        /// i_Warnings once however often Warnings is read.
        /// </summary>
        private bool i_AttributeCertificateWarningsProcessed;

        /// <summary>
        /// Konstruktor für das IStoredSignerVerification
        /// </summary>
        /// <param name="storedSignerVerification"></param>
        /// <param name="isEECertificate"></param>
        /// <param name="signatureCertificates"></param>
        /// <param name="l_VerifiedSignerCertificate"></param>
        public AttributeCertificateVerification(IStoredSignerVerification storedSignerVerification, bool isEECertificate,
                                                IVerifiablePKICertificate[] signatureCertificates,
                                                VerifiedCertificate l_VerifiedSignerCertificate)
            : base(storedSignerVerification, isEECertificate, signatureCertificates, DateTime.MinValue,
                   new PathLenValue(0), null, null)
        {
            // Kept for BaseCertificate; may be null, which makes BaseCertificate report Unknown.
            i_VerifiedSignerCertificate = l_VerifiedSignerCertificate;

            // Einlesen des Zertifikates aus dem IStoredSignerVerification
            i_Certificate = i_StoredSignerVerification.AttributeCertificate;
        }

        /// <summary>
        /// Konstruktor der anderen Art
        /// </summary>
        /// <param name="certificate"></param>
        /// <param name="isEECertificate"></param>
        /// <param name="location"></param>
        /// <param name="signatureCertificates"></param>
        /// <param name="l_VerifiedSignerCertificate"></param>
        /// <param name="l_RefTime">The Time of Reference</param>
        public AttributeCertificateVerification(IVerifiableCertificate certificate, bool isEECertificate, LocationEnum location,
                                                IVerifiablePKICertificate[] signatureCertificates,
                                                VerifiedCertificate l_VerifiedSignerCertificate, DateTime l_RefTime)
            : base(certificate, isEECertificate, location, signatureCertificates, l_RefTime, new PathLenValue(0), null, null)
        {
            // Unlike the first constructor, i_Certificate is not assigned here; the certificate
            // passed to the base constructor is used.
            i_VerifiedSignerCertificate = l_VerifiedSignerCertificate;
        }

        /// <summary>
        /// Dummy zur Vermeidung der Optimierung durch Dotfuscator
        /// </summary>
        public bool DotfuscatorWorkaround
        {
            get
            {
                return true;
            }
        }

         /// <summary>
        /// Der durch den Inhaber angegebene Name
        /// </summary>
        public AsnContext Holder
        {
            get
            {
                // The cast throws InvalidCastException if i_Certificate does not implement
                // IVerifiableAttributeCertificate; the same holds for the following getters.
                return ((IVerifiableAttributeCertificate)i_Certificate).Holder;
            }
        }

        /// <summary>
        /// Die durch den Inhaber angegebenen General Names
        /// </summary>
        public GeneralNames SubjectGeneralNames
        {
            get
            {
                return ((IVerifiableAttributeCertificate)i_Certificate).SubjectGeneralNames;
            }
        }

        /// <summary>
        /// Der Subjektname des Zertifikats entweder aus den subjectGeneralNames oder dem Holder
        /// </summary>
        public X509Name SubjectName
        {
            get
            {
                return ((IVerifiableAttributeCertificate)i_Certificate).SubjectName;
            }
        }

        public IssuerSerial BaseCertificateID
        {
            get
            {
                return ((IVerifiableAttributeCertificate)i_Certificate).BaseCertificateID;
            }
        }

        public AlleLio.Cryptography.X509.Attributes Attributes
        {
            get
            {
                return ((IVerifiableAttributeCertificate)i_Certificate).Attributes;
            }
        }

        /// <summary>
        /// False wenn es sich um ein AttributeCertificate handelt
        /// </summary>
        public override bool IsTrusted
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// False wenn es sich um ein Attribute Certificate handelt
        /// </summary>
        public override bool IsSelfSignedRoot
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Yields NotDefined, Unknown, MisMatch or OK, checked in that order; Warnings turns every
        /// result except OK into a warning.
        /// </summary>
        public BaseCertificateEnum BaseCertificate
        {
            get
            {
                // In the RFC 5755 Holder, context tag 0 is baseCertificateID; a holder given by
                // tag 1 (entityName), for example, has no issuer and serial to compare and counts
                // as NotDefined.
                if (Holder.ContextNumber != 0)
                    return BaseCertificateEnum.NotDefined;

                // Without a signer certificate there is nothing to compare against.
                if (i_VerifiedSignerCertificate == null)
                    return BaseCertificateEnum.Unknown;

                X509Name issuerName;
                AsnInteger serialNumber;
                // Any exception while reading issuer or serial, for example from a malformed ID,
                // is treated as an undefined base certificate rather than passed on.
                try
                {
                    issuerName = BaseCertificateID.Issuer.X509Name;
                    serialNumber = BaseCertificateID.CertificateSerialNumber;
                }
                catch
                {
                    return BaseCertificateEnum.NotDefined;
                }

                X509Name signerIssuerName = i_VerifiedSignerCertificate.IssuerName;
                // Serial number is checked first, then issuer name; both must match for OK.
                if (!i_VerifiedSignerCertificate.SerialNumber.Equals(serialNumber))
                    return BaseCertificateEnum.MisMatch;
                if (!signerIssuerName.Equals(issuerName))
                    return BaseCertificateEnum.MisMatch;
                return BaseCertificateEnum.OK;
            }
        }

        /// <summary>
        /// Always false for attribute certificates.
        /// </summary>
        public bool SignatureReferenceMissing
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Die durch die Prüfung des Zertifikats entstandenen Fehlermeldungen als Array von Strings
        /// </summary>
        public override string[] Errors
        {
            get
            {
                // Lets the base class fill i_Errors before the list is copied into a new string
                // array.
                GetErrors();
                return i_Errors.ToArray(typeof(string)) as string[];
            }
        }

        /// <summary>
        /// Warnungen
        /// </summary>
        public override string[] Warnings
        {
            get
            {
                // Base warnings come first so that the base-certificate warning follows them in
                // the list.
                GetWarnings();
                if (!i_AttributeCertificateWarningsProcessed)
                {
                    i_AttributeCertificateWarningsProcessed = true;
                    // OK adds no warning; each other outcome adds one resource text.
                    switch (this.BaseCertificate)
                    {
                        case BaseCertificateEnum.MisMatch:
                            i_Warnings.Add(i_Resources.GetString("AttributeCertificate.BaseCertificateMismatch"));
                            break;
                        case BaseCertificateEnum.Unknown:
                            i_Warnings.Add(i_Resources.GetString("AttributeCertificate.BaseCertificateUnknown"));
                            break;
                        case BaseCertificateEnum.NotDefined:
                            i_Warnings.Add(i_Resources.GetString("AttributeCertificate.BaseCertificateNotDefined"));
                            break;
                    }
                    
                }
                return i_Warnings.ToArray(typeof(string)) as string[];
            }
        }
    }
}
