/*
 * Models the PKCS#7/CMS ContentInfo, its signedData form and the SignedData structure as ASN.1
 * node trees. Each type parses its child nodes and rebuilds child nodes for encoding. ContentInfo
 * holds a content type OID and an optional content that is unwrapped from and rewrapped into
 * context tag [0]. Signature restricts it to the signedData OID, reparses the content as
 * SignedData, and reads certificates and signer infos through that SignedData. SignedData splits
 * its four to six children into version, digest algorithms, inner ContentInfo, optional
 * certificates, optional revocation lists and signer infos. Parse errors are rethrown, wrapped in
 * one exception per structure.
 */
using System;
using System.Collections;

namespace AlleLio.Cryptography
{
    /// <summary>
    /// A sequence of a content type OID and, optionally, a content node; Content holds the inner
    /// node without its [0] wrapper.
    /// </summary>
    public class ContentInfo : AsnSequence
    {
        /// <summary>
        /// Builds a ContentInfo of the PKCS#7 data type (1.2.840.113549.1.7.1) with no content.
        /// </summary>
        public ContentInfo()
            : base(new TLVNode[] { new AsnObjectIdentifier("1.2.840.113549.1.7.1") })
        {
        }

        public ContentInfo(TLVNode[] nodes)
            : base(nodes)
        {
        }

        public ContentInfo(TLVNode node)
            : base(node)
        {
        }

        public ContentInfo(string fileName)
            : base(fileName)
        {
        }

        private AsnObjectIdentifier i_ContentType;

        public AsnObjectIdentifier ContentType
        {
            get
            {
                return i_ContentType;
            }
            set
            {
                i_ContentType = value;
            }
        }

        private TLVNode i_Content;

        public TLVNode Content
        {
            get
            {
                return i_Content;
            }
            set
            {
                i_Content = value;
            }
        }

        /// <summary>
        /// Requires a content type; the content is optional.
        /// </summary>
        public override bool Valid
        {
            get
            {
                return i_ContentType != null && base.Valid;
            }
        }

        /// <summary>
        /// Wraps the content in context tag [0] again, so a node whose wrapper SetChildNodes
        /// removed is encoded in the same shape; without content only the OID is emitted.
        /// </summary>
        protected override TLVNode[] GetChildNodes()
        {
            if (i_Content != null)
            {
                return new TLVNode[] { i_ContentType, new AsnContext(i_Content, (byte)0) };
            }
            else
            {
                return new TLVNode[] { i_ContentType };
            }
        }

        /// <summary>
        /// Accepts one or two nodes: the type OID, then a [0] context node (type byte 0xA0) with
        /// exactly one child, which becomes Content. Any other shape throws; when only the second
        /// node is wrong, the content type has already been set.
        /// </summary>
        protected override void SetChildNodes(TLVNode[] nodes)
        {
            if (nodes == null || nodes.Length > 2 || nodes.Length < 1)
            {
                throw new Exception("Eine ContentInfo Struktur muss aus einem oder zwei Knoten bestehen.");
            }

            if (nodes[0] is AsnObjectIdentifier)
            {
                i_ContentType = nodes[0] as AsnObjectIdentifier;
            }
            else
            {
                throw new Exception("Der erste Knoten von ContentInfo (ContentType) muss ein AsnObjectIdentifier sein.");
            }

            if (nodes.Length == 2)
            {
                if (nodes[1] is AsnContext && nodes[1].Type[0] == 0xA0 && nodes[1].ChildCount == 1)
                {
                    i_Content = nodes[1].ChildNodes[0];
                }
                else
                {
                    throw new Exception("Der zweite Knoten von ContentInfo muss ein AsnContext mit der ID 0 sein und muss einen Unterknoten besitzen.");
                }
            }
        }
    }

