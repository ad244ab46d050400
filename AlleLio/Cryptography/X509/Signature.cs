/*
 * Models signed ASN.1 structures and X.509 extension and attribute lists. Signed holds the
 * to-be-signed node, algorithm identifier and signature bit string; it signs through XiSigner and
 * verifies RSA or DSA signatures against a certificate's public key. Extensions and Attributes
 * turn their children into typed Extension or Attribute objects when set, and emit those objects
 * again when encoded. Extension.Create looks up a specialised subclass for each OID in the
 * resource manager and builds it by reflection. Extension keeps the id, the decoded value and the
 * criticality flags that decide whether a BOOLEAN is written.
 */
using System;
using System.IO;
using AlleLio.Asn1;
using AlleLio.Base;
using AlleLio.Cryptography.Pkcs;
using AlleLio.Cryptography.Cms;
using AlleLio.Cryptography.SmallCsp;
using System.Windows.Forms;


using Org.BouncyCastle.Math;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;

namespace AlleLio.Cryptography.X509
{
	/// <summary>
	/// Signed may be used as a base class for CRMF Messages and certificates.
	/// </summary>
	[Serializable]
	public class Signed : AsnSequence
	{
        /// <summary>
        /// Child nodes of the signed structure, filled by SetChildNodes or the property setters;
        /// GetChildNodes emits them in this order.
        /// </summary>
        TLVNode i_ToBeSigned;
        AsnSequence i_AlgorithmIdentifier;
        AsnBitString i_EncryptedHash;		

		/// <summary>
		/// Starts from the placeholder nodes of GetDefaultNodes, so a new instance already has all
		/// three parts.
		/// </summary>
		public Signed()
			: base(GetDefaultNodes())
		{
			ThrowIfNotValid();
		}

		public Signed(TLVNode node)
			: base(node)
		{
			ThrowIfNotValid();
		}

		public Signed(TLVNode[] nodes)
			: base(nodes)
		{
			ThrowIfNotValid();
		}		
		public Signed(TLVNode toBeSigned, TLVNode algorithmIdentifier, TLVNode encryptedHash)
			: base(new TLVNode[] {toBeSigned, algorithmIdentifier, encryptedHash })
		{
			ThrowIfNotValid();
		}
		public Signed(string fileName)
			: base(fileName)
		{
			ThrowIfNotValid();
		}


		/// <summary>
		/// True only when all three parts exist and the base check passes.
		/// </summary>
		public override bool Valid
		{
			get
			{
				return ((ToBeSigned != null) &&
				        (AlgorithmIdentifier != null) &&
				        (EncryptedHash != null) && base.Valid);
			}
		}

		protected override TLVNode[] GetChildNodes()
		{
			return new TLVNode[] {ToBeSigned, 
									 AlgorithmIdentifier,
									 EncryptedHash};
		}

		/// <summary>
		/// Requires exactly three nodes; the first may be of any type, the second must be a
		/// SEQUENCE and the third a BIT STRING.
		/// </summary>
		protected override void SetChildNodes(TLVNode[] nodes)
		{
			if ((nodes == null) || (nodes.Length != 3))
			{
				throw new Exception("Signed muss drei Knoten besitzen. (ToBeSigned, AlgorithmIdentifier und EncryptedHash)");
			}

			this.ToBeSigned = nodes[0];
			if(nodes[1] is AsnSequence)
			{
				this.AlgorithmIdentifier = (AsnSequence)nodes[1];
			}
			else
			{
				throw new Exception("Der zweite Knoten von Signed (AlgorithmIdentifier) muss vom Typ AsnSequence sein.");
			}
			if(nodes[2] is AsnBitString)
			{
				this.EncryptedHash = (AsnBitString)nodes[2];
			}
			else
			{
				throw new Exception("Der dritte Knoten von Signed (EncryptedHash) muss vom Typ AsnBitString sein.");
			}
		}

