/*
 * Models a signer record as an ASN.1 sequence of version, issuer and serial number, digest
 * algorithm, optional [0] authenticated attributes, digest encryption algorithm, encrypted digest
 * and optional [1] unauthenticated attributes. SetChildNodes splits an incoming node array into
 * the typed fields, and GetChildNodes rebuilds the array from those fields in the same order. The
 * fields are therefore the state both directions rely on. Valid requires the five mandatory
 * fields, while the two attribute fields may stay null.
 */
using System;
using AlleLio.Cryptography;
using AlleLio.Cryptography.OID;

namespace AlleLio.Cryptography
{
	public class SignerInfo : AsnSequence
	{		
		private AsnInteger i_Version;
		private IssuerAndSerialNumber i_IssuerAndSerialNumber;
		private AsnSequence i_DigestAlgorithm;
		private AuthenticatedAttributes i_AuthenticatedAttributes;
		private AsnSequence i_DigestEncryptionAlgorithm;
		private AsnOctetString i_EncryptedDigest;
		private AsnContext i_UnauthenticatedAttributes;
		
		public SignerInfo() : base(GetDefaultNodes())
		{
			
		}

		public SignerInfo(TLVNode node) : base(node)
		{
			
		}
		
		private static TLVNode[] GetDefaultNodes()
		{			
			// These five nodes meet the minimum count and the types SetChildNodes demands; the
			// digest algorithm follows the configured default of XiHashAlgorithm.
			return new TLVNode[5]
			{
				new AsnInteger(1),
				new IssuerAndSerialNumber(new X509Name(), new AsnInteger(1)),
				XiHashAlgorithm.HashAlgorithmSequence,
				new AsnSequence(new TLVNode[] {new AlleLio.Cryptography.OID.RsaEncryption(), new AsnNull()}),
				new AsnOctetString()
			};
		}
		
		public AsnInteger Version
		{
			get
			{
				return i_Version;
			}
			set
			{
				i_Version = value;
			}
		}
		
		public X509Name Issuer
		{
			get
			{
				CheckValidity();
				return i_IssuerAndSerialNumber.Issuer;
			}
		}
		
		public AsnInteger SerialNumber
		{
			get
			{
				CheckValidity();
				return i_IssuerAndSerialNumber.SerialNumber;
			}
		}

		public IssuerAndSerialNumber IssuerAndSerialNumber
		{
			get
			{
				return i_IssuerAndSerialNumber;
			}
			set
			{
				i_IssuerAndSerialNumber = value;
			}
		}
        
		public AsnSequence DigestAlgorithm
		{
			get
			{
				return i_DigestAlgorithm;
			}
			set
			{
				i_DigestAlgorithm = value;
			}
		}

		public string DigestAlgorithmString
		{
			get
			{
				// Returns null when there is no algorithm sequence or it has no children; if the
				// first child is not an AsnObjectIdentifier, the as-cast yields null and reading
				// OidString throws.
				if (i_DigestAlgorithm == null || i_DigestAlgorithm.ChildNodes == null || i_DigestAlgorithm.ChildNodes.Length == 0)
				{
					return null;
				}
				return (i_DigestAlgorithm.ChildNodes[0] as AsnObjectIdentifier).OidString;
			}
		}

		public string DigestEncryptionAlgorithmString
		{
			get
			{
				if (i_DigestEncryptionAlgorithm == null || i_DigestEncryptionAlgorithm.ChildNodes == null || i_DigestEncryptionAlgorithm.ChildNodes.Length == 0)
				{
					return null;
				}
				return (i_DigestEncryptionAlgorithm.ChildNodes[0] as AsnObjectIdentifier).OidString;
			}
		}
		
		public AuthenticatedAttributes AuthenticatedAttributes
		{
			get
			{
				return i_AuthenticatedAttributes;				
			}
			set
			{
				i_AuthenticatedAttributes = value;
			}
		}
		
		public AsnSequence DigestEncryptionAlgorithm
		{
			get
			{
				return i_DigestEncryptionAlgorithm;
			}
			set
			{
				i_DigestEncryptionAlgorithm = value;
			}
		}

		public AsnOctetString EncryptedDigest
		{
			get
			{
				return i_EncryptedDigest;
			}
			set
			{
				i_EncryptedDigest = value;
			}
		}
		
		public AsnContext UnauthenticatedAttributes
		{
			get
			{
				return i_UnauthenticatedAttributes;
			}
			set
			{
				i_UnauthenticatedAttributes = value;
			}
		}