    /// <summary>
    /// A ContentInfo whose type must be signedData (1.2.840.113549.1.7.2) and whose content is a
    /// SignedData; each instance owns one VerifySignatureResult created for it.
    /// </summary>
    public class Signature : ContentInfo
	{
		#region Constructors
		/// <summary>
		/// Builds a signedData ContentInfo around a SignedData with the default children from
		/// SignedData.GetDefaultChildNodes.
		/// </summary>
		public Signature() : base(new TLVNode[] { new AsnObjectIdentifier("1.2.840.113549.1.7.2"), new AsnContext(new SignedData(), (byte)0) })
		{
            // Runs after the base constructor, so VerificationResult is still null while the base
            // is being constructed.
            this.i_VerificationResult = new VerifySignatureResult(this);
		}

		public Signature(TLVNode node) : base(node)
		{
            this.i_VerificationResult = new VerifySignatureResult(this);
		}

		public Signature(string fileName) : base(fileName)
		{
            this.i_VerificationResult = new VerifySignatureResult(this);
		}

		/// <summary>
		/// Parses the DER bytes into a node tree first and hands that tree to the ContentInfo
		/// constructor.
		/// </summary>
		public Signature(byte[] derEncoded) : base(TLVNode.Create(derEncoded))
		{
            this.i_VerificationResult = new VerifySignatureResult(this);
		}
		#endregion

		private void SetDefaults()
		{
		}
			
		/// <summary>
		/// Null when the content is absent or not a SignedData; the members below that delegate to
		/// SignedData need it to be set.
		/// </summary>
		public SignedData SignedData
		{
			get
			{
				return this.Content as SignedData;
			}
			set
			{
				this.Content = value;
			}
		}

		public TLVNode[] ExtendedCertificateOrCertificate
		{
			set
			{
                SignedData.ExtendedCertificateOrCertificate = value;
            }
			get
			{
                return SignedData.ExtendedCertificateOrCertificate;
			}
        }

		public SignerInfo[] SignerInfo
		{
			set
			{
                SignedData.SignerInfo = value;
            }
			get
			{
                return SignedData.SignerInfo;
			}
        }

        /// <summary>
        /// Besides the base check, requires a SignedData content and the signedData OID.
        /// </summary>
        public override bool Valid
        {
            get
            {
                return this.SignedData != null && this.ContentType.OidString.CompareTo("1.2.840.113549.1.7.2") == 0 && base.Valid;
            }
        }

        /// <summary>
        /// Stricter than the base: exactly two nodes, with the signedData OID first. Of the second
        /// node only the child count is checked, and its single child is parsed into a new
        /// SignedData. Every failure, including those from SignedData, is rethrown wrapped as
        /// "Fehler beim Parsen der Signatur.".
        /// </summary>
        protected override void SetChildNodes(TLVNode[] nodes)
        {
            if (nodes == null || nodes.Length != 2)
            {
                throw new Exception("Die Signatur muss aus dem OID für SignedData und SignedData bestehen.");
            }

            try
            {
                if (!(nodes[0] is AsnObjectIdentifier))
                {
                    throw new Exception("Der erste Unterknoten muss vom Typ AsnObjectIdentifier sein.");
                }

                if (((AsnObjectIdentifier)(nodes[0])).OidString.CompareTo("1.2.840.113549.1.7.2") != 0)
                {
                    throw new Exception("Der Object Identifier ist nicht für SignedData (1.2.840.113549.1.7.2). Nur diese Signaturen werden unterstützt.");
                }

                this.ContentType = (AsnObjectIdentifier)(nodes[0]);

                if (nodes[1].ChildCount != 1)
                {
                    throw new Exception("Die Struktur SignedData ist nicht vorhanden.");
                }

                this.SignedData = new SignedData(nodes[1].ChildNodes[0]);
            }
            catch (Exception ex)
            {
                throw new Exception("Fehler beim Parsen der Signatur.", ex);
            }
        }

        /// <summary>
        /// Returns the first embedded Certificate whose issuer name equals child 0 and whose serial
        /// number equals child 1 of the IssuerAndSerialNumber node. Returns null when none matches
        /// or the signature carries no certificates; the node must have at least two children.
        /// </summary>
        public Certificate GetCertificate(TLVNode issuerAndSerialNumber)
        {
            Certificate[] list = this.Certificates;

			if (list == null)
				return null;

            foreach(Certificate c in list)
            {
                if (c.IssuerName.Equals(issuerAndSerialNumber.ChildNodes[0]) && c.SerialNumber.Equals(issuerAndSerialNumber.ChildNodes[1]))
                {
                    return c;
                }
            }

            return null;
        }