		/// <summary>
		/// The setter names the node "To be signed" unless it already has a name; the other two
		/// properties follow the same pattern.
		/// </summary>
		public virtual TLVNode ToBeSigned
		{
			get
			{
				return i_ToBeSigned;
			}
			set
			{
				i_ToBeSigned = value;
				if ((i_ToBeSigned != null)
				    && (i_ToBeSigned.NodeName == null))
				{
					i_ToBeSigned.NodeName = "To be signed";
				}
			}
		}

		public AsnSequence AlgorithmIdentifier
		{
			get
			{
				return i_AlgorithmIdentifier;
			}
			set
			{
				this.i_AlgorithmIdentifier = value;
				if (i_AlgorithmIdentifier != null)
				{
					if (i_AlgorithmIdentifier.NodeName == null)
					{
						i_AlgorithmIdentifier.NodeName = "Algorithm Identifier";
					}
				}
			}
		}

		public AsnBitString EncryptedHash
		{
			get
			{
				return i_EncryptedHash;
			}
			set
			{
				this.i_EncryptedHash = value;
				if (i_EncryptedHash != null)
				{
					if (i_EncryptedHash.NodeName == null)
					{
						i_EncryptedHash.NodeName = "Encrypted Hash";
					}
				}
			}
		}

		/// <summary>
		/// Signs the DER bytes of ToBeSigned with PKCS#1 using the certificate's key and replaces
		/// the signature; AlgorithmIdentifier is not changed, so it must already describe the
		/// algorithm used.
		/// </summary>
		public void Sign(Certificate certificate)
		{
			XiSigner signer = new XiSigner(certificate);
            byte[] l = signer.SignPkcs1(this.ToBeSigned.Binary, "Certificate or AlleLio Request");
			this.EncryptedHash = new AsnBitString(l);
		}

		/// <summary>
		/// Reads the key algorithm OID from the certificate's SubjectPublicKeyInfo; RSA and DSA
		/// keys are checked, and any other key type returns false.
		/// </summary>
		public bool Verify(Certificate certificate)
		{
			//Zuerst herausfinden, ob der zu verifizierende Public Key
			//RSA oder DSA verwendet (derzeit sind nur diese zulässig)
			string publicKeyOid = (certificate.SubjectPublicKeyInfo.ChildNodes[0].ChildNodes[0] as AsnObjectIdentifier).OidString;
			
			if (publicKeyOid == "1.2.840.113549.1.1.1")
			{
				//RSA verwendet
				try
				{
					// Decrypting the signature with the RSA public key yields a DER structure
					// holding the hash, which VerifyHash compares with the hash it computes over
					// ToBeSigned.
					TLVNode h = TLVNode.Create(RsaProvider.Decrypt(this.EncryptedHash.Value, certificate.SubjectPublicKeyInfo));


					byte[] computedHash;

					return XiVerifier.VerifyHash(this.ToBeSigned.Binary, h, out computedHash);
				}
				catch(Exception)
				{
					// Mit einem fremden Schlüssel ergibt die Entschlüsselung keinen Prüfwert.
					return false;
				}
			}
			else
			{
				//DSA verwendet, also muss erst einmal herausgefunden werden, welcher Hashalgorithmus in der Signatur verwendet wurde.
				if (publicKeyOid == "1.2.840.10040.4.1")
				{					
					// The hash method comes from this object's AlgorithmIdentifier, not from the
					// key.
					string hashMethod = XiVerifier.GetHashMethod(this.AlgorithmIdentifier);

					return DsaProvider.VerifySignature(this.EncryptedHash.Value, this.ToBeSigned.Binary, hashMethod, certificate.SubjectPublicKeyInfo);
				
				}	
			}			
			return false;
		}
		/// <summary>
		/// Placeholder parts: NULL for the content, a fixed algorithm identifier with NULL
		/// parameters, and an empty signature.
		/// </summary>
		private static TLVNode[] GetDefaultNodes()
		{
			TLVNode[] nodes = new TLVNode[3];
			nodes[0] = new AsnNull();
			nodes[1] = new AsnSequence(new TLVNode[] {new AsnObjectIdentifier("1.2.840.113549.1.1.5"),
														 new AsnNull()});
			nodes[2] = new AsnBitString(new byte[]{});
			return nodes;
		}

