/*
 * Models an X.509 distinguished name as a SEQUENCE of RelativeDistinguishedName objects kept in
 * one array. SetChildNodes wraps each child node into an RDN, AddAttribute appends a new one, and
 * GetChildNodes returns the array itself. Lookups scan the elements of every RDN for one whose
 * first child is an OBJECT IDENTIFIER with a given dotted string. The string properties read child
 * 1 of that match, and DirectoryName and the representation properties join these readings into
 * text.
 */
using System;
using System.Collections;

using AlleLio.Base;

namespace AlleLio.Cryptography
{
	/// <summary>
	/// The Name describes a hierarchical name composed of attributes, such as country name, and corresponding values,
	/// such as US. The type of the component AttributeValue is determined by the AttributeType; in general it will
	/// be a DirectoryString.
	/// <code>
	/// Name ::= CHOICE { RDNSequence }
	/// 
	/// RDNSequence ::= SEQUENCE OF RelativeDistinguishedName
	/// 
	/// RelativeDistinguishedName ::=
	///   SET OF AttributeTypeAndValue
	///
	/// AttributeTypeAndValue ::= SEQUENCE {
	///   type     AttributeType,
	///   value    AttributeValue }
	///
	/// AttributeType ::= OBJECT IDENTIFIER
	/// 
	/// AttributeValue ::= ANY DEFINED BY AttributeType
	/// 
	/// DirectoryString ::= CHOICE {
	///   teletexString           TeletexString (SIZE (1..MAX)),
	///   printableString         PrintableString (SIZE (1..MAX)),
	///   universalString         UniversalString (SIZE (1..MAX)),
	///   utf8String              UTF8String (SIZE (1.. MAX)),
	///   bmpString               BMPString (SIZE (1..MAX)) }
	/// </code>
	/// </summary>
	[System.Serializable]
	public class X509Name : AsnSequence
	{
		private RelativeDistinguishedName[] i_Attributes;

		public X509Name() {}

		public X509Name(TLVNode node) : base(node)
		{}

		public X509Name(TLVNode[] childNodes) : base(childNodes)
		{}

		public Hashtable Attributes
		{
			get
			{
				// Maps each AsnObjectIdentifier instance to the second child of its element,
				// across all RDNs in order; a null array gives an empty table.
				Hashtable attributes = new Hashtable();
				if (i_Attributes == null)
				{
					return attributes;
				}
				for (int i = 0; i < i_Attributes.Length; i++)
				{
					// RDNs and elements without children are skipped, so only elements with at
					// least a type slot are read.
					if (i_Attributes[i].ChildCount > 0)
					{
						for (int j = 0; j < i_Attributes[i].ChildCount; j++)
						{
							if (i_Attributes[i].ChildNodes[j].ChildCount > 0)
							{
								AsnObjectIdentifier oid = i_Attributes[i].ChildNodes[j].ChildNodes[0] as AsnObjectIdentifier;
								if (oid != null)
								{
									// If reading or adding the value throws, the OID is added
									// again with an empty string as its value.
									try
									{
										attributes.Add(oid,
											i_Attributes[i].ChildNodes[j].ChildNodes[1]);
									}
									catch
									{
										attributes.Add(oid,
											"");
									}
								}
							}
						}
					}
				}
				return attributes;
			}
		}

		/// <summary>
		/// This property and the other attribute properties return null when no element carries
		/// their OID.
		/// </summary>
		public AttributeTypeAndDistinguishedValue Email
		{
			get
			{
				return GetNodeByOid("1.2.840.113549.1.9.1");
			}
		}

		public AttributeTypeAndDistinguishedValue CountryName
		{
			get
			{
				return GetNodeByOid("2.5.4.6");
			}
		}
		public string CountryNameString
		{
			get
			{
				// AttributeTypeAndDistinguishedValue derives from AsnSequence, so the lookup
				// result fits here. A missing attribute gives null, and any failure while reading
				// child 1 is turned into an exception that names the attribute.
				AsnSequence s = this.CountryName;
				if (s == null)
				{
					return null;
				}
				else
				{
					try
					{
						return s.ChildNodes[1].RepresentationString;
					}
					catch
					{
						throw new Exception("Das Attribut CountryName ist fehlerhaft.");
					}
				}
			}
		}