        /// <summary>
        /// Only entries that are Certificate instances are returned, so raw nodes kept when parsing
        /// a certificate failed are skipped. An empty array means a list exists but holds no
        /// Certificate. Example: entries [Certificate A, raw node B, Certificate C] give [A, C].
        /// </summary>
        public Certificate[] Certificates
        {
            get { 
            
                // A SignedData without certificates has no list.
                if (this.ExtendedCertificateOrCertificate == null)
                    return null;

                ArrayList list = new ArrayList();

                foreach (TLVNode certificate in this.ExtendedCertificateOrCertificate)
                {
                    Certificate cert = null;

                    if (certificate != null && certificate is Certificate)
                    {
                        cert = (Certificate)certificate;

                        list.Add(cert);
                    }
                }

                return list.ToArray(typeof(Certificate)) as Certificate[];
            }
        }

		/// <summary>
		/// Gets an array of Certificate. The Certificate objects corresponds to the list of SignerInfo objects.
		/// </summary>
        public Certificate[] GetSignerCertificates()
        {
            // The result has one entry per SignerInfo, in the same order, with null where no
            // embedded certificate matches; SignerInfo must not be null.
            ArrayList list = new ArrayList();

            foreach (SignerInfo si in this.SignerInfo)
            {
				list.Add(this.GetCertificate(si.IssuerAndSerialNumber));
            }

			return list.ToArray(typeof(Certificate)) as Certificate[];
        }

		/// <summary>
		/// Appends a Certificate or AttributeCertificate by building a new array one element
		/// longer, so an array obtained earlier from ExtendedCertificateOrCertificate keeps its old
		/// contents. Any other node type throws.
		/// </summary>
		public void AppendCertificate(TLVNode certificate)
        {
			if (certificate is AttributeCertificate || certificate is Certificate)
			{
				TLVNode[] list = this.ExtendedCertificateOrCertificate;
				int length = 0;

				if (list != null)
				{
					length = list.Length;
				
					TLVNode[] n = new TLVNode[length + 1];
				
					Array.Copy(list, 0, n, 0, length);
				
					n[length] = certificate;
				
					this.ExtendedCertificateOrCertificate = n;
				}
				else
				{
					// Without a list a new one-element list is created, which makes the
					// certificates node appear in SignedData.GetChildNodes.
					this.ExtendedCertificateOrCertificate = new TLVNode[] { certificate };
				}
			}
			else
			{
				throw new Exception("Es dürfen nur Zertifikate und Attributzertifikate eingehängt werden.");
			}
        }

		/// <summary>
		/// Null is ignored. Nodes are appended one by one, so if one throws, those before it stay
		/// appended.
		/// </summary>
		public void AppendCertificates(TLVNode[] certificates)
		{
			if (certificates != null)
			{
				foreach (TLVNode c in certificates)
				{
					this.AppendCertificate(c);
				}
			}
		}

		/// <summary>
		/// Returns null when there are no signer infos or index is not below their count; otherwise
		/// looks up that signer's certificate by issuer and serial number.
		/// </summary>
		public Certificate GetSignerCertificate(int index)
        {
            SignerInfo[] list = this.SignerInfo;

            if (list == null || list.Length <= index)
            {
                return null;
            }

            SignerInfo info = list[index];

            return GetCertificate(info.IssuerAndSerialNumber);
        }

        /// <summary>
        /// Created once per instance in every constructor; it refers back to this signature.
        /// </summary>
        private VerifySignatureResult i_VerificationResult;
		public VerifySignatureResult VerificationResult
		{
			get
			{
				return i_VerificationResult;
			}
		}
    }