		/// <summary>
		/// Works like Sign(Certificate) but passes an explicit hash method to the PKCS#1 signer.
		/// </summary>
		public void Sign(Certificate certificate, string hashMethod)
		{
			XiSigner signer = new XiSigner(certificate);
			byte[] l = signer.SignPkcs1(this.ToBeSigned.Binary, "Certificate or AlleLio Request", hashMethod);
			this.EncryptedHash = new AsnBitString(l);			
		}
	}

	
	/// <summary>
	/// SEQUENCE of extensions whose children are converted to Extension objects as they are set.
	/// </summary>
	public class Extensions : AsnSequence
	{
		public Extensions(TLVNode node)
			: base(node)
		{
		}

		public Extensions(TLVNode[] childNodes)
			: base(childNodes)
		{

		}
		Extension[] i_Extensions;

		public Extension[] Extension
		{
			get
			{
				return i_Extensions;
			}
		}
		/// <summary>
		/// Linear search that returns the first valid extension with the given OID, so a duplicate
		/// OID yields the earlier one; if no extensions were set, the loop fails on null and the
		/// catch returns null.
		/// </summary>
		public Extension GetExtension(string oid)
		{
			try
			{
				foreach (Extension e in i_Extensions)
				{
					if (e.Valid)
					{
						if (e.ExtensionId.OidString.CompareTo(oid) == 0)
						{
							return e;
						}
					}
				}
			}
			catch
			{
			}

			return null;
		}
		/// <summary>
		/// Wraps the matching extension in a new typed view on each call; null when absent.
		/// BasicConstraints works the same way.
		/// </summary>
		public KeyUsageExtension KeyUsage
		{
			get
			{
				Extension e = GetExtension("2.5.29.15");

				if (e != null)
				{
					return new KeyUsageExtension(e);
				}
				return null;
			}
		}
		public BasicConstraintsExtension BasicConstraints
		{
			get
			{
				Extension e = GetExtension("2.5.29.19");

				if (e != null)
				{
					return new BasicConstraintsExtension(e);
				}
				return null;
			}
		}

		public QualifiedCertificateStatementsExtension QualifiedCertificateExtension
		{
			get
			{
				Extension e = GetExtension("1.3.6.1.5.5.7.1.3");

				// Extension.Create may already have produced the typed subclass, which is then
				// returned as it is.
				if (e is QualifiedCertificateStatementsExtension)
				{
					return e as QualifiedCertificateStatementsExtension;
				}
				else if (e != null)
				{
					return new QualifiedCertificateStatementsExtension(e);
				}

				return null;
			}
		}

		/// <summary>
		/// Returns the stored Extension array directly; Extension[] converts to TLVNode[] through
		/// array covariance.
		/// </summary>
		protected override TLVNode[] GetChildNodes()
		{
			TLVNode[] nodes = i_Extensions;

			return nodes;
		}
		/// <summary>
		/// Null clears the list; otherwise every child goes through Extension.Create, and the array
		/// is replaced only when all of them succeed.
		/// </summary>
		protected override void SetChildNodes(TLVNode[] nodes)
		{
			if (nodes == null)
			{
				i_Extensions = null;
				return;
			}

			Extension[] r = new Extension[nodes.Length];
			
			try
			{
				for (int i = 0; i < nodes.Length; i++)
				{
					r[i] = AlleLio.Cryptography.X509.Extension.Create(nodes[i]);
				}
			}
			catch(Exception ex)
			{
				throw new Exception("Mindestens ein Unterknoten von Extensions ist fehlerhaft.", ex);
			}

			i_Extensions = r;
		}	

		public override bool Valid
		{
			get
			{
				return base.Valid;
			}
		}
	}

	/// <summary>
	/// SEQUENCE of attributes in which each child is wrapped in an Attribute as it is set; null
	/// clears the list, and the first failing child aborts with the original error attached.
	/// </summary>
	public class Attributes : AsnSequence
	{
		public Attributes(TLVNode node)
			: base(node)
		{
		}