		public AttributeTypeAndDistinguishedValue OrganizationName
		{
			get
			{
				return GetNodeByOid("2.5.4.10");
			}
		}

		public AttributeTypeAndDistinguishedValue Pseudonym
		{
			get
			{
				return GetNodeByOid("2.5.4.65");
			}
		}
		public string PseudonymString
		{
			get
			{
				AsnSequence s = Pseudonym;
				if (s == null)
				{
					return null;
				}
				else
				{
					try
					{
						return s.ChildNodes[1].RepresentationString;
					}
					catch
					{
						throw new Exception("Das Attribut Pseudonym ist fehlerhaft.");
					}
				}
			}
		}

		public AttributeTypeAndDistinguishedValue OrganizationalUnitName
		{
			get
			{
				return GetNodeByOid("2.5.4.11");
			}
		}
		public string OrganizationalUnitNameString
		{
			get
			{
				AsnSequence s = OrganizationalUnitName;
				if (s == null)
				{
					return null;
				}
				else
				{
					try
					{
						return s.ChildNodes[1].RepresentationString;
					}
					catch
					{
						throw new Exception("Das Attribut OrganizationalUnitName ist fehlerhaft.");
					}
				}
			}
		}

		public AttributeTypeAndDistinguishedValue CommonName
		{
			get
			{
				return GetNodeByOid("2.5.4.3");
			}
		}
		public string CommonNameString
		{
			get
			{
				AsnSequence s = CommonName;
				if (s == null)
				{
					return null;
				}
				else
				{
					try
					{
						return s.ChildNodes[1].RepresentationString;
					}
					catch
					{
						throw new Exception("Das Attribut CommonName ist fehlerhaft.");
					}
				}
			}
		}
		public string OrganizationNameString
		{
			get
			{
				AsnSequence s = this.OrganizationName;
				if (s == null)
				{
					return null;
				}
				else
				{
					try
					{
						return s.ChildNodes[1].RepresentationString;
					}
					catch
					{
						throw new Exception("Das Attribut OrganizationName ist fehlerhaft.");
					}
				}
			}
		}
		protected override TLVNode[] GetChildNodes()
		{
			// Returns the stored array itself, typed as TLVNode[] through array covariance.
			TLVNode[] childNodes = i_Attributes;
			return childNodes;
		}

		protected override void SetChildNodes(TLVNode[] nodes)
		{
			try
			{
				// A null array gives an empty name instead of an error.
				if (nodes == null)
				{
					i_Attributes = new RelativeDistinguishedName[0];
				}
				else
				{
					i_Attributes = new RelativeDistinguishedName[nodes.Length];
					for (int i = 0; i < nodes.Length; i++)
					{
						// This inner wrapper keeps the RDN error as its inner exception, but the
						// outer catch below replaces it with a generic message that carries no
						// inner exception.
						try
						{
							i_Attributes[i] = new RelativeDistinguishedName(nodes[i]);
						}
						catch (Exception exc)
						{
							throw new Exception(
								"Einer der Unterknoten der RDNSequence (Name) ist kein gültiger RelativeDistinguishedName!", exc);
						}
					}
				}
			}
			catch
			{
				throw new Exception("Die übergebenen Knoten müssen vom Typ AsnSequence und gültig sein.");
			}
		}

		public override string ValueRepresentationString 
		{
			get
			{
				if (i_Attributes == null)
				{
					return System.String.Empty;
				}
				else
				{
					string repr = System.String.Empty;
					// Joins the RDN strings with "; " and adds no trailing separator; e.g. two
					// RDNs reading "a" and "b" give "a; b".
					for (int i = 0; i < i_Attributes.Length; i++)
					{
						repr += i_Attributes[i].RepresentationString;
						if (i+1 < i_Attributes.Length)
						{
							repr += "; ";
						}
					}
					return repr;
				}
			}
		}

