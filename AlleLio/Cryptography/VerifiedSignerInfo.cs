/*
 * Checks one signer of a CMS signature: whether the signed data is unchanged, whether the signer
 * certificate and its chain are acceptable, and which attribute certificates in the signature
 * belong to it. The constructor picks the matching stored verification record, if any, by issuer
 * and serial number; the signer certificate, attribute certificates, signing time and validity
 * check are computed on first use and cached in fields. IsUnchanged recomputes the cryptographic
 * check on each read, and OverallStatus merges it with name, qualification, authentication and
 * chain status into a running maximum that never returns to a lower enum value.
 */
using System;
using System.Collections;

using System.Resources;
using System.Reflection;


using System.Security.Cryptography.X509Certificates;

namespace AlleLio.Cryptography
{
    #region Enums
    /// <summary>
    /// Zeigt an ob der vom Signaturersteller signierte Text verändert worden ist.
    /// </summary>
    public enum IsUnchangedEnum
    {
        /// <summary>
        /// The signature was checked and matches the content.
        /// </summary>
        OK,
        /// <summary>
        /// No decision could be made, for example because the algorithm was not accepted or an
        /// exception occurred.
        /// </summary>
        NotVerified,
        /// <summary>
        /// The check ran and found a mismatch.
        /// </summary>
        NotOK,
    }
    #endregion

    /// <summary>
    /// Informationen über eine verifizierte SignerInfo-Struktur.
    /// </summary>
    public class VerifiedSignerInfo : SignerInfo
    {
        #region Private attributes

        /// <summary>
        /// The same SignerInfo that the base class was built from.
        /// </summary>
        private SignerInfo i_SignerInfo;

        /// <summary>
        /// der ursprüngliche, signierte Text
        /// </summary>
        private byte[] i_Content;

        /// <summary>
        /// the signature, part of the verification
        /// </summary>
        private Signature i_Signature;

        /// <summary>
        /// optional: prüfinformationen der zertifikate
        /// zur verifikationszeit
        /// </summary>
        private IStoredSignerVerification[] i_StoredSignerVerifications;

        /// <summary>
        /// optional: prüfinformationen der zertifikate
        /// zur verifikationszeit
        /// </summary>
        private IStoredSignerVerification i_StoredSignerVerification;

        /// <summary>
        /// the resource manager
        /// </summary>
        static private System.Resources.ResourceManager i_Resources;

        private DateTime verificationDateTime;
        private bool gotVerificationDateTime = false;
        /// <summary>
        /// Null is a valid result here, so gotSignatureTime rather than the value records whether
        /// the attribute has been read.
        /// </summary>
        private DateTime? signatureTime;
        private bool gotSignatureTime = false;

        /// <summary>
        /// Stays null when the signer certificate is found neither in a stored record, nor in the
        /// signature, nor in the certificate store.
        /// </summary>
        private VerifiedCertificate i_VerifiedCertificate;
        private bool i_GotVerifiedCertificate = false;

        private bool i_gotVerifiedAttributeCeritificates = false;
        private VerifiedAttributeCertificate[] i_VerifiedAttributeCertificates;

        /// <summary>
        /// Cached result of evaluateValidityInPeriod, meaningful once i_EvaluatedVaildityInPeriod
        /// is true.
        /// </summary>
        private bool i_IsInValidityPeriod;
        private bool i_EvaluatedVaildityInPeriod = false;

        /// <summary>
        /// Result and message of the checks made by IsUnchanged.
        /// </summary>
        private IsUnchangedEnum i_IsUnchanged;
        private string i_UnchangedErrorMessage;

        private OverallStatusEnum i_SignerNameStatus;

        /// <summary>
        /// Accumulated status; setOverallStatus only raises it, and it starts at the enum's zero
        /// value.
        /// </summary>
        private OverallStatusEnum i_OverallStatus;

        #endregion

