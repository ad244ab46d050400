/*
 * Models an X.509 certificate as a signed ASN.1 node tree and keeps the to-be-signed fields as
 * separate typed members. On input, the ToBeSigned setter splits the sequence into these members.
 * On output, the ToBeSigned getter rebuilds the sequence from whatever the members currently hold,
 * so changes made through the property setters appear in the next encoding. Validity dates,
 * subject and key hashes, CA status and the OCSP URL are all read from these members and from the
 * extensions. Issuer lookups try a per-instance cache first, then the attached
 * VerifyCertificateResult, then CertificateStore.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using AlleLio.Cryptography.X509;

namespace AlleLio.Cryptography
{
	[Serializable]
	public class Certificate : Signed, IVerifiablePKICertificate, IVerifiableCertificate, ICloneable
	{
		/// <summary>
		/// Created by each constructor once the structure check passes, and replaceable through
		/// SetVerificationResult; the issuer getters read it before falling back to
		/// CertificateStore.
		/// </summary>
		private VerifyCertificateResult i_VerificationResult;
		/// <summary>
		/// Caches for IssuerCertificate and IssuerCertificates. Once set, they are returned as they
		/// are, even if the verification result changes later.
		/// </summary>
		private Certificate i_Issuer;
		private Certificate[] i_Issuers;

		public Certificate() : base(Certificate.GetDefaultNodes())
		{
			this.ThrowIfNotValid();
			i_VerificationResult = new VerifyCertificateResult(this);
		}

		public Certificate(byte[] derEncoded):base(TLVNode.Create(derEncoded))
		{
			this.ThrowIfNotValid();
			i_VerificationResult = new VerifyCertificateResult(this);
		}

		public Certificate(TLVNode tlvNode):base(tlvNode)
		{
			this.ThrowIfNotValid();
			i_VerificationResult = new VerifyCertificateResult(this);
		}

		public Certificate(string fileName):base(fileName)
		{
			this.ThrowIfNotValid();
			i_VerificationResult = new VerifyCertificateResult(this);
		}

		/// <summary>
		/// Builds a placeholder certificate: the to-be-signed part, the signature algorithm and an
		/// empty signature bit string, in that order. Version [0] holds 2, which X.509 uses for v3.
		/// Both names are empty, both validity times are the current local time, the public key is
		/// an empty bit string, and a single basic-constraints extension has CA set to false.
		/// </summary>
		private static TLVNode[] GetDefaultNodes()
		{
			TLVNode[] result = new TLVNode[3];
			result[2] = new AsnBitString(new byte[0]);
			result[1] = new AsnSequence(new TLVNode[] { new AsnObjectIdentifier("1.2.840.113549.1.1.5"), new AsnNull() });
			result[0] = new AsnSequence(new TLVNode[] 
            {
                new AsnContext(new AsnInteger(2), 0),
                new AsnInteger(1),
                new AsnSequence(new TLVNode[] { new AsnObjectIdentifier("1.2.840.113549.1.1.5"), new AsnNull() }),
                new X509Name(),
                new AsnSequence(new TLVNode[] { new AsnUtcTime(DateTime.Now), new AsnUtcTime(DateTime.Now) }),
                new X509Name(),
                new AsnSequence(new TLVNode[] { new AsnSequence(new TLVNode[] { new AsnObjectIdentifier("1.2.840.113549.1.1.1"), new AsnNull() }), new AsnBitString(new byte[0]) }),
                new AsnContext(new Extensions(new Extension[] {new BasicConstraintsExtension(false)}), 3)
            });

			return result;
		}

		public TLVNode ASNCertificate
		{ 
			get { return this; } 
		}

		#region ICertificate und IVerifiableCertificate Member

		public TLVNode IssuerUniqueIdentifier
		{
			get { return i_IssuerUniqueIdentifier; }
			set { i_IssuerUniqueIdentifier = value; }
		}
		private TLVNode i_IssuerUniqueIdentifier;

		/// <summary>
		/// When no explicit version is stored, a new AsnInteger(0) (v1) is returned on every call,
		/// so changes made to that returned object are not kept.
		/// </summary>
		public AsnInteger Version
		{
			get 
			{
				if(i_Version == null)
					return new AsnInteger(0);
				else
					return i_Version;
			}
			set { i_Version = value; }
		}

		private AsnInteger i_Version;

		public TLVNode SubjectUniqueIdentifier
		{
			get { return i_SubjectUniqueIdentifier; }
			set { i_SubjectUniqueIdentifier = value; }
		}
		private TLVNode i_SubjectUniqueIdentifier;

		public Extensions Extensions
		{
			get { return i_Extensions; }
			set { i_Extensions = value; }
		}
		private Extensions i_Extensions;

		public AsnSequence UnsignedCertificate
		{
			get
			{ 
				TLVNode unsignedTLVNode = this.ToBeSigned;
				if(unsignedTLVNode == null)
					return null;
				else if(unsignedTLVNode is AsnSequence)
					return unsignedTLVNode as AsnSequence;
				else
					throw new Exception("ToBeSigned muss in einem Zertifikat vom Typ AsnSequence sein.");
			}
			set { ToBeSigned = value; }
		}
		
		/// <summary>
		/// The six mandatory fields are always emitted. The four optional ones are counted out when
		/// null. Example: with no version and no unique identifiers but with extensions, nodeCount
		/// is 10-1-1-1 = 7. Version is wrapped in context tag [0] and extensions in [3], which
		/// mirrors how the setter unwraps them.
		/// </summary>
		public override TLVNode ToBeSigned
		{
			get
			{ 
				int nodeCount = 10; // zählt die Anzahl der Knoten für das Zertifikat
				if(i_Version == null)
					nodeCount--;
				if(i_IssuerUniqueIdentifier == null)
					nodeCount--;
				if(i_SubjectUniqueIdentifier == null)
					nodeCount--;
				if(i_Extensions == null)
					nodeCount--;

				TLVNode[] nodes = new TLVNode[nodeCount];
				int i = 0;
				if(i_Version != null)
					nodes[i++] = new AsnContext(i_Version, 0);
				nodes[i++] = i_SerialNumber;
				nodes[i++] = i_SignatureAlgorithmIdentifier;
				nodes[i++] = i_IssuerName;
				nodes[i++] = i_Validity;
				nodes[i++] = i_SubjectName;
				nodes[i++] = i_SubjectPublicKeyInfo;
				if(i_IssuerUniqueIdentifier != null)
					nodes[i++] = i_IssuerUniqueIdentifier;
				if(i_SubjectUniqueIdentifier != null)
					nodes[i++] = i_SubjectUniqueIdentifier;
				if(i_Extensions != null)
					nodes[i++] = new AsnContext(new TLVNode[] {i_Extensions}, 3);

				return new AsnSequence(nodes) { NodeName = "Certificate Info"};
			}
			set
			{
				// Parses strictly in X.509 order. Each mandatory field is checked only when the
				// one before it matched. A mismatch at any step, or children left over after the
				// optional fields, falls through to the final "fehlerhaft" exception. Only 6 to 10
				// children are accepted.
				TLVNode.CheckNullAndNonvalid(value);
				if(!(value is AsnSequence)) 
					throw new Exception("ToBeSigned muss in einem Zertifikat vom Typ AsnSequence sein.");
				if(value.ChildCount < 6 || value.ChildCount > 10) 
					throw new Exception("Die Anzahl der Knoten des unsignierten Teiles des Zertifikates ist falsch.");

				int i = 0;
				// A tag byte of 0xa0 is context-specific constructed [0]: an explicit version
				// wrapper holding one integer. Without it, i_Version is cleared, which stands for
				// v1.
				if(value.ChildNodes[i].Type[0] == 0xa0) 
				{
					if(value.ChildNodes[i].ChildCount == 1 && value.ChildNodes[i].ChildNodes[0] is AsnInteger) 
					{
						this.i_Version = (AsnInteger) value.ChildNodes[i++].ChildNodes[0];
						this.i_Version.NodeName = "Version";
					}
					else
						throw new Exception("Das optionale Feld 'Version' ist fehlerhaft. Es muss vom Typ AsnInteger sein.");
				} 
				else 
					this.i_Version = null;

				if(value.ChildNodes[i] is AsnInteger) 
				{
					this.i_SerialNumber = (AsnInteger) value.ChildNodes[i++];
					this.i_SerialNumber.NodeName = "Serial Number";
					if(value.ChildNodes[i] is AsnSequence) 
					{
						this.i_SignatureAlgorithmIdentifier = (AsnSequence) value.ChildNodes[i++];
						this.i_SignatureAlgorithmIdentifier.NodeName = "Signature Algorithm Identifier";
						if(value.ChildNodes[i] is AsnSequence) 
						{
							this.i_IssuerName = new X509Name(value.ChildNodes[i++]);
							this.i_IssuerName.NodeName = "Issuer Name";
							// Validity must have exactly two children, because the Valid Not
							// Before/After accessors index positions 0 and 1 directly.
							if(value.ChildNodes[i] is AsnSequence && value.ChildNodes[i].ChildCount == 2) 
							{
								this.i_Validity = (AsnSequence) value.ChildNodes[i++];
								this.i_Validity.NodeName = "Validity";
								this.i_Validity.ChildNodes[0].NodeName = "Valid Not Before";
								this.i_Validity.ChildNodes[1].NodeName = "Valid Not After";
								if(value.ChildNodes[i] is AsnSequence) 
								{
									this.i_SubjectName = new X509Name(value.ChildNodes[i++]);
									this.i_SubjectName.NodeName = "Subject Name";
									if(value.ChildNodes[i] is AsnSequence) 
									{
										this.i_SubjectPublicKeyInfo = (AsnSequence) value.ChildNodes[i++];
										this.i_SubjectPublicKeyInfo.NodeName = "Subject Public Key Info";
										// ab hier sind alle Felder nur optional, darum bweginnt jetzt der techische Teil des Lesens.
										if(value.ChildNodes.Length > i && value.ChildNodes[i].Type[0] == 0x81) 
										{
											this.i_IssuerUniqueIdentifier = value.ChildNodes[i++];
											this.i_IssuerUniqueIdentifier.NodeName = "Issuer Unique Identifier";
										}
										else
											this.i_IssuerUniqueIdentifier = null;
										if(value.ChildNodes.Length > i && value.ChildNodes[i].Type[0] == 0x82) 
										{
											this.i_SubjectUniqueIdentifier = value.ChildNodes[i++];
											this.i_SubjectUniqueIdentifier.NodeName = "Subject Unique Identifier";
										}
										else
											this.i_SubjectUniqueIdentifier = null;
										if(value.ChildNodes.Length > i && value.ChildNodes[i].Type[0] == 0xa3) 
										{
											if(value.ChildNodes[i].ChildCount == 1) 
											{
												i_Extensions = new AlleLio.Cryptography.X509.Extensions(value.ChildNodes[i++].ChildNodes[0]);
												i_Extensions.NodeName = "Extensions";
											}
											else
												throw new Exception("Das Zertifikat ist fehlerhaft.");
										}
										else
											this.i_Extensions = null;
										// This is the only successful exit: every child must have
										// been consumed. Anything else reaches the exception
										// below.
										if(value.ChildNodes.Length == i) 
											return;
									}
								}
							}
						}
					}
				}
				throw new Exception("Das Zertifikat ist fehlerhaft.");
			}
		}

		public AsnInteger SerialNumber
		{
			get { return i_SerialNumber; }
			set { i_SerialNumber = value; }
		}
		private AsnInteger i_SerialNumber;

		public AsnSequence SignatureAlgorithmIdentifier
		{
			get { return i_SignatureAlgorithmIdentifier; }
			set { i_SignatureAlgorithmIdentifier = value; }
		}
		private AsnSequence i_SignatureAlgorithmIdentifier;

		public X509Name IssuerName
		{	
			get { return i_IssuerName; }
			set { i_IssuerName = value; }
		}
		private X509Name i_IssuerName;

		public AsnSequence ValidityNode
		{
			get { return i_Validity; }
			set { i_Validity = value; }
		}
		private AsnSequence i_Validity;

		/// <summary>
		/// Accepts either UTCTime or GeneralizedTime for the first validity entry. Any other node
		/// type, or a validity sequence without exactly two children, throws.
		/// </summary>
		public DateTime ValidNotBefore
		{
			get 
			{
				if(i_Validity == null || i_Validity.ChildNodes == null || i_Validity.ChildNodes.Length != 2)
					throw new Exception("Die Zertifikatsgültigkeit ist fehlerhaft.");
				if(i_Validity.ChildNodes[0] is AsnUtcTime)
					return ((AsnUtcTime) i_Validity.ChildNodes[0]).DateTime;
				else if(i_Validity.ChildNodes[0] is AsnGeneralizedTime)
					return ((AsnGeneralizedTime) i_Validity.ChildNodes[0]).DateTime;
				else
					throw new Exception("Die Zertifikatsgültigkeit ist fehlerhaft.");
			}
			// Writes into the existing time node in place. The encoding type (UTC or Generalized)
			// is kept, and no new node is created.
			set
			{
				if(i_Validity.ChildNodes[0] is AsnUtcTime)
					((AsnUtcTime) i_Validity.ChildNodes[0]).DateTime = value;
				if(i_Validity.ChildNodes[0] is AsnGeneralizedTime)
					((AsnGeneralizedTime) i_Validity.ChildNodes[0]).DateTime = value;
			}
		}

		public DateTime ValidNotAfter
		{
			get 
			{
				if(i_Validity == null || i_Validity.ChildNodes == null || i_Validity.ChildNodes.Length != 2)
					throw new Exception("Die Zertifikatsgültigkeit ist fehlerhaft.");
				if(i_Validity.ChildNodes[1] is AsnUtcTime)
					return ((AsnUtcTime) i_Validity.ChildNodes[1]).DateTime;
				else if(i_Validity.ChildNodes[1] is AsnGeneralizedTime)
					return ((AsnGeneralizedTime) i_Validity.ChildNodes[1]).DateTime;
				else
					throw new Exception("Die Zertifikatsgültigkeit ist fehlerhaft.");
			}
			set
			{
				if(i_Validity.ChildNodes[1] is AsnUtcTime)
					((AsnUtcTime) i_Validity.ChildNodes[1]).DateTime = value;
				if(i_Validity.ChildNodes[1] is AsnGeneralizedTime)
					((AsnGeneralizedTime) i_Validity.ChildNodes[1]).DateTime = value;
			}
		}

		public X509Name SubjectName
		{
			get { return i_SubjectName; }
			set { i_SubjectName = value; }
		}
		private X509Name i_SubjectName;

		/// <summary>
		/// SHA-1 over the DER encoding of the subject name (its Binary form), not over its string
		/// form.
		/// </summary>
		public Byte[] SubjectNameHash
		{
			get 
			{
				SHA1Managed collect = new SHA1Managed();
				return collect.ComputeHash(this.SubjectName.Binary);
			}
		}

		public AsnSequence SubjectPublicKeyInfo
		{
			get { return i_SubjectPublicKeyInfo; }
			set { i_SubjectPublicKeyInfo = value; }
		}
		private AsnSequence i_SubjectPublicKeyInfo;


		/// <summary>
		/// Hashes the subject public key bit string after stripping its leading zero bytes.
		/// Example: content {0x00, 0x30, ...} gives prefixZeros = 1, so hashing starts at the 0x30
		/// byte.
		/// </summary>
		public byte[] SubjectPublicKeyInfoHash
		{
			get
			{
				SHA1Managed collect = new SHA1Managed();
				int prefixZeros = 0;
				byte[] content = SubjectPublicKeyInfo.ChildNodes[1].Value;
				for(;content[prefixZeros] == 0; prefixZeros++)
				{
				}
				byte[] hashData = new byte[content.Length - prefixZeros];
				Array.Copy(content, prefixZeros, hashData, 0, hashData.Length);
				return collect.ComputeHash(hashData);
			}
		}

		#endregion

		#region ICertificate und IVerifiablePKICertificate Member

		/// <summary>
		/// Both properties are aliases: the first one shares its storage with
		/// SignatureAlgorithmIdentifier, and the second one with the base class's EncryptedHash.
		/// </summary>
		public AsnSequence CertificateSignatureAlgorithmIdentifier
		{
			get { return this.SignatureAlgorithmIdentifier; }
			set { this.SignatureAlgorithmIdentifier = value; }
		}

		public AsnBitString CertificateSignature
		{
			get { return this.EncryptedHash; }
			set { this.EncryptedHash = value; }
		} 
		#endregion

		/// <summary>
		/// Ist TRUE, wenn das Zertifikat ein Rootzertifikat mit selbst-signierter Struktur ist.
		/// </summary>
		public bool IsRoot
		{
			get
			{
				// Only the issuer and subject names are compared; the signature is not checked. A
				// certificate whose names match counts as root even if it was signed by another
				// key.
				if(!this.Valid) throw new Exception("Certificate structure not valid!");
				if(this.IssuerName.Equals(this.SubjectName)) 
					return true;
				else
					return false;
			}
		}

		/// <summary>
		/// Zeigt an, ob ein Zertifikat ein A-CA-Zertifikat ist, also einen neuen CA-Pfad starten kann.
		/// </summary>
		public bool IsCa
		{
			get
			{
				Extensions extensions = this.Extensions;
				if(extensions != null) 
				{
					KeyUsageExtension keyUsage = extensions.KeyUsage;
					BasicConstraintsExtension basicConstraints = extensions.BasicConstraints;

					// Entweder hat es das BasicConstraints.CA - Bit,
					// oder es hat zumindest die KeyCertSign - Eigenschaft. 
					if((basicConstraints != null && basicConstraints.CA == true) || 
						(basicConstraints == null && keyUsage != null && keyUsage.KeyCertSign == true)
						) 
						return true;
				}
				return false;
			}
		}

		public string DirectoryName
		{
			get { return this.SubjectName.DirectoryName; }
		}

		/// <summary>
		/// False when there are no extensions or no qualified-statements extension; otherwise the
		/// extension's own flag decides.
		/// </summary>
		public bool QualifiedCertificateCompliance
		{
			get
			{
				if(this.Extensions != null) 
				{
					QualifiedCertificateStatementsExtension qualifiedCertificateExtension = this.Extensions.QualifiedCertificateExtension;
					if(qualifiedCertificateExtension != null) 
						return qualifiedCertificateExtension.QualifiedCertificateCompliance;
				}
				return false;
			}
		}

		public string HttpOcspUrl
		{
			get 
			{
				if(this.Extensions == null) return null;
				// die AuthorityInfoAccess - Erweiterung
				Extension authorityInfo = this.Extensions.GetExtension("1.3.6.1.5.5.7.1.1");
				if(authorityInfo == null) return null;
				foreach(TLVNode subNode in authorityInfo.ExtensionValue.ChildNodes) 
				{
					// Each AccessDescription is taken to be a pair of method and location. Only
					// entries with the OCSP access method are considered, and the first URI is returned.
					if(subNode.ChildNodes.Length == 2 && subNode.ChildNodes[0] is AsnObjectIdentifier && ((AsnObjectIdentifier)subNode.ChildNodes[0]).OidString == "1.3.6.1.5.5.7.48.1")
					{
						TLVNode accessMethod = subNode.ChildNodes[0];
						TLVNode accessLocation = subNode.ChildNodes[1];
						// 0x86 is the implicit context tag [6], the URI choice of GeneralName.
						// Other location forms are skipped and the loop moves to the next access
						// description.
						if(accessLocation.Type[0] == 0x80 + 6) // URI = Type 6, kontextspez. Implicit = 8x
						{
							string theURLString;
							theURLString = Encoding.ASCII.GetString(accessLocation.Value); // entweder nur die URL oder http:/, je nach Generator.
							if(theURLString.ToLower().StartsWith("http://")) 
								return theURLString;
							theURLString = "http://" + theURLString;
							try
							{
								Uri uri = new Uri(theURLString);
								return uri.AbsoluteUri;
							} 
							catch(UriFormatException)
							{
								return Encoding.ASCII.GetString(accessLocation.Value);
							}
						}
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Requires all six mandatory to-be-signed members plus the base structure check. The four
		/// optional members play no part.
		/// </summary>
		public override bool Valid
		{
			get
			{
				return this.i_SerialNumber != null
					&& this.i_SignatureAlgorithmIdentifier != null
					&& this.i_IssuerName != null
					&& this.i_Validity != null
					&& this.i_SubjectName != null
					&& this.i_SubjectPublicKeyInfo != null
					&& base.Valid;
			}
		}

		/// <summary>
		/// Liefert die Bezeichnung CommonName oder OrganizationName wenn der CommonName nicht
		/// existiert. Liefert "Unbekannt" wenn beides nicht vorhanden ist.
		/// </summary>
		public override string ToString()
		{
			// A missing subject name gives "Ungültiges Zertifikat" rather than an exception, so
			// this method can be used on partly built instances.
			if(this.SubjectName == null) 
				return "Ungültiges Zertifikat";
			else if(this.SubjectName.CommonName != null) 
				return this.SubjectName.CommonNameString;
			else if(this.SubjectName.OrganizationName != null)
				return this.SubjectName.OrganizationNameString;
			else
				return "Unbekannt";
		}

		/// <summary>
		/// Ist das Zertifikat mit dem Schlüssel des Diensteanbieters signiert, liefert es dieses Zertifikat.
		/// </summary>
		public Certificate IssuerCertificate
		{
			get 
			{
				// Lookup order: cached issuer, then the verification result's issuer, then
				// CertificateStore by issuer name for non-root certificates. A root returns itself
				// without caching. A null result from the store is not remembered, so the next
				// call looks it up again.
				if(i_Issuer != null)
					return i_Issuer;
				// Ist der Herausgeber bereits im Rahmen der Verifikation ermittelt worden?
				if(i_VerificationResult != null) 
				{
					Certificate issuer = i_VerificationResult.IssuerCertificate;
					if(issuer != null) 
					{
						i_Issuer = issuer;
						return i_Issuer;
					}
				}
				if(!this.IsRoot) 
				{
					i_Issuer = CertificateStore.GetCertificate(this.IssuerName);
					return i_Issuer;
				}
				else
					return this;
			}
		}

		/// <summary>
		/// Liefert zu einem Zertifikat eine Kette von signierenden Zertifikaten. Das erste Zertifikat ist dasselbe wie IssuerCertificate,
		/// der Rest sind Zertifikate, die dieses signiert haben. Der Letzte ist in der Regel ein Rootzertifikat.
		/// 
		/// Diese Methode liefert nicht zwingend die für diese Zertifikatsstruktur nächsten Issuer, wenn dieses Zertifikat von einem
		/// Zertifikat verifiziert wurde, das nicht in ein Root-Zertifikat mündet.
		/// </summary>
		public Certificate[] IssuerCertificates
		{
			get 
			{
				// Same lookup order as IssuerCertificate. A root yields a one-element array
				// holding itself, which is built anew on each call.
				if(i_Issuers != null)
					return i_Issuers;
				// Sind die Issuer bereits im Rahmen der Verifikation ermittelt worden?
				if(i_VerificationResult != null) 
				{
					Certificate[] issuers = i_VerificationResult.IssuerCertificates;
					if(issuers != null) 
					{
						i_Issuers = issuers;
						return i_Issuers;
					}
				}
				if(!this.IsRoot) 
				{
					i_Issuers = CertificateStore.GetIssuers(this);
					return i_Issuers;
				}
				else
					return new Certificate[] {this};
			}
		}

		/// <summary>
		/// Replaces the result created by the constructor. Issuers already cached stay in place,
		/// because the getters consult the result only while their own cache field is null.
		/// </summary>
		internal void SetVerificationResult(VerifyCertificateResult result)
		{
			i_VerificationResult = result;
		}

		public VerifyCertificateResult VerificationResult
		{
			get { return this.i_VerificationResult; }
		}

		#region ICloneable Member

		public object Clone()
		{
			// Re-parses the DER encoding, so the clone has its own node tree and a new
			// verification result. The issuer caches are not carried over.
			return new Certificate(this.Binary);
		}

		#endregion

		public bool HasCrlDistributionPoint
		{
			get
			{
				if(this.Extensions == null)
					return false;
				// Hat es in der einzelnen Struktur einen Punkt?
				Extension extension = this.Extensions.GetExtension("2.5.29.31");
				if(extension == null)
				{
					// wenn nicht, prüfe ob der Punkt in der höheren Struktur gesetzt ist.
					Certificate issuerCert = this.IssuerCertificate;
					return (issuerCert != null && issuerCert != this && issuerCert.HasCrlDistributionPoint);
				}
				else
					return true;
			}
		}
	}
}