		protected override TLVNode[] GetChildNodes()
		{					
			// Counts five mandatory nodes plus one for each attribute set present. Example:
			// authenticated attributes only gives six nodes, with the digest encryption algorithm
			// at index 4 and the encrypted digest at index 5.
			int childnodes = 5;
			
			if(this.AuthenticatedAttributes != null)
			{
				childnodes++;
			}
			if(UnauthenticatedAttributes != null)
			{ 
				childnodes++;
			}
			
			TLVNode[] nodes = new TLVNode[childnodes];
			
			nodes[0] = i_Version;
			nodes[1] = i_IssuerAndSerialNumber;
			nodes[2] = i_DigestAlgorithm;
			
			// count marks where the digest encryption algorithm goes; it moves up by one when the
			// [0] attributes take index 3.
			int count = 3;
			
			if(this.AuthenticatedAttributes != null)
			{
				nodes[3] = i_AuthenticatedAttributes;
				count++;
			}
			
			nodes[count] = i_DigestEncryptionAlgorithm;
			nodes[count + 1] = i_EncryptedDigest;
			
			if(UnauthenticatedAttributes != null)
			{
				nodes[count + 2] = i_UnauthenticatedAttributes;
			}
								
			return nodes;
		}
		
		protected override void SetChildNodes(TLVNode[] nodes)
		{
			// Five to seven nodes cover the five mandatory fields plus up to two optional
			// attribute sets; any other length is rejected before a field is assigned, while later
			// failures keep the fields assigned so far.
			if(nodes == null || nodes.Length < 5 || nodes.Length > 7)
				throw new Exception("Es dürfen nur 5 - 7 Unterknoten in SignerInfo existieren.");

			try
			{
				if(typeof(AsnInteger).IsInstanceOfType(nodes[0]))
				{
					i_Version = (AsnInteger) nodes[0];
				}
				else
				{
					throw new Exception("Der erste Knoten (Version) muss vom Typ AsnInteger sein.");
				}

				try
				{
					i_IssuerAndSerialNumber = new IssuerAndSerialNumber(nodes[1]);
				}
				catch
				{
					throw new Exception("Der Knoten 2 (IssuerAndSerialNumber) ist nicht gültig.");
				}
				
				if(typeof(AsnSequence).IsInstanceOfType(nodes[2]))	
				{
					i_DigestAlgorithm = (AsnSequence) nodes[2];							
				}
				else
				{
					throw new Exception("Der dritte Unterknoten (DigestAlgorithm) muss vom Typ AsnSequence sein.");
				}
				
				int count = 3;
				
				// The [0] attribute set is recognised only by its first tag byte 0xA0; otherwise
				// index 3 is taken as the digest encryption algorithm.
				if(nodes[count].Type[0] == 0xA0) // possible AuthenticatedAttributes in [0]
				{
					i_AuthenticatedAttributes = new AuthenticatedAttributes(nodes[count++]);
				}

				if(typeof(AsnSequence).IsInstanceOfType(nodes[count]))
				{
					i_DigestEncryptionAlgorithm = (AsnSequence) nodes[count++];
				}
				else
				{
					throw new Exception("DigestEncryptionAlgorithm muss vom Typ AsnSequence sein.");
				}

				// The length check matters when [0] attributes are present: with exactly five
				// nodes, count reaches 5 after the algorithm, so the encrypted digest is missing
				// and this throws.
				if(nodes.Length > count && typeof(AsnOctetString).IsInstanceOfType(nodes[count]))
				{
					i_EncryptedDigest = (AsnOctetString) nodes[count++];
				}
				else
				{
					throw new Exception("EncryptedDigest muss vom Typ AsnOctetString sein.");
				}
				
				// Any node left after the encrypted digest must be a context node tagged 0xA1.
				if(nodes.Length > count) // beware: possible unauthenticatedAttributes in [1]
				{
					if(nodes[count].Type[0] == 0xA1 && typeof(AsnContext).IsInstanceOfType(nodes[count]))
					{
						i_UnauthenticatedAttributes = (AsnContext) nodes[count++];
					}
					else
					{
						throw new Exception("UnauthenticatedAttributes muss vom Typ AsnContext sein.");
					}
				}
			}
			catch(Exception e)
			{
				// Every error above, including the specific messages, is wrapped here, so callers
				// see the detail only as the inner exception.
				throw new Exception("Fehler bei der Übergabe der Unterknoten.", e);
			}
		}

		public override bool Valid
		{
			get
			{
				if(i_Version == null)				{ return false;}
				if(i_IssuerAndSerialNumber == null)	{ return false;}
				if(i_DigestEncryptionAlgorithm == null) { return false;}
				if(i_DigestAlgorithm == null) { return false; }
				if(i_EncryptedDigest == null) { return false;}
				return base.Valid;
			}
		}
	}
}