        #region Constructors, Destructor
        /// <summary>
        /// static constructor
        /// </summary>
        static VerifiedSignerInfo()
        {
            // Error texts used by IsUnchanged are read by name from the resource set
            // AlleLio.SmallCsp in this assembly; the manager is shared by all instances.
            i_Resources = new System.Resources.ResourceManager("AlleLio.SmallCsp", System.Reflection.Assembly.GetExecutingAssembly());
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="signerInfo">TLV-Sequenz der Unterschrift.</param>
        /// <param name="content">Signierter unverschlüsselter Text.</param>
        /// <param name="signature">Die gesamte CMS-Signatur aus der die SignerInfo <paramref name="signerInfo"/> stammt.
        /// Es sollte also stets das entsprechende Objekt übergeben werden, aus dem die Signererinfo stammt.</param>
        /// <param name="storedSignerVerifications">Optional: gespeicherte Prüfinformationen der Zertifikate.</param>
        public VerifiedSignerInfo(SignerInfo signerInfo, byte[] content, Signature signature, IStoredSignerVerification[] storedSignerVerifications)
            : this(signerInfo, content, signature, storedSignerVerifications, DateTime.MinValue)
        {
        }



        /// <summary>
        /// DateTime.MinValue means no fixed time was given, so VerificationDateTime falls back to
        /// the signing time or the current time.
        /// </summary>
        DateTime i_ValidityDateTime = DateTime.MinValue;

        /// <summary>
        /// Constructor
        /// </summary>
        public VerifiedSignerInfo(SignerInfo signerInfo, byte[] content, Signature signature, IStoredSignerVerification[] storedSignerVerifications, DateTime validityDateTime)
            : base(signerInfo)
        {
            i_SignerInfo = signerInfo;
            i_Content = content;
            i_Signature = signature;
            i_StoredSignerVerifications = storedSignerVerifications;
            i_ValidityDateTime = validityDateTime;

            // Records are matched to this signer by comparing the certificate's issuer name with
            // the first child and its serial number with the second child of
            // IssuerAndSerialNumber; the first match wins, and records without a certificate are
            // skipped.
            IssuerAndSerialNumber issuerAndSerialNumber = signerInfo.IssuerAndSerialNumber;
            // Stays null when no array is given or no record matches, which makes
            // getVerifiedCertificate look the certificate up in the signature or the store
            // instead.
            i_StoredSignerVerification = null;
            if (i_StoredSignerVerifications != null)
            {
                for (int ssci = 0; ssci < i_StoredSignerVerifications.Length; ssci++)
                {
                    Certificate certificate = i_StoredSignerVerifications[ssci].Certificate;
                    if (certificate != null
                        && certificate.IssuerName.Equals(issuerAndSerialNumber.ChildNodes[0])
                        && certificate.SerialNumber.Equals(issuerAndSerialNumber.ChildNodes[1]))
                    {
                        i_StoredSignerVerification = i_StoredSignerVerifications[ssci];
                        break;
                    }
                }
            }
        }
        #endregion

        # region Public properties

        #region VerificationDateTime
        public DateTime VerificationDateTime
        {
            get
            {
                // The time used for the validity checks is chosen by precedence: the time passed
                // to the constructor, then the signing-time attribute, then the current time.
                if (!gotVerificationDateTime)
                {
                    if (i_ValidityDateTime != DateTime.MinValue)
                    {
                        verificationDateTime = i_ValidityDateTime;
                    }
                    else if (SignatureTime != null)
                    {
                        verificationDateTime = SignatureTime.Value;
                    }
                    else
                    {
                        // Without either time the check is made for the present moment.
                        verificationDateTime = DateTime.Now;
                    }
                }
                return verificationDateTime;
            }
        }
        #endregion

        #region SignatureTime
        public DateTime? SignatureTime
        {
            get
            {
                // The flag is set before parsing, so a missing or malformed attribute is
                // remembered as null instead of being parsed again.
                if (!gotSignatureTime)
                {
                    gotSignatureTime = true;
                    if (base.AuthenticatedAttributes == null)
                    {
                        signatureTime = null;
                    } 
                    else 
                    {
                        // The signing-time attribute is looked up by its object identifier among
                        // the authenticated attributes.
                        AsnAttribute signingTimeAttribute = base.AuthenticatedAttributes.GetAttributeByOid("1.2.840.113549.1.9.5");
                        if (signingTimeAttribute == null)
                        {
                            signatureTime = null;
                        }
                        else 
                        {
                            // The attribute must consist of its type and one value set, and that
                            // set must hold exactly one element; any other shape yields no signing
                            // time.
                            if (signingTimeAttribute.ChildCount != 2)
                            {
                                signatureTime = null;
                            } 
                            else 
                            {
                                if (signingTimeAttribute.ChildNodes[1].ChildCount != 1)
                                {
                                    signatureTime = null;
                                }
                                else
                                {
                                    // Both ASN.1 time forms are accepted; any other element type
                                    // yields null.
                                    if (signingTimeAttribute.ChildNodes[1].ChildNodes[0] is AsnUtcTime)
                                    {
                                        signatureTime = ((AsnUtcTime) signingTimeAttribute.ChildNodes[1].ChildNodes[0]).DateTime;
                                    }
                                    else if (signingTimeAttribute.ChildNodes[1].ChildNodes[0] is AsnGeneralizedTime)
                                    {
                                        signatureTime = ((AsnGeneralizedTime) signingTimeAttribute.ChildNodes[1].ChildNodes[0]).DateTime;
                                    }
                                    else
                                    {
                                        signatureTime = null;
                                    }
                                }
                            }
                        }
                    }
                }
                return signatureTime;
            }
        }
        #endregion

        #region VerifiedCertificate
        /// <summary>
        /// Das verifizierte Zertifikat.
        /// </summary>
        private void getVerifiedCertificate()
        {
            // The lookup runs only once; a null result is cached as well, so a certificate added
            // to the store later is not found by this object.
            if (!i_GotVerifiedCertificate)
            {
                i_GotVerifiedCertificate = true;
                // A stored record takes precedence over both the embedded certificate and the
                // store.
                if (i_StoredSignerVerification != null)
                {
                    // If the record was made after the certificate expired, the certificate is
                    // judged at the signing time or, lacking one, at its own expiry time; for
                    // example a record made a year after expiry for a signature whose signing time
                    // lies inside the validity period is evaluated at that signing time.
                    if (i_StoredSignerVerification.VerficationDateTime > i_StoredSignerVerification.Certificate.ValidNotAfter)
                    {
                        DateTime? signatureTime = SignatureTime;
                        if (signatureTime != null)
                        {
                            i_VerifiedCertificate = new VerifiedCertificate(i_StoredSignerVerification, true, i_Signature.Certificates, (DateTime) signatureTime, null, null);
                        } else {
                            i_VerifiedCertificate = new VerifiedCertificate(i_StoredSignerVerification, true, i_Signature.Certificates, i_StoredSignerVerification.Certificate.ValidNotAfter, null, null);
                        }
                    }
                    else
                    {
                        // A record made within the certificate's validity passes DateTime.MinValue
                        // as the time.
                        i_VerifiedCertificate = new VerifiedCertificate(i_StoredSignerVerification, true, i_Signature.Certificates, DateTime.MinValue, null, null);
                    }
                    return;
                }

                // Next the certificate embedded in the signature, marked with
                // LocationEnum.Verification, and then the certificate store, marked with
                // LocationEnum.Certificate, are tried, both judged at VerificationDateTime.
                Certificate ownCertificate = i_Signature.GetCertificate(IssuerAndSerialNumber);
                if (ownCertificate != null)
                {
                    i_VerifiedCertificate = new VerifiedCertificate(ownCertificate, true, LocationEnum.Verification, i_Signature.Certificates, VerificationDateTime, null, null);
                }
                else
                {
                    ownCertificate = CertificateStore.GetCertificate(IssuerAndSerialNumber.ChildNodes[0], IssuerAndSerialNumber.ChildNodes[1]);
                    if (ownCertificate != null)
                    {
                        i_VerifiedCertificate = new VerifiedCertificate(ownCertificate, true, LocationEnum.Certificate, i_Signature.Certificates, VerificationDateTime, null, null);
                    }
                }
            }
        }


        public VerifiedCertificate VerifiedCertificate
        {
            get
            {
                // Triggers the one-time lookup; the result may be null, which SignerNameStatus,
                // AuthenticationStatus and CertificateStatus handle.
                getVerifiedCertificate();
                return i_VerifiedCertificate;
            }
        }
        #endregion

        #region VerifiedAttributeCertificates

        public VerifiedAttributeCertificate[] VerifiedAttributeCertificates
        {
            get
            {
                // Filled on first read; an empty array means the signature contains no attribute
                // certificates.
                if (!i_gotVerifiedAttributeCeritificates)
                {
                    getVerifiedAttributeCertificates();
                }
                return i_VerifiedAttributeCertificates;
            }
        }

        private void getVerifiedAttributeCertificates()
        {
            ArrayList verifiedAttributeCertificates = new ArrayList();
            VerifiedAttributeCertificate verifiedAttributeCertificate = null;

            // This also replaces i_StoredSignerVerification, which was chosen for the signer
            // certificate. getVerifiedCertificate runs first, before that value is replaced,
            // so it is not affected.
            getVerifiedCertificate();
            foreach (TLVNode tlvNode in i_Signature.ExtendedCertificateOrCertificate)
            {
                // Only attribute certificates among the signature's certificates are processed;
                // ordinary certificates are skipped.
                if (tlvNode is AttributeCertificate)
                {
                    AttributeCertificate attributeCertificate = (AttributeCertificate)tlvNode;
                    i_StoredSignerVerification = null;
                    if (i_StoredSignerVerifications != null)
                    {
                        // A stored record belongs to an attribute certificate when the holders are
                        // equal; the first such record wins.
                        TLVNode holder = attributeCertificate.Holder;
                        if (i_StoredSignerVerifications != null)
                        {
                            for (int ssci = 0; ssci < i_StoredSignerVerifications.Length; ssci++)
                            {
                                AttributeCertificate storedAttributeCertificate = i_StoredSignerVerifications[ssci].AttributeCertificate;
                                if (storedAttributeCertificate != null 
                                    && storedAttributeCertificate.Holder.Equals(holder))
                                {
                                    i_StoredSignerVerification = i_StoredSignerVerifications[ssci];
                                    break;
                                }
                            }
                        }                        
                    }

                    // Without a record the attribute certificate is verified at
                    // VerificationDateTime; with one, the stored record is used. Both are tied to
                    // the signer's VerifiedCertificate.
                    if (i_StoredSignerVerification == null)
                    {
                        verifiedAttributeCertificate = new VerifiedAttributeCertificate(attributeCertificate, true, LocationEnum.Verification, i_Signature.Certificates, VerifiedCertificate, VerificationDateTime);
                    }
                    else
                    {
                        verifiedAttributeCertificate = new VerifiedAttributeCertificate(i_StoredSignerVerification, true, i_Signature.Certificates, VerifiedCertificate);
                    }
                    verifiedAttributeCertificates.Add(verifiedAttributeCertificate);
                }
            }
            i_VerifiedAttributeCertificates = ((VerifiedAttributeCertificate[])verifiedAttributeCertificates.ToArray(typeof(VerifiedAttributeCertificate)));
            // The flag is set only after the array is complete, so an exception while building
            // lets the next read try again.
            i_gotVerifiedAttributeCeritificates = true;
        }
        #endregion

        #region IsInValidityPeriod
        private void evaluateValidityInPeriod()
        {
            // Both bounds are strict, so a verification time exactly equal to ValidNotBefore or
            // ValidNotAfter counts as outside the period.
            i_IsInValidityPeriod = ((VerifiedCertificate.ValidNotBefore < VerificationDateTime) && (VerifiedCertificate.ValidNotAfter > VerificationDateTime));
        }

        private bool isInValidityPeriod
        {
            get
            {
                // The comparison runs only on the first read and its result is reused afterwards.
                if (!i_EvaluatedVaildityInPeriod)
                {
                    evaluateValidityInPeriod();
                    i_EvaluatedVaildityInPeriod = true;
                }
                return i_IsInValidityPeriod;
            }
        }

        public bool IsInValidityPeriod
        {
            get
            {
                return isInValidityPeriod;
            }
        }
        #endregion

        #region IsUnchanged
        public IsUnchangedEnum IsUnchanged
        {
            get
            {
                // The check is recomputed on every read and stores its result and message in
                // fields; any exception, including the missing messageDigest error below, ends as
                // NotVerified with the exception's message.
                try
                {
                    string errorMessage;
                    // First the signature algorithm and public key must be accepted for
                    // VerificationDateTime; otherwise no cryptographic check is made and the
                    // result is NotVerified.
                    if (SiggSigv.IsValidSignatureMethod(VerificationDateTime, DigestEncryptionAlgorithm, VerifiedCertificate.SubjectPublicKeyInfo, out errorMessage) != SiggSigvReturn.IsValidAlgoritmus)
                    {
                        i_UnchangedErrorMessage = errorMessage;
                        i_IsUnchanged = IsUnchangedEnum.NotVerified;
                        return i_IsUnchanged;
                    }

                    string algorithmType = SiggSigv.GetAlgorithmType(this.DigestEncryptionAlgorithm);

                    byte[] digest;
                    string digestMethodOid = null;
                    TLVNode decryptedDigest = null;
                    // RSA branch: the encrypted digest is decrypted with the signer's public key
                    // into a DigestInfo, whose first child's first child is the OID of the hash
                    // algorithm actually used.
                    if (algorithmType.CompareTo("1.2.840.113549.1.1.1") == 0)
                    {
                        decryptedDigest = TLVNode.Create(RsaProvider.Decrypt(this.EncryptedDigest.Value, VerifiedCertificate.SubjectPublicKeyInfo));
                        digestMethodOid = (decryptedDigest.ChildNodes[0].ChildNodes[0] as AsnObjectIdentifier).OidString;
                    }
                    else if (algorithmType.Equals("1.2.840.10040.4.1"))
                    {
                        // DSA branch: DsaProvider checks the signature directly, over the
                        // authenticated attributes if present and otherwise over the content; this
                        // branch returns before the hash-acceptance and algorithm-match checks of
                        // the RSA path.
                        byte[] signature = EncryptedDigest.Value;
                        byte[] authAttributes;
                        if (AuthenticatedAttributes != null)
                        {
                            authAttributes = AuthenticatedAttributes.Binary;
			                // Retagged as a SET OF (0x31), the form over which the attributes were
			                // signed, as in CapicomSigner.
			                authAttributes[0] = 0x31;
                        }
                        else
                        {
                            // Without attributes the signature covers the content itself.
                            authAttributes = i_Content;
                        }
                        string algOid = DigestAlgorithmString;
                        if (!DsaProvider.VerifySignature(signature, authAttributes, algOid, VerifiedCertificate.SubjectPublicKeyInfo))
                        {
				            i_IsUnchanged = IsUnchangedEnum.NotOK;
                        }
                        // As in the RSA branch, the messageDigest attribute must match the content hash.
                        else if (AuthenticatedAttributes != null && !XiVerifier.VerifyHash(i_Content, AuthenticatedAttributes.MessageDigest, algOid, out digest))
                        {
				            i_IsUnchanged = IsUnchangedEnum.NotOK;
				            i_UnchangedErrorMessage = i_Resources.GetString("VerifiedSignerInfo.DocumentHashError");
                        }
                        else
                        {
				            i_IsUnchanged = IsUnchangedEnum.OK;
			            }
			            return i_IsUnchanged;
                    }

                    // RSA path: the hash in the decrypted DigestInfo must also be accepted for
                    // VerificationDateTime.
                    if (SiggSigv.IsValidSignatureHash(VerificationDateTime, decryptedDigest, out errorMessage) != SiggSigvReturn.IsValidHash)
                    {
                        i_UnchangedErrorMessage = errorMessage;
                        i_IsUnchanged = IsUnchangedEnum.NotVerified;
                        return i_IsUnchanged;
                    }

                    if (AuthenticatedAttributes != null)
                    {
                        // With authenticated attributes the signature covers the attributes, and
                        // the content is bound to them only through the messageDigest attribute,
                        // so that attribute is required.
                        if (!AuthenticatedAttributes.MessageDigestExists)
                        {
                            throw new ApplicationException(i_Resources.GetString("VerifiedSignerInfo.NoMessageDigest"));
                        }
                        byte[] messageDigest = AuthenticatedAttributes.MessageDigest;
                        byte[] authAttributes = AuthenticatedAttributes.Binary;
                        authAttributes[0] = (byte)0x31;
                        // Two steps: the decrypted digest must match the retagged attributes, then
                        // messageDigest must match the hash of the content; either failure gives
                        // NotOK with its own message.
                        if (XiVerifier.VerifyHash(authAttributes, decryptedDigest, out digest) == false)
                        {
                            i_IsUnchanged = IsUnchangedEnum.NotOK;
                            i_UnchangedErrorMessage = i_Resources.GetString("VerifiedSignerInfo.HashError");
                            return i_IsUnchanged;
                        }
                        if (XiVerifier.VerifyHash(i_Content, messageDigest, DigestAlgorithmString, out digest) == false)
                        {
                            i_IsUnchanged = IsUnchangedEnum.NotOK;
                            i_UnchangedErrorMessage = i_Resources.GetString("VerifiedSignerInfo.DocumentHashError");
                            return i_IsUnchanged;
                        }
                    }
                    else if (XiVerifier.VerifyHash(i_Content, decryptedDigest, out digest) == false)
                    {
                        // Without attributes the decrypted digest must match the content directly.
                        i_IsUnchanged = IsUnchangedEnum.NotOK;
                        i_UnchangedErrorMessage = i_Resources.GetString("VerifiedSignerInfo.DocumentHashError");
                        return i_IsUnchanged;
                    }
                    // Finally the digest algorithm declared in the SignerInfo must equal the one
                    // inside the decrypted DigestInfo; a mismatch is NotOK even though the hashes
                    // matched.
                    if (DigestAlgorithmString.CompareTo(digestMethodOid) != 0)
                    {
                        i_IsUnchanged = IsUnchangedEnum.NotOK;
                        i_UnchangedErrorMessage = i_Resources.GetString("VerifiedSignerInfo.HashAlgorithmMismatch");
                    }
                    else
                    {
                        i_IsUnchanged = IsUnchangedEnum.OK;
                    }
                }
                catch (Exception ex)
                {
                    i_UnchangedErrorMessage = ex.Message;
                    i_IsUnchanged = IsUnchangedEnum.NotVerified;
                }
                return i_IsUnchanged;
            }
        }

        /// <summary>
        /// Returns the OID string from the first child of an algorithm identifier sequence and
        /// throws when that child is not an OID.
        /// </summary>
        private string GetAlgorithmType(AsnSequence digestEncryptionAlgorithm)
        {
                if (digestEncryptionAlgorithm.ChildNodes[0] is AsnObjectIdentifier)
                {
                    return ((AsnObjectIdentifier)digestEncryptionAlgorithm.ChildNodes[0]).OidString;
                }
                else
                {
                    throw new ApplicationException("Die Signatur hat einen fehlerhaften Eintrag für DigestEncryptionAlgorithm.");
                }
        }

        /// <summary>
        /// Set by IsUnchanged, so it is meaningful only after IsUnchanged has been read; it holds
        /// the message of the last failed check.
        /// </summary>
        public string UnchangedErrorMessage
        {
            get
            {
                return i_UnchangedErrorMessage;
            }
        }

        #endregion

        #region SignerNameStatus

        public OverallStatusEnum SignerNameStatus
        {
            get
            {
                // A name is accepted when the subject carries a common name or, failing that, an
                // organization name; no certificate, no subject or neither name gives NotOK.
                if (VerifiedCertificate == null || VerifiedCertificate.SubjectName == null)
                {
                    i_SignerNameStatus = OverallStatusEnum.NotOK;
                }
                else if (VerifiedCertificate.SubjectName.CommonName != null)
                {
                    i_SignerNameStatus = OverallStatusEnum.OK;
                }
                else if (VerifiedCertificate.SubjectName.OrganizationName != null)
                {
                    i_SignerNameStatus = OverallStatusEnum.OK;
                }
                else
                {
                    i_SignerNameStatus = OverallStatusEnum.NotOK;
                }
                return i_SignerNameStatus;
            }
        }
        #endregion

        #region AuthenticationStatus

        public AuthenticationStatusEnum AuthenticationStatus
        {
            get
            {
                // A missing signer certificate is reported as NoCertificate instead of failing.
                VerifiedCertificate verifiedCertificate = VerifiedCertificate;
                if (verifiedCertificate == null)
                {
                    return AuthenticationStatusEnum.NoCertificate;
                }
                return verifiedCertificate.AuthenticationStatus;
            }
        }

        public OverallStatusEnum AuthenticationOverallStatus
        {
            get
            {
                // Statuses not listed in the switch keep this starting value.
                OverallStatusEnum overallStatus = OverallStatusEnum.YetToBeVerified;
                // Expired and Revoked, and an OCSP answer revoked or unknown, are final NotOK.
                // Unchecked states (no OCSP answer, none possible) stay YetToBeVerified, and
                // Supposed and an OCSP answer good count as OK.
                switch (AuthenticationStatus)
                {
                    case AuthenticationStatusEnum.Expired:
                    case AuthenticationStatusEnum.Revoked:
                    case AuthenticationStatusEnum.OCSPResponseResultRevoked:
                    case AuthenticationStatusEnum.OCSPResponseResultUnknown:
                        overallStatus = OverallStatusEnum.NotOK;
                        break;

                    case AuthenticationStatusEnum.NoCertificate:
                    case AuthenticationStatusEnum.NoCertificateStatus:
                    case AuthenticationStatusEnum.NotEvaluateable:
                    case AuthenticationStatusEnum.NotVerified:
                        overallStatus = OverallStatusEnum.YetToBeVerified;
                        break;

                    case AuthenticationStatusEnum.OK:
                    case AuthenticationStatusEnum.Supposed:    
                    case AuthenticationStatusEnum.OCSPResponseResultGood:
                        overallStatus = OverallStatusEnum.OK;
                        break;
                }
                return overallStatus;
            }
        }
        #endregion

        #region CertificateStatus

        public OverallStatusEnum CertificateStatus
        {
            get
            {
                VerifiedCertificate verifiedCertificate = VerifiedCertificate;
                if (verifiedCertificate == null)
                {
                    return OverallStatusEnum.NotOK;
                }

                // Walks from the signer certificate up through VerifiedIssuer, keeping the status
                // with the greatest enum value among all certificates visited.
                OverallStatusEnum overallStatus = OverallStatusEnum.OK;

                while (verifiedCertificate != null)
                {
                    OverallStatusEnum certificateStatus = verifiedCertificate.CertificateStatus;
                    if (overallStatus < certificateStatus)
                    {
                        overallStatus = certificateStatus;
                    }
                    // The walk stops at a self-signed root: a trusted one keeps the collected
                    // status, an untrusted one forces NotOK; if the issuer chain ends before such
                    // a root, the loop ends with the collected status.
                    if (verifiedCertificate.IsSelfSignedRoot)
                    {
                        if (verifiedCertificate.IsTrusted)
                        {
                            break;
                        }
                        else
                        {
                            overallStatus = OverallStatusEnum.NotOK;
                            break;
                        }
                    }
                    verifiedCertificate = verifiedCertificate.VerifiedIssuer;
                }
                return overallStatus;
            }
        }
        #endregion

        #region OverallStatus

        /// <summary>
        /// Maps true to OK and false to NotOK before merging.
        /// </summary>
        private void setOverallStatus(bool isOK)
        {
            OverallStatusEnum overallStatus;
            if (isOK)
            {
                overallStatus = OverallStatusEnum.OK;
            }
            else
            {
                overallStatus = OverallStatusEnum.NotOK;
            }
            setOverallStatus(overallStatus);
        }

        private void setOverallStatus(IsUnchangedEnum isUnchanged)
        {
            OverallStatusEnum overallStatus;
            // NotVerified maps to YetToBeVerified, so an undecided content check is not counted as
            // NotOK.
            switch (isUnchanged)
            {
                case IsUnchangedEnum.OK:
                    overallStatus = OverallStatusEnum.OK;
                    break;
                case IsUnchangedEnum.NotVerified:
                    overallStatus = OverallStatusEnum.YetToBeVerified;
                    break;
                case IsUnchangedEnum.NotOK:
                    overallStatus = OverallStatusEnum.NotOK;
                    break;
                default:
                    overallStatus = OverallStatusEnum.YetToBeVerified;
                    break;
            }
            setOverallStatus(overallStatus);
        }

        private void setOverallStatus(OverallStatusEnum overallStatus)
        {
            // Only a greater enum value replaces the current one, so the field is a running
            // maximum.
            if (i_OverallStatus < overallStatus)
            {
                i_OverallStatus = overallStatus;
            }
        }

        public OverallStatusEnum OverallStatus
        {
            get
            {
                // Each of the five inputs is merged into the running maximum, so their order does
                // not change the result; because the field is never reset, a value reached on one
                // read stays in effect on later reads.
                setOverallStatus(IsUnchanged);
                setOverallStatus(SignerNameStatus);

                setOverallStatus(VerifiedCertificate.QualifiedCertificateCompliance);

                setOverallStatus(AuthenticationOverallStatus);

                setOverallStatus(CertificateStatus);

                return i_OverallStatus;
            }
        }
        #endregion

        public void Verify(IShowVerifyProgress verifyProgressControl)
        {
            // Delegates to the signer certificate's Verify with the same progress control.
            VerifiedCertificate.Verify(verifyProgressControl);
        }
        #endregion
    }
}
