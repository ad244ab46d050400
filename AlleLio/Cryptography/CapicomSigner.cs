/*
 * Produces a raw signature value for a byte array using the private key of an X.509 certificate
 * found in the Windows certificate stores. Setting Certificate clears the cached platform
 * certificate, looks the certificate up through CapicomCert and rejects it at once if it is not
 * found or has no private key, so signing works only after that setter has succeeded. The
 * byte-array overloads build a detached CMS signature with SignedCms, parse the encoding back into
 * a Signature and return only the first signer's encrypted digest. The attribute overload retags
 * the attribute set and signs it through the same path.
 */
using System;

namespace AlleLio.Cryptography
{
    /// <summary>
    /// Signiert die Eingabedaten mit dem privaten Schlüssel eines Zertifikats aus dem Microsoft Zertifikatsspeicher.
    /// </summary>
    public class CapicomSigner : IXiSigner
    {
        # region Attributes

        /// <summary>
        /// The certificate description chosen by the caller; null until Certificate is set to a
        /// non-null value.
        /// </summary>
        Certificate i_OwnCertificate;
        /// <summary>
        /// Receives the store from each GetX509Certificate lookup; after a successful search it
        /// holds the value from the lookup that found the certificate, because the later lookups
        /// are skipped.
        /// </summary>
        System.Security.Cryptography.X509Certificates.X509Store i_Store = null;
        /// <summary>
        /// Cached platform certificate matching i_OwnCertificate; cleared by the Certificate setter
        /// and filled by CapicomCert.
        /// </summary>
        System.Security.Cryptography.X509Certificates.X509Certificate2 i_CapicomCert = null;

        #endregion

        #region Constructors

        public CapicomSigner(Certificate certificate)
        {
            // Goes through the setter, so construction fails with the setter's exceptions when the
            // certificate is missing from the stores or has no private key; passing null leaves
            // the signer without a certificate.
            Certificate = certificate;
        }

        #endregion

        #region Properties

        public System.Security.Cryptography.X509Certificates.X509Certificate2 CapicomCert
        {
            get
            {
                // A found certificate is cached; a null result is not, so every read after a
                // failed search repeats all eight lookups.
                if (i_CapicomCert != null)
                {
                    return i_CapicomCert;
                }
                if (i_CapicomCert == null)
                {
                    // Stores are tried in a fixed order, the current user before the local machine
                    // for each store name: personal, root, intermediate authorities, then other
                    // people; the first hit wins and the remaining lookups are skipped.
                    i_CapicomCert = CertificateStore.GetX509Certificate(System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser, System.Security.Cryptography.X509Certificates.StoreName.My, i_OwnCertificate, out i_Store);
                }
                if (i_CapicomCert == null)
                {
                    i_CapicomCert = CertificateStore.GetX509Certificate(System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine, System.Security.Cryptography.X509Certificates.StoreName.My, i_OwnCertificate, out i_Store);
                }
                if (i_CapicomCert == null)
                {
                    i_CapicomCert = CertificateStore.GetX509Certificate(System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser, System.Security.Cryptography.X509Certificates.StoreName.Root, i_OwnCertificate, out i_Store);
                }
                if (i_CapicomCert == null)
                {
                    i_CapicomCert = CertificateStore.GetX509Certificate(System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine, System.Security.Cryptography.X509Certificates.StoreName.Root, i_OwnCertificate, out i_Store);
                }
                if (i_CapicomCert == null)
                {
                    i_CapicomCert = CertificateStore.GetX509Certificate(System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser, System.Security.Cryptography.X509Certificates.StoreName.CertificateAuthority, i_OwnCertificate, out i_Store);
                }
                if (i_CapicomCert == null)
                {
                    i_CapicomCert = CertificateStore.GetX509Certificate(System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine, System.Security.Cryptography.X509Certificates.StoreName.CertificateAuthority, i_OwnCertificate, out i_Store);
                }
                if (i_CapicomCert == null)
                {
                    i_CapicomCert = CertificateStore.GetX509Certificate(System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser, System.Security.Cryptography.X509Certificates.StoreName.AddressBook, i_OwnCertificate, out i_Store);
                }
                if (i_CapicomCert == null)
                {
                    i_CapicomCert = CertificateStore.GetX509Certificate(System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine, System.Security.Cryptography.X509Certificates.StoreName.AddressBook, i_OwnCertificate, out i_Store);
                }
                return i_CapicomCert;
            }

        }