	/// <summary>
	/// SignedData with a required version, digest algorithm set, inner ContentInfo and signer
	/// infos, plus optional certificates ([0]) and revocation lists ([1]) kept in separate fields.
	/// </summary>
	public class SignedData: AsnSequence
	{
		private TLVNode i_Version;
		private TLVNode i_DigestAlgorithmIdentifiers;
		private ContentInfo i_ContentInfo;
		private SignerInfo[] i_SignerInfo;

	    /// <summary>
	    /// Holds Certificate, AttributeCertificate or raw nodes, without the enclosing [0] node.
	    /// </summary>
	    private TLVNode[] i_ExtendedCertificateOrCertificate;
		private TLVNode i_CertificateRevocationLists;

		public SignedData()  : base(GetDefaultChildNodes())
		{
			
		}

		public SignedData(TLVNode node) : base(node)
		{
		
		}

		/// <summary>
		/// Default tree: version 1, a digest algorithm set whose single entry comes from
		/// XiHashAlgorithm.HashAlgorithmSequence, a data ContentInfo without content, and a set
		/// with one new SignerInfo. It has no certificates and no revocation lists.
		/// </summary>
		private static TLVNode[] GetDefaultChildNodes()
		{
			TLVNode[] nodes = new TLVNode[4];

			//Version
			nodes[0] = new AsnInteger(0x01);

			//DigestAlgorithmIdentifiers
            AsnSequence resTr03112 = XiHashAlgorithm.HashAlgorithmSequence;
			AsnSet digSet = new AsnSet(new TLVNode[] { resTr03112 });

            nodes[1] = digSet;

			//ContentInfo
            nodes[2] = new ContentInfo(new TLVNode[] { new AsnObjectIdentifier("1.2.840.113549.1.7.1") });

			//SignerInfos
			AsnSet signerInfoSet = new AsnSet(new TLVNode[] { new SignerInfo() });

            nodes[3] = signerInfoSet;

			return nodes;
		}

		protected override TLVNode[] GetChildNodes()
		{
			AsnSet signerInfoSet = new AsnSet(this.i_SignerInfo);

			// Six slots hold all children, with one fewer for each absent optional part. Example:
			// certificates present and no revocation lists gives c = 5: version, digests,
			// ContentInfo, [0] certificates, signer infos.
			int c = 6;

			if (this.i_CertificateRevocationLists == null)
				c--;

			if (this.i_ExtendedCertificateOrCertificate == null)
				c--;

			TLVNode[] nodes = new TLVNode[c];
							
			nodes[0] = this.i_Version;
			nodes[1] = this.i_DigestAlgorithmIdentifiers;
			nodes[2] = this.i_ContentInfo;

			int i = 3;

			if (this.i_ExtendedCertificateOrCertificate != null)
			{
				TLVNode[] n = new TLVNode[this.i_ExtendedCertificateOrCertificate.Length];
				
				for (int k = 0; k < n.Length; k++)
				{
					// Certificates are placed as they are; every other entry is wrapped in its own
					// [0] context node before the whole list goes into a [0] node.
					if (this.i_ExtendedCertificateOrCertificate[k] is Certificate)
					{
						n[k] = (this.i_ExtendedCertificateOrCertificate[k]);
					}
					else
					{
						n[k] = new AsnContext(this.i_ExtendedCertificateOrCertificate[k], (byte)0);
					}
				}

				nodes[i++] = new AsnContext(n, (byte)0);
			}

			if (this.i_CertificateRevocationLists != null)
				nodes[i++] = this.i_CertificateRevocationLists;

			// The signer info set is always last, at index c - 1.
			nodes[i] = signerInfoSet;
			
			return nodes;
		}

