/*
 * Represents a signed attribute certificate as a TLV tree. The byte-array and TLVNode constructors
 * hand the parsed node to the Signed base, and the file-name constructor hands over the file name;
 * each then calls ThrowIfNotValid. The ToBeSigned setter splits the unsigned part into the private
 * fields (version, holder, issuer, algorithm, serial number, validity, attributes, optional issuer
 * unique id and extensions). The getter builds a fresh sequence from those same fields on each
 * call. Name, validity, OCSP and CRL properties read these fields, and IssuerCertificate combines
 * a stored verification result with a certificate store lookup.
 */
namespace AlleLio.Cryptography
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using Org.BouncyCastle.Crypto.Digests;
    using AlleLio.Base;
    using AlleLio.Cryptography.X509;

    public class AttributeCertificate : Signed, IVerifiableAttributeCertificate, IVerifiableCertificate
    {
        /// <summary>
        /// Result of an earlier verification, set from outside through VerificationResult;
        /// IssuerCertificate prefers its issuer certificate over a store lookup.
        /// </summary>
        private VerifyAttributeCertificateResult i_VerificationResult;

        /// <summary>
        /// Null when the parsed unsigned part does not start with an INTEGER. A null or 0 version
        /// means the issuer was parsed as GeneralNames; version 1 or higher makes IssuerName throw.
        /// </summary>
        private AsnInteger i_Version;         //Opt.
        /// <summary>
        /// Context-tagged holder. Form [0] carries the base certificate ID, which also feeds
        /// i_IssuerSerial, and form [1] has its child replaced by a GeneralNames wrapper during
        /// parsing.
        /// </summary>
        private AsnContext i_Holder;
        private AsnSequence i_Issuer;
        private AsnSequence i_SignatureAlgorithmIdentifier;
        private AsnInteger i_SerialNumber;
        private AsnSequence i_ValidityPeriod;
        private Attributes i_Attributes;
        private TLVNode i_IssuerUniqueId;     //Opt.
        private Extensions i_Extensions;  //Opt.
        /// <summary>
        /// Set only while parsing a holder with context number 0 whose first child has exactly two
        /// nodes, and reset to null at the start of every ToBeSigned assignment.
        /// </summary>
        private IssuerSerial i_IssuerSerial;

        /// <summary>
        /// The certificate object is itself the TLV node, so the whole signed structure is
        /// returned.
        /// </summary>
        public TLVNode ASNCertificate
        {
            get { return this; }
        }

        public AttributeCertificate(byte[] derEncoded)
            : base(TLVNode.Create(derEncoded))
        {
            // Construction fails here when the base class validity check does not pass, so a
            // malformed encoding is rejected before any property is read.
            this.ThrowIfNotValid();
        }

        public AttributeCertificate(TLVNode tlvNode)
            : base(tlvNode)
        {
            this.ThrowIfNotValid();
        }

        public AttributeCertificate(string fileName)
            : base(fileName)
        {
            this.ThrowIfNotValid();
        }
        /// <summary>
        /// Return the Signature contained in this Certificate.
        /// </summary>
        public AsnBitString CertificateSignature
        {
            // The signature is kept as the Signed base's EncryptedHash, and both accessors pass
            // straight through to it.
            get { return this.EncryptedHash; }
            set { this.EncryptedHash = value; }
        }
        /// <summary>
        /// return if Certificate CA is.
        /// </summary>
        public bool IsCa
        {
            get
            {
                // An attribute certificate is never reported as a CA; IsRoot is likewise a
                // constant false.
                return false;
            }
        }
        /// <summary>
        /// return if Certificate is root Certificate.
        /// </summary>
        public bool IsRoot
        {
            get { return false; }
        }
        /// <summary>
        /// Return the SubjectUniqueIdentifier - if existent.
        /// </summary>
        public TLVNode SubjectUniqueIdentifier
        {
            // No subject unique identifier is kept for attribute certificates, so null is
            // returned.
            get { return null; }
        }
        /// <summary>
        /// Return the un-signed Certificate.
        /// </summary>
        public AsnSequence UnsignedCertificate
        {
            get
            {
                // Goes through the ToBeSigned getter, which rebuilds the sequence from the current
                // fields on each call; any result that is not a sequence is rejected.
                TLVNode toBeSigned = this.ToBeSigned;
                if (toBeSigned == null)
                {
                    return null;
                }
                if (toBeSigned is AsnSequence)
                {
                    return toBeSigned as AsnSequence;
                }
                else
                {
                    throw new Exception("ToBeSigned muss in einem Zertifikat vom Typ AsnSequence sein.");
                }
            }
            set { this.ToBeSigned = value; }
        }

        public AsnInteger Version
        {
            get { return this.i_Version; }
            set { this.i_Version = value; }
        }

        public AsnContext Holder
        {
            get { return this.i_Holder; }
            set { this.i_Holder = value; }
        }

        public IssuerSerial BaseCertificateID
        {
            get { return this.i_IssuerSerial; }
        }
        /// <summary>
        /// Returns Subject Name of Attribute Certificate (if available)
        /// </summary>
        public X509Name SubjectName
        {
            get
            {
                // Holder form [0] identifies the holder by its base certificate (issuer and
                // serial), which has no subject name, so null is returned. Any other form is read
                // as GeneralNames, and any failure while reading it also yields null.
                if (this.Holder.ContextNumber == 0)
                {
                    return null;
                }
                try
                {
                    return new GeneralNames((AsnSequence)this.i_Holder.ChildNodes[0]).X509Name;
                }
                catch
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Returns the Subject of Attribute Certificate (if available)
        /// </summary>
        public GeneralNames SubjectGeneralNames
        {
            get
            {
                // Same rule as SubjectName, but the GeneralNames itself is returned rather than
                // only its X509Name.
                if (this.Holder.ContextNumber == 0)
                {
                    return null;
                }
                try
                {
                    return new GeneralNames((AsnSequence)this.i_Holder.ChildNodes[0]);
                }
                catch
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// returns the IssuerName (if available)
        /// </summary>
        public X509Name IssuerName
        {
            get
            {
                X509Name retVal;
                // A missing version or version 0 means the ToBeSigned setter parsed the issuer as
                // GeneralNames, so its X509Name is read, and a failure there gives null. Version 1
                // and any other value throw instead of returning null.
                if (this.i_Version == null || this.i_Version.IntValue.IntValue == 0)
                {
                    try
                    {
                        retVal = new GeneralNames((AsnSequence)this.i_Issuer).X509Name;
                    }
                    catch
                    {
                        retVal = null;
                    }
                }
                else if (this.i_Version.IntValue.IntValue == 1)
                {
                    throw new Exception("Attribute Certificate V2 not yet implemented");
                }
                else
                {
                    throw new Exception("Attribute version " + this.i_Version.IntValue.IntValue.ToString() + " not supported");
                }
                return retVal;
            }
        }

        public AsnSequence Issuer
        {
            get { return this.i_Issuer; }
            set { this.i_Issuer = value; }
        }

        public AsnSequence SignatureAlgorithmIdentifier
        {
            get { return this.i_SignatureAlgorithmIdentifier; }
            set { this.i_SignatureAlgorithmIdentifier = value; }
        }

        public AsnSequence ValidityPeriod
        {
            get { return this.i_ValidityPeriod; }
            set { this.i_ValidityPeriod = value; }
        }

        public AsnInteger SerialNumber
        {
            get { return this.i_SerialNumber; }
            set { this.i_SerialNumber = value; }
        }

        public Attributes Attributes
        {
            get { return this.i_Attributes; }
            set { this.i_Attributes = value; }
        }

        public TLVNode IssuerUniqueIdentifier
        {
            get { return this.i_IssuerUniqueId; }
            set { this.i_IssuerUniqueId = value; }
        }

        public Extensions Extensions
        {
            get { return this.i_Extensions; }
            set { this.i_Extensions = value; }
        }
        /// <summary>
        /// returns the Ocsp URL of an Attribute Certificate
        /// </summary>
        public string HttpOcspUrl
        {
            get
            {
                if (this.Extensions == null)
                {
                    return null;
                }
                // Looks up the authority information access extension. Its value is read as a
                // sequence of access descriptions, each expected to be a method OID followed by a
                // location.
                Extension e = this.Extensions.GetExtension("1.3.6.1.5.5.7.1.1");
                if (e == null)
                {
                    return null;
                }
                foreach (TLVNode ads in e.ExtensionValue.ChildNodes)
                {
                    // Only an access description whose method is OCSP (1.3.6.1.5.5.7.48.1) is used.
                    if (ads.ChildNodes.Length == 2 && ads.ChildNodes[0] is AsnObjectIdentifier &&
                        ((AsnObjectIdentifier)ads.ChildNodes[0]).OidString == "1.3.6.1.5.5.7.48.1")
                    {
                        TLVNode location = ads.ChildNodes[1];
                        // Tag 0x86 is the context-specific tag [6], a uniformResourceIdentifier
                        // GeneralName. The first OCSP URI found is returned.
                        if (location.Type[0] == 0x86)
                        {
                            // The URI bytes are decoded as ASCII. If no OCSP entry has a URI
                            // location, the loop ends and null is returned.
                            return System.Text.Encoding.ASCII.GetString(location.Value);
                        }
                    }
                }
                return null;
            }
        }

        public bool QualifiedCertificateCompliance
        {
            get
            {
                if (this.Extensions == null)
                {
                    return false;
                }
                // Returns false when the extensions or the qualified certificate statements
                // extension is absent; otherwise that extension's own flag decides.
                QualifiedCertificateStatementsExtension qcse = this.Extensions.QualifiedCertificateExtension;
                if (qcse == null)
                {
                    return false;
                }
                return qcse.QualifiedCertificateCompliance;
            }
        }
        /// <summary>
        /// Access to Validitiy Period of the Certificate
        /// </summary>
        public DateTime ValidNotBefore
        {
            get
            {
                // The validity sequence must have exactly two children. The first is the
                // not-before time, in either UTCTime or GeneralizedTime encoding; any other shape
                // throws.
                if (this.i_ValidityPeriod == null ||
                    this.i_ValidityPeriod.ChildNodes == null ||
                    this.i_ValidityPeriod.ChildNodes.Length != 2)
                {
                    throw new Exception("Die Zertifikatsgültigkeit ist fehlerhaft.");
                }
                if (this.i_ValidityPeriod.ChildNodes[0] is AsnUtcTime)
                {
                    return ((AsnUtcTime)this.i_ValidityPeriod.ChildNodes[0]).DateTime;
                }
                if (this.i_ValidityPeriod.ChildNodes[0] is AsnGeneralizedTime)
                {
                    return ((AsnGeneralizedTime)this.i_ValidityPeriod.ChildNodes[0]).DateTime;
                }
                throw new Exception("Die Zertifikatsgültigkeit ist fehlerhaft.");
            }
            set
            {
                // The value is written into the existing time node and keeps that node's encoding;
                // a node of any other type is left as it is.
                if (this.i_ValidityPeriod.ChildNodes[0] is AsnUtcTime)
                {
                    ((AsnUtcTime)this.i_ValidityPeriod.ChildNodes[0]).DateTime = value;
                }
                if (this.i_ValidityPeriod.ChildNodes[0] is AsnGeneralizedTime)
                {
                    ((AsnGeneralizedTime)this.i_ValidityPeriod.ChildNodes[0]).DateTime = value;
                }
            }
        }
        /// <summary>
        /// Access to Validity Period of the Certificate
        /// </summary>
        public DateTime ValidNotAfter
        {
            get
            {
                if (this.i_ValidityPeriod == null ||
                    this.i_ValidityPeriod.ChildNodes == null ||
                    this.i_ValidityPeriod.ChildNodes.Length != 2)
                {
                    throw new Exception("Die Zertifikatsgültigkeit ist fehlerhaft.");
                }
                // Same checks as ValidNotBefore, applied to the second child, which holds the
                // not-after time.
                if (this.i_ValidityPeriod.ChildNodes[1] is AsnUtcTime)
                {
                    return ((AsnUtcTime)this.i_ValidityPeriod.ChildNodes[1]).DateTime;
                }
                if (this.i_ValidityPeriod.ChildNodes[1] is AsnGeneralizedTime)
                {
                    return ((AsnGeneralizedTime)this.i_ValidityPeriod.ChildNodes[1]).DateTime;
                }
                throw new Exception("Die Zertifikatsgültigkeit ist fehlerhaft.");
            }
            set
            {
                // As with ValidNotBefore, the value is written into the existing node in its
                // current encoding.
                if (this.i_ValidityPeriod.ChildNodes[1] is AsnUtcTime)
                {
                    ((AsnUtcTime)this.i_ValidityPeriod.ChildNodes[1]).DateTime = value;
                }
                if (this.i_ValidityPeriod.ChildNodes[1] is AsnGeneralizedTime)
                {
                    ((AsnGeneralizedTime)this.i_ValidityPeriod.ChildNodes[1]).DateTime = value;
                }
            }
        }

        public VerifyAttributeCertificateResult VerificationResult
        {
            get { return this.i_VerificationResult; }
            set { this.i_VerificationResult = value; }
        }
        /// <summary>
        /// Access to the unsigned Certificate
        /// </summary>
        public override TLVNode ToBeSigned
        {
            get
            {
                // The sequence holds at most nine elements, and one is dropped for each absent
                // optional field. Example: with no version and no issuer unique id but extensions
                // present, the count is 9 - 2 = 7.
                int maxElements = 9;
                if (this.i_Version == null)
                {
                    maxElements--;
                }
                if (this.i_IssuerUniqueId == null)
                {
                    maxElements--;
                }
                if (this.i_Extensions == null)
                {
                    maxElements--;
                }

                TLVNode[] childNodes = new TLVNode[maxElements];
                int index = 0;
                // The order matches what the setter expects: the optional version, then the six
                // mandatory fields, then the optional issuer unique id and extensions. Changes
                // made through the field setters appear in the next encoding because the sequence
                // is rebuilt here.
                if (this.i_Version != null)
                {
                    childNodes[index++] = this.i_Version;
                }
                childNodes[index++] = this.i_Holder;
                childNodes[index++] = this.i_Issuer;
                childNodes[index++] = this.i_SignatureAlgorithmIdentifier;
                childNodes[index++] = this.i_SerialNumber;
                childNodes[index++] = this.i_ValidityPeriod;
                childNodes[index++] = this.i_Attributes;
                if (this.i_IssuerUniqueId != null)
                {
                    childNodes[index++] = this.i_IssuerUniqueId;
                }
                if (this.i_Extensions != null)
                {
                    childNodes[index++] = this.i_Extensions;
                }
                return new AsnSequence(childNodes) { NodeName = "Attribute Certificate Info" };
            }
            set
            {
                // Rejects non-sequences and child counts outside 6 to 9, which is six mandatory
                // fields plus up to three optional ones.
                if (!(value is AsnSequence))
                {
                    throw new Exception("ToBeSigned muss in einem Attributzertifikat vom Typ AsnSequence sein.");
                }
                if (value.ChildCount < 6 || value.ChildCount > 9)
                {
                    throw new Exception(
                        "Die Anzahl der Knoten des unsignierten Teiles des Attributzertifikates ist falsch."
                        );
                }
                int childIndex = 0;
                int minIndex = 6;
                // Optional results from a previous parse are cleared first so they do not carry
                // over into the new content.
                this.i_Version = null;
                this.i_IssuerUniqueId = null;
                this.i_IssuerSerial = null;
                // A leading INTEGER is taken as the version. It raises the minimum count to 7, so
                // at least six more nodes must follow it.
                if (value.ChildNodes[childIndex] is AsnInteger)
                {
                    this.i_Version = value.ChildNodes[childIndex++] as AsnInteger;
                    this.i_Version.NodeName = "Version";
                    minIndex++;
                    if (value.ChildCount < minIndex)
                    {
                        throw new Exception(
                            "Die Anzahl der Knoten des unsignierten Teiles des Attributzertifikates ist falsch."
                            );
                    }
                }
                // Each mandatory field is matched in a fixed order by node type, and a mismatch at
                // any step falls through to the final throw. The minimum count checks above ensure
                // that indices up to the attributes field exist.
                if (value.ChildNodes[childIndex] is AsnContext)
                {
                    this.i_Holder = (AsnContext)value.ChildNodes[childIndex++];
                    this.i_Holder.NodeName = "Holder";
                    if (this.i_Holder.ChildCount > 0)
                    {
                        // Context [0] names its child Base Certificate ID and builds the
                        // IssuerSerial only when that child has two nodes. Context [1] replaces
                        // its child with a GeneralNames wrapper so SubjectName can read it. Other
                        // contexts are left unchanged.
                        if (this.i_Holder.ContextNumber == 0)
                        {
                            this.i_Holder.ChildNodes[0].NodeName = "Base Certificate ID";
                            if (this.i_Holder.ChildNodes[0].ChildCount == 2)
                            {
                                this.i_IssuerSerial = new IssuerSerial(this.i_Holder.ChildNodes[0]);
                            }
                        }
                        else if (this.i_Holder.ContextNumber == 1)
                        {
                            this.i_Holder.ChildNodes[0].NodeName = "Subject Name";
                            this.i_Holder.ChildNodes[0] = new GeneralNames(this.i_Holder.ChildNodes[0]);
                        }
                    }
                    if (value.ChildNodes[childIndex] is AsnSequence)
                    {
                        // The issuer is wrapped as GeneralNames only for a missing or zero
                        // version, which is the only case IssuerName can read.
                        if (this.i_Version == null || this.i_Version.IntValue.IntValue == 0)
                        {
                            this.i_Issuer = new GeneralNames(value.ChildNodes[childIndex++]);
                        }
                        else
                        {
                            this.i_Issuer = (AsnSequence)value.ChildNodes[childIndex++];
                        }
                        this.i_Issuer.NodeName = "Issuer";
                        if (value.ChildNodes[childIndex] is AsnSequence)
                        {
                            this.i_SignatureAlgorithmIdentifier = (AsnSequence)value.ChildNodes[childIndex++];
                            this.i_SignatureAlgorithmIdentifier.NodeName = "Signature AlgorithmIdentifier";
                            if (value.ChildNodes[childIndex] is AsnInteger)
                            {
                                this.i_SerialNumber = (AsnInteger)value.ChildNodes[childIndex++];
                                this.i_SerialNumber.NodeName = "Serial Number";
                                // The validity period must be a sequence of exactly two nodes
                                // before its children are named and read.
                                if (value.ChildNodes[childIndex] is AsnSequence && value.ChildNodes[childIndex].ChildCount == 2)
                                {
                                    this.i_ValidityPeriod = (AsnSequence)value.ChildNodes[childIndex++];
                                    this.i_ValidityPeriod.NodeName = "Attribute Certificate Validity Period";
                                    this.i_ValidityPeriod.ChildNodes[0].NodeName = "Valid Not Before";
                                    this.i_ValidityPeriod.ChildNodes[1].NodeName = "Valid Not After";
                                    if (value.ChildNodes[childIndex] is AsnSequence)
                                    {
                                        this.i_Attributes = new Attributes(value.ChildNodes[childIndex++]);
                                        this.i_Attributes.NodeName = "Attributes";
                                        // After the attributes, an optional BIT STRING is the
                                        // issuer unique id and an optional SEQUENCE is the
                                        // extensions. Both are checked against ChildCount because
                                        // either may be absent.
                                        if (value.ChildCount > childIndex && value.ChildNodes[childIndex] is AsnBitString)
                                        {
                                            this.i_IssuerUniqueId = (AsnBitString)value.ChildNodes[childIndex++];
                                            this.i_IssuerUniqueId.NodeName = "Issuer Unique Identifier";
                                        }
                                        if (value.ChildCount > childIndex && value.ChildNodes[childIndex] is AsnSequence)
                                        {
                                            try
                                            {
                                                // A failure while parsing the extensions is rethrown
                                                // with a message specific to the extensions element,
                                                // and the original exception is kept as the inner
                                                // exception.
                                                this.i_Extensions = new Extensions(value.ChildNodes[childIndex++]);
                                            }
                                            catch (Exception exc)
                                            {
                                                throw new Exception("Fehler im Extensions - Element des Attributzertifikates.", exc);
                                            }
                                        }
                                        else
                                        {
                                            this.i_Extensions = null;
                                        }
                                        // Parsing succeeds only when every child was consumed.
                                        // Example: with 8 children and no version, if the seventh
                                        // is neither a BIT STRING nor a SEQUENCE, childIndex stays
                                        // at 6 and the throw below is reached.
                                        if (value.ChildCount == childIndex)
                                        {
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                throw new Exception("Das Attributzertifikat ist fehlerhaft.");
            }
        }

        public override string ToString()
        {
            return "Attributzertifikat";
        }
        /// <summary>
        /// Access to the Issuer Certificate - use embedded issuer signed description or stored Issuer certificate
        /// </summary>
        public Certificate IssuerCertificate
        {
            get
            {
                // A stored verification result that carries an issuer certificate wins. Otherwise
                // the certificate store is queried by IssuerName, which throws for version 1 and
                // higher.
                if (this.i_VerificationResult != null)
                {
                    Certificate retValurCert = this.i_VerificationResult.IssuerCertificate;
                    if (retValurCert != null)
                    {
                        return retValurCert;
                    }
                }
                return CertificateStore.GetCertificate(this.IssuerName);
            }
        }

        public bool HasCrlDistributionPoint
        {
            get
            {
                if (this.Extensions == null)
                {
                    return false;
                }
                if (this.Extensions.GetExtension("2.5.29.31") != null)
                {
                    return true;
                }
                Certificate issingCert = this.IssuerCertificate;
                return issingCert != null && issingCert.HasCrlDistributionPoint;
            }
        }
    }
}