        public Certificate Certificate
        {
            get
            {
                return i_OwnCertificate;
            }
            set
            {
                // Cleared first so that the lookup below searches for the new certificate instead
                // of returning the one cached for the previous value.
                i_CapicomCert = null;
                if (value == null)
                {
                    i_OwnCertificate = null;
                }
                else
                {
                    i_OwnCertificate = value;
                    // Reading CapicomCert runs the store search now and caches the result that
                    // SignBinary later uses.
                    System.Security.Cryptography.X509Certificates.X509Certificate2 certCert = (System.Security.Cryptography.X509Certificates.X509Certificate2)CapicomCert;
                    if (certCert == null)
                    {
                        throw new CertificateNotInStoreException("Das Zertifikat wurde nicht in dem Microsoft Zertifikatsspeicher der eigenen Zertifikate gefunden.");
                    }

                    // A certificate without an accessible private key cannot sign, so it is
                    // rejected when it is set rather than at signing time.
                    if (!certCert.HasPrivateKey)
                    {
                        throw new NoPrivateKeyException("Sie sind nicht im Besitz des privaten Schlüssels von " + i_OwnCertificate.ToString() + ".");
                    }

                }

            }

        }
        #endregion

        #region Methods
        #region IXiSigner Member

        /// <summary>
        /// Signs with the default digest: the empty hash method makes the three-argument overload
        /// fall back to XiHashAlgorithm.HashIdentifier.
        /// </summary>
        public byte[] SignBinary(byte[] data, string documentName)
        {
            return SignBinary(data, documentName, String.Empty);
        }

        public byte[] SignBinary(byte[] data, string documentName, string hashMethod)
        {
            // An empty array is rejected with the same exception as null.
            if (data == null || data.Length == 0)
            {
                throw new System.ArgumentNullException("data");
            }
            if (i_OwnCertificate == null)
            {
                throw new System.Exception("You have to set the Certificate of CapicomSigner first!");
            }
            // Uses the field cached by the Certificate setter rather than the CapicomCert
            // property.
            System.Security.Cryptography.Pkcs.CmsSigner capicomSigner = new System.Security.Cryptography.Pkcs.CmsSigner(i_CapicomCert);
            // The second argument marks the content as detached, so the encoded CMS carries the
            // signature but not the data.
            System.Security.Cryptography.Pkcs.SignedCms signedCms = new System.Security.Cryptography.Pkcs.SignedCms(new System.Security.Cryptography.Pkcs.ContentInfo(data), true);
            // hashMethod is taken as a dotted OID string; null or empty selects the default, for
            // example the String.Empty passed by the two-argument overload.
            if (string.IsNullOrEmpty(hashMethod))
            {
                capicomSigner.DigestAlgorithm = new System.Security.Cryptography.Oid(XiHashAlgorithm.HashIdentifier.OidString);
            }
            else
            {
                capicomSigner.DigestAlgorithm = new System.Security.Cryptography.Oid(hashMethod);
            }
            // The second argument requests silent signing, so no interactive prompt is shown for
            // access to the key.
            signedCms.ComputeSignature(capicomSigner, true);
            // The encoding is parsed with the program's own Signature type so that the signature
            // bytes of the single signer can be read out.
            Signature signature = new Signature(signedCms.Encode());
            try
            {
                // Only the encrypted digest value is returned, not the whole CMS structure.
                return signature.SignedData.SignerInfo[0].EncryptedDigest.Value;
            }
            catch
            {
                // Any failure while reading the signer info is replaced by this generic exception.
                throw new Exception("Signatur fehlgeschlagen. 0x2005120802");
            }
        }

        /// <summary>
        /// Möglichkeit der Signierung und Tiefensignierung eigener authenticatedAttributes.
        /// </summary>
        /// <param name="signedData">Der signierte Inhalt; er wird nicht selbst signiert.</param>
        /// <param name="documentName">Der Name des Dokuments zur Verwendung innerhalb des an den Nutzer ausgegebenen Signaturdokumentes.</param>
        /// <param name="authenticatedAttributes">Die signierten Attribute.</param>
        /// <returns>Die erzeugte Signatur der authenticatedAttributes.</returns>
        public byte[] SignBinary(byte[] signedData, string documentName, TLVNode authenticatedAttributes)
        {
            // Only the attributes are checked and signed here; signedData is not signed itself.
            if (authenticatedAttributes == null)
            {
                throw new System.ArgumentNullException("authenticatedAttributes");
            }
            if (i_OwnCertificate == null)
            {
                throw new System.Exception("You have to set the Certificate of CapicomSigner first!");            
            }
            byte[] authAttributes = authenticatedAttributes.Binary;
            // Inside a SignerInfo the signed attributes carry a context-specific tag, but the
            // signature is computed over them encoded as a SET OF, whose tag is 0x31; the rest of
            // the encoding is kept.
            authAttributes[0] = (byte)0x31;
            // Goes through the two-argument overload, so the attribute set is signed with the
            // default XiHashAlgorithm.HashIdentifier digest.
            return SignBinary(authAttributes, documentName);
        }

        #endregion

        #endregion
    }
}