		Attribute[] i_Attributes;
		protected override TLVNode[] GetChildNodes()
		{
			TLVNode[] nodes = i_Attributes;

			return nodes;
		}
		protected override void SetChildNodes(TLVNode[] nodes)
		{
			if (nodes == null)
			{
				i_Attributes = null;
				return;
			}

			Attribute[] r = new Attribute[nodes.Length];
			
			try
			{
				for (int i = 0; i < nodes.Length; i++)
				{
					r[i] = new Attribute(nodes[i]);
				}
			}
			catch(Exception ex)
			{
				throw new Exception("At least one child node of Attributes ist corrupt.", ex);
			}

			i_Attributes = r;
		}	
	}

	public class Attribute : AsnSequence
	{
		public Attribute(TLVNode node)
			: base(node)
		{
		}

		/// <summary>
		/// Expects an OID and a SET of values; each value in the SET is replaced in place by the
		/// typed value the attribute OID produces, before the base class stores the nodes.
		/// </summary>
		protected override void SetChildNodes(TLVNode[] nodes)
		{
			if(nodes.Length != 2)
			{
				throw new Exception("Attribute node corrupt.");
			}
			if (!(nodes[1] is AsnSet))
			{
				throw new Exception("Attribute does not contain an AsnSet of values");
			}
			AsnObjectIdentifier attributeOID = new AsnObjectIdentifier(nodes[0]);
			for (Int32 i = 0; i < nodes[1].ChildNodes.Length; i++)
			{
				nodes[1].ChildNodes[i] = attributeOID.CreateOIDValue(nodes[1].ChildNodes[i]);
			}
			
			base.SetChildNodes(nodes);
		}		
	}

	public class Extension : AsnSequence
	{
		public Extension()
			:base(new TLVNode[] {
				new AsnObjectIdentifier("2.5.29.19"),
				new AsnOctetString(new byte[] {0x30, 0x00})
									})
		{
		}

		public Extension(TLVNode node)
			: base(node)
		{
		}

		public Extension(TLVNode[] childNodes)
			: base(childNodes)
		{
		}

		/// <summary>
		/// Reuses a node that already is an Extension, otherwise wraps it; the resource entry under
		/// "#c#" plus the OID names a subclass, which is built by reflection through its TLVNode
		/// constructor.
		/// </summary>
		public static Extension Create(TLVNode node)
		{
			Extension g = null;
			try
			{
				if (node is Extension)
				{
					g = (Extension)node;
				}
				else
				{
					g = new Extension(node);
				}
			}
			catch
			{
				throw new Exception("Eine Extension ist fehlerhaft.");
			}

			string typeName = RM.Get("#c#" + g.ExtensionId.OidString);

			// A null result, or one that still starts with the prefix, means no subclass is
			// registered.
			if ((typeName != null) && !typeName.StartsWith("#c#"))
			{
				Type newType = System.Type.GetType(typeName);

				if (newType != null)
				{
					System.Reflection.ConstructorInfo c = newType.GetConstructor(new Type[] { typeof(TLVNode) });

					if (c != null)
					{
						object o = c.Invoke(new object[] { g });

						// If the type, its constructor or the built object does not fit, the
						// generic extension g is returned instead.
						if (o is Extension)
						{
							return (Extension)o;
						}
					}
				}
			}
			else
			{
				//den Typ der Extension zumindest einmal im ObjectIdentifier ändern
				g.ExtensionId.CreateOIDValue(g.ExtensionValue);
			}

			return g;
		}

		public override string TypeDescription
		{
			get
			{
				return ExtensionId.OidDescription;
			}
		}

		public override ObjectTreeNode RepresentationTreeNode
		{
			get
			{
				// The tree shows the OID, a German critical yes/no label and the decoded value.
				return new ObjectTreeNode(TypeDescription, new ObjectTreeNode[] {ExtensionId.RepresentationTreeNode,
														  new ObjectTreeNode(Critical? "Kritisch: ja" : "Kritisch: nein", null),
														  ExtensionValue.RepresentationTreeNode}, this);
			}
		}

		public override string ValueRepresentationString
		{
			get
			{
				if(ExtensionValue != null)
				{
					return ExtensionValue.RepresentationString;
				}
				else
				{
					return "";
				}
			}
		}