		/// <summary>
		/// Parses four to six nodes in a fixed order; shift tracks the position of the next
		/// optional part. Example: six nodes with certificates and revocation lists move shift from
		/// 3 to 5, where the signer info set must be, and the count check 6 == shift + 1 passes.
		/// Every exception is rethrown wrapped as "Fehler in der SignedData Struktur.".
		/// </summary>
		protected override void SetChildNodes(TLVNode[] nodes)
		{
			try
			{
				if (nodes == null || nodes.Length < 4 || nodes.Length > 6)
				{
					throw new Exception("Eine SignedData Struktur muss zwischen 4 und 6 Unterknoten haben.");
				}

				//Version
				if (nodes[0] is AsnInteger)
				{
					this.i_Version = (AsnInteger)(nodes[0]);
				}
				else
				{
					throw new Exception("Der erste Knoten muss vom Typ AsnInteger sein.");
				}

				//DigestAlgorithmIdentifiers
				if (nodes[1] is AsnSet)
				{
					this.i_DigestAlgorithmIdentifiers = (AsnSet)(nodes[1]);
				}
				else
				{
					throw new Exception("Der zweite Knoten muss vom Typ AsnSet sein.");
				}

                if (nodes[2] is AsnSequence)
                {
                    // The inner ContentInfo is reparsed from the sequence, so its rules for the
                    // content type and the [0] content apply here too.
                    i_ContentInfo = new ContentInfo(nodes[2]);
                }
                else
                {
                    throw new Exception("Der dritte Knoten muss vom Typ AsnSequence sein.");
                }

				int shift = 3;

				//Extended Certificate or Certificate (optional)
                if (nodes[3].Type[0] == 0xA0 && nodes[3] is AsnContext)
				{
					// Allocates one slot per child of the [0] certificates node. The check above
					// reads nodes[3], which is the same node as nodes[shift] here because shift is
					// still 3.
					this.i_ExtendedCertificateOrCertificate = new TLVNode[nodes[shift].ChildCount];
					
					for (int i = 0; i < nodes[shift].ChildCount; i++)
					{
                        // Children tagged 0xA0 or 0xA1 are tried as AttributeCertificate: from the
                        // node itself when it has three children, otherwise from its Value. Other
                        // children are tried as Certificate. A failed parse keeps the raw node, so
                        // one bad certificate never aborts parsing SignedData.
                        if (nodes[shift].ChildNodes[i].Type[0] == 0xA0)
						{
							try
							{
								if (nodes[shift].ChildNodes[i].ChildCount == 3)
								{
									this.i_ExtendedCertificateOrCertificate[i] = new AttributeCertificate(nodes[shift].ChildNodes[i]);	
								}
								else
								{
									this.i_ExtendedCertificateOrCertificate[i] = new AttributeCertificate(nodes[shift].ChildNodes[i].Value);	
								}
							}
							catch
							{
								this.i_ExtendedCertificateOrCertificate[i] = nodes[shift].ChildNodes[i];
							}
						}
						else if (nodes[shift].ChildNodes[i].Type[0] == 0xA1)
						{
							try
							{
								if (nodes[shift].ChildNodes[i].ChildCount == 3)
								{
									this.i_ExtendedCertificateOrCertificate[i] = new AttributeCertificate(nodes[shift].ChildNodes[i]);	
								}
								else
								{
									this.i_ExtendedCertificateOrCertificate[i] = new AttributeCertificate(nodes[shift].ChildNodes[i].Value);	
								}
							}
							catch (Exception)
							{
								this.i_ExtendedCertificateOrCertificate[i] = nodes[shift].ChildNodes[i];
							}
						}
						else
						{
							try
							{
								this.i_ExtendedCertificateOrCertificate[i] = new Certificate(nodes[shift].ChildNodes[i]);
							}
							catch (Exception)
							{
								this.i_ExtendedCertificateOrCertificate[i] = nodes[shift].ChildNodes[i];
							}
						}
					}
					
					shift++;
				}

				// Without this check, a four-node list whose fourth node is the certificates node
				// would index past the end.
				if (nodes.Length < (shift + 1))
				{
					throw new Exception("Die Unterknoten SignerInfos ist nicht vorhanden.");
				}

				//Certificate Revocation Lists (optional)
                if (nodes[shift].Type[0] == 0xA1 && nodes[shift] is AsnContext)
				{
					// Revocation lists (type byte 0xA1) are stored as the raw node, without
					// parsing.
					i_CertificateRevocationLists = nodes[shift++];
				}
				
				if (nodes.Length < (shift + 1))
				{
					throw new Exception("Die Unterknoten SignerInfos ist nicht vorhanden.");
				}

				//SignerInfos
				if (nodes[shift] is AsnSet)
				{
					// Each child of the set is parsed as SignerInfo; unlike certificates, a
					// failure here aborts the whole parse.
					this.i_SignerInfo = new SignerInfo[nodes[shift].ChildNodes.Length];
					
					for (int i = 0; i < nodes[shift].ChildNodes.Length; i++)
					{
						this.i_SignerInfo[i] = new SignerInfo(nodes[shift].ChildNodes[i]);
					}
				}
				else
				{
					throw new Exception("Der letzte Knoten muss vom Typ AsnSet sein.");
				}

				// Rejects any node after the signer info set. For example, five nodes whose index
				// 3 is already the signer info set fail here with 5 != 4.
				if (nodes.Length != (shift + 1))
				{
					throw new Exception("Die Anzahl der Knoten ist nicht korrekt.");
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Fehler in der SignedData Struktur.", ex);
			}
		}

		/// <summary>
		/// Requires the four mandatory parts and a valid signer info set, rebuilt from the array
		/// for the check, plus the base check. This getter does not look at the optional parts
		/// itself.
		/// </summary>
		public override bool Valid
		{
			get
			{
				if (i_Version != null && i_DigestAlgorithmIdentifiers != null && i_ContentInfo != null && i_SignerInfo != null &&
					(new AsnSet(i_SignerInfo).Valid) &&
					base.Valid)
				{
						return true;
				}

				return false;
			}
		}

		public TLVNode Version
		{
			get
			{
				return this.i_Version;
			}
			set
			{
				this.i_Version = value;
			}
		}

		public TLVNode DigestAlgorithmIdentifiers
		{
			get
			{
				return this.i_DigestAlgorithmIdentifiers;
			}
			set
			{
				this.i_DigestAlgorithmIdentifiers = value;
			}
		}

		public ContentInfo ContentInfo
		{
			get
			{
				return this.i_ContentInfo;
			}
			set
			{
				this.i_ContentInfo = value;
			}
		}

		public SignerInfo[] SignerInfo
		{
			get
			{
				return this.i_SignerInfo;
			}
			set
			{
				this.i_SignerInfo = value;
			}
		}

		/// <summary>
		/// The getter wraps the list into a set inside a [0] node. The setter clears the list on
		/// null and takes the set's children from a [0] node with one AsnSet child. It throws when
		/// that child is not a set and leaves the list unchanged for any other value.
		/// </summary>
		public TLVNode ExtendedCertificatesAndCertificate
		{
			get
			{
				if (this.i_ExtendedCertificateOrCertificate == null)
				{
					return null;
				}

				return new AsnContext(new AsnSet(this.i_ExtendedCertificateOrCertificate), (byte)0);
			}
			set
			{
				if (value == null)
				{
					this.i_ExtendedCertificateOrCertificate = null;
					return;
				}

				if (value is AsnContext && value.Type[0] == 0xA0 && value.ChildCount == 1)
				{
					AsnSet s = value.ChildNodes[0] as AsnSet;

					if (s == null)
					{
						throw new Exception("Der erste Knoten von ExtendedCertificatesAndCertificate muss Context 0 sein.");
					}

					this.i_ExtendedCertificateOrCertificate = s.ChildNodes;
				}
			}
		}

		/// <summary>
		/// Returns and stores the array reference itself. Setting null removes the certificates
		/// node from GetChildNodes.
		/// </summary>
		public TLVNode[] ExtendedCertificateOrCertificate
		{
			get
			{
				return this.i_ExtendedCertificateOrCertificate;
			}
			set
			{
                this.i_ExtendedCertificateOrCertificate = value;
			}
		}

		/// <summary>
		/// The raw [1] node; when it is null, GetChildNodes omits it.
		/// </summary>
		public TLVNode CertificateRevocationLists
		{
			get
			{
				return this.i_CertificateRevocationLists;
			}
			set
			{
				this.i_CertificateRevocationLists = value;
			}
		}

        
	}
}