		public override string ValueRepresentationMultilineString 
		{
			get
			{
				if (i_Attributes == null)
				{
					return System.String.Empty;
				}
				else
				{
					string repr = System.String.Empty;
					// Unlike the single-line form, this adds no separator between the RDN strings.
					for (int i = 0; i < i_Attributes.Length; i++)
					{
						repr += i_Attributes[i].RepresentationMultilineString;
					}
					return repr;
				}
			}
		}

		/// ----------------------------------------------------------------------------------------------
		/// <summary>
		/// Eine String-Repräsentation des Distinguished Name - Wertes
		/// </summary>
		/// ----------------------------------------------------------------------------------------------
		public string DirectoryName
		{
			get
			{
				// Parts are appended in the fixed order cn, ou, o, c, each with a leading comma,
				// and the first comma is then dropped; e.g. CN "Test" and C "AT" give
				// ",cn=Test,c=AT" and then "cn=Test,c=AT". Each attribute is looked up twice, once
				// for the null check and once for its string.
				string s = String.Empty;
				if (CommonName != null)
				{
					s = s + ",cn=" + CommonNameString;
				}
				if (OrganizationalUnitName != null)
				{
					s = s + ",ou=" + OrganizationalUnitNameString;
				}
				if (OrganizationName != null)
				{
					s = s + ",o=" + OrganizationNameString;
				}
				if (CountryName != null)
				{
					s = s + ",c=" + CountryNameString;
				}
				if (s.Length > 0)
				{
					return s.Substring(1); // Den ersten Beistrich entfernen.
				}
				else
				{
					return String.Empty;
				}
			}
		}


		/// <summary>
		/// Es wird derjenige unterknoten gesucht, dessen Oid-Wert (bzw. der erste in einem Set-Oid)
		/// an erster Stelle mit dem oid-Parameter übereinstimmt.
		/// Wenn der Knoten nicht gefunden wird, wird null zurückgegeben.
		/// </summary>
		private AttributeTypeAndDistinguishedValue GetNodeByOid(string oid)
		{
			if (i_Attributes == null)
			{
				return null;
			}
			// Searches RDNs and their elements in array order and compares each OID string to oid
			// with CompareTo. The first OID match ends the search; if that child is not an
			// AttributeTypeAndDistinguishedValue, the as-cast returns null even when later
			// elements would match.
			for (int i = 0; i < i_Attributes.Length; i++)
			{
				if (i_Attributes[i].ChildCount > 0)
				{
					for (int j = 0; j < i_Attributes[i].ChildCount; j++)
					{
						if (i_Attributes[i].ChildNodes[j].ChildCount > 0)
						{
							AsnObjectIdentifier o = i_Attributes[i].ChildNodes[j].ChildNodes[0] as AsnObjectIdentifier;
							if (o != null && o.OidString.CompareTo(oid) == 0)
							{
								return i_Attributes[i].ChildNodes[j] as AttributeTypeAndDistinguishedValue;
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Erweitert den X509Name um das Attribut mit oid
		/// </summary>
		public void AddAttribute(string oid)
		{
			if (i_Attributes == null)
			{
				i_Attributes = new RelativeDistinguishedName[0];
			}
			// Grows the array by one and copies the existing RDNs; e.g. 3 RDNs become 4, with the
			// new one at index 3. The new RDN holds a single SEQUENCE of the OID and a NULL value.
			RelativeDistinguishedName[] newAttributes = new RelativeDistinguishedName[i_Attributes.Length + 1];
			i_Attributes.CopyTo(newAttributes, 0);
			AsnSequence newNode = 
				new AsnSequence(new TLVNode[] {new AsnObjectIdentifier(oid), new AsnNull()});
			newAttributes[newAttributes.Length - 1] = new RelativeDistinguishedName(new TLVNode[] {newNode});
			i_Attributes = newAttributes;
		}
	}
}