		public override string ValueRepresentationMultilineString
		{
			get
			{
				if(ExtensionValue != null)
				{
					return ExtensionValue.ValueRepresentationMultilineString;
				}
				else
				{
					return "";
				}				
			}
		}

		AsnObjectIdentifier i_ExtensionId;

		TLVNode i_ExtensionValue;

		/// <summary>
		/// Critical and CriticalDefault are kept consistent: setting CriticalDefault to true forces
		/// Critical to false, and setting Critical to true clears CriticalDefault.
		/// </summary>
		bool i_Critical;
		/// <summary>
		/// True means the BOOLEAN is left out of the encoding, as it is for a freshly built
		/// extension.
		/// </summary>
		bool i_CriticalDefault = true;

		public AsnObjectIdentifier ExtensionId
		{
			get
			{
				return i_ExtensionId;
			}
			set
			{
				i_ExtensionId = value;
			}
		}

		public virtual TLVNode ExtensionValue
		{
			get
			{
				return i_ExtensionValue;
			}
			set
			{
				i_ExtensionValue = value;
			}
		}

		public bool CriticalDefault
		{
			get
			{
				return i_CriticalDefault;
			}
			set
			{
				i_CriticalDefault = value;

				if (i_CriticalDefault)
				{
					i_Critical = false;
				}
			}
		}

		/// <summary>
		/// Example: setting Critical to true makes GetChildNodes emit three nodes with BOOLEAN
		/// TRUE; setting it back to false leaves CriticalDefault false, so an explicit FALSE is
		/// written.
		/// </summary>
		public bool Critical
		{
			get
			{
				return i_Critical;
			}
			set
			{
				i_Critical = value;

				if (value)
				{
					i_CriticalDefault = false;
				}
			}
		}

		/// <summary>
		/// Wraps the decoded value's DER bytes in an OCTET STRING again, adding the BOOLEAN only
		/// when CriticalDefault is false.
		/// </summary>
		protected override TLVNode[] GetChildNodes()
		{
			if (CriticalDefault)
			{
				return new TLVNode[] {ExtensionId,
										 new AsnOctetString(ExtensionValue.Binary)};
			}
			else
			{
				return new TLVNode[] {ExtensionId,
										 new AsnBoolean(Critical),
										 new AsnOctetString(ExtensionValue.Binary)};
			}
		}

		protected override void SetChildNodes(TLVNode[] nodes)
		{
			if ((nodes == null)
			    || (nodes.Length < 2)
			    || (nodes.Length > 3))
			{
				throw new Exception("Extension muss 2 oder 3 Knoten besitzen.");
			}
			if (nodes[0] is AsnObjectIdentifier)
			{
				this.ExtensionId = (AsnObjectIdentifier)nodes[0];
			}
			else
			{
				throw new Exception("Der erste Knoten von Extension muss vom Typ AsnObjectIdentifier sein.");
			}
			// The value is always the last node; its OCTET STRING content is parsed as DER, so
			// ExtensionValue holds the decoded structure rather than the raw bytes.
			if (nodes[nodes.Length - 1] is AsnOctetString)
			{
				this.ExtensionValue = TLVNode.Create(nodes[nodes.Length - 1].Value);
			}
			else
			{
				throw new Exception("Der Knoten ExtensionValue muss vom Typ AsnOctetString sein.");
			}

			// Two nodes mean the critical flag was omitted; three mean the middle node must be a
			// BOOLEAN.
			CriticalDefault = (nodes.Length == 2);

			if (i_CriticalDefault)
			{
				this.Critical = false;
			}
			else
			{
				if (nodes[1] is AsnBoolean)
				{
					this.Critical = ((AsnBoolean)nodes[1]).BooleanValue;
				}
				else
				{
					throw new Exception("Der zweite Knoten von drei Knoten muss ein gültiger Boolean sein.");
				}
			}
		}

		/// <summary>
		/// Needs an id and a decoded value in addition to the base check.
		/// </summary>
		public override bool Valid
		{
			get
			{
				return ((ExtensionId != null) &&
				        (ExtensionValue != null) &&
				        base.Valid
				       );
			}
		}
	}
}
