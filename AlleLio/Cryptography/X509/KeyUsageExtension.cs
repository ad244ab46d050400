/*
 * Reads and shows the key usage extension, OID 2.5.29.15. Bits decodes the extension value as a
 * bit string, and each flag property tests one position of that array. KeyUsageFlags collects the
 * localized names of the set flags in bit order, and the representation members build a tree node
 * or a joined string from those names. Each flag re-reads Bits, so one KeyUsageFlags call decodes
 * the value nine times.
 */
using AlleLio.Base;

namespace AlleLio.Cryptography.X509
{
	/// <summary>
	/// Zusammenfassung für KeyUsageExtension.
	/// </summary>
	public class KeyUsageExtension:Extension
	{
		public KeyUsageExtension():base(new TLVNode[]
			{
				new AsnObjectIdentifier("2.5.29.15"),
				new AsnOctetString(new AsnBitString(new byte[] { 0x01, 0x06 }).Binary)
			})
		{
		}
		
		public KeyUsageExtension(TLVNode node) : base(node)
		{
		}

		public bool[] Bits
		{
			get
			{
				// A value that is not a bit string yields an empty array, so every flag reads
				// false instead of failing.
				AsnBitString bitString = ExtensionValue as AsnBitString;
				if (bitString == null)
				{
					return new bool[0];
				}
				return bitString.ToBoolArray();
			}
		}
		
		public string[] KeyUsageFlags
		{
			get
			{
				System.Collections.ArrayList list = new System.Collections.ArrayList();
				if (DigitalSignature)
				{
					list.Add(AlleLio.Cryptography.SmallCsp.RM.Get("KeyUsage.DigitalSignature"));
				}
				if (ContentCommitment)
				{
					list.Add(AlleLio.Cryptography.SmallCsp.RM.Get("KeyUsage.ContentCommitment"));
				}
				if (KeyEncipherment)
				{
					list.Add(AlleLio.Cryptography.SmallCsp.RM.Get("KeyUsage.KeyEncipherment"));
				}
				if (DataEncipherment)
				{
					list.Add(AlleLio.Cryptography.SmallCsp.RM.Get("KeyUsage.DataEncipherment"));
				}
				if (KeyAgreement)
				{
					list.Add(AlleLio.Cryptography.SmallCsp.RM.Get("KeyUsage.KeyAgreement"));
				}
				if (KeyCertSign)
				{
					list.Add(AlleLio.Cryptography.SmallCsp.RM.Get("KeyUsage.KeyCertSign"));
				}
				if (CrlSign)
				{
					list.Add(AlleLio.Cryptography.SmallCsp.RM.Get("KeyUsage.CrlSign"));
				}
				if (EncipherOnly)
				{
					list.Add(AlleLio.Cryptography.SmallCsp.RM.Get("KeyUsage.EncipherOnly"));
				}
				if (DecipherOnly)
				{
					list.Add(AlleLio.Cryptography.SmallCsp.RM.Get("KeyUsage.DecipherOnly"));
				}
				// The names keep the order of the checks above: bits 0 and 5 set give the
				// DigitalSignature name, then the KeyCertSign name.
				return (list.ToArray(typeof(string)) as string[]);
			}
		}

		public bool DigitalSignature
		{
			get
			{
				bool[] bits = Bits;
				// Positions follow the X.509 KeyUsage bit order, digitalSignature at 0 through
				// decipherOnly at 8; a shorter array counts missing bits as false, so a 6-element
				// array makes bits 6 to 8 false.
				return bits.Length > 0 && bits[0];
			}
		}

		public bool ContentCommitment
		{
			get
			{
				// Uses the same bit as NonRepudiation; KeyUsageFlags uses only this name, so the
				// flag is listed once.
				return NonRepudiation;
			}
		}

		public bool NonRepudiation
		{
			get
			{
				bool[] bits = Bits;
				return bits.Length > 1 && bits[1];
			}
		}

		public bool KeyEncipherment
		{
			get
			{
				bool[] bits = Bits;
				return bits.Length > 2 && bits[2];
			}
		}

		public bool DataEncipherment
		{
			get
			{
				bool[] bits = Bits;
				return bits.Length > 3 && bits[3];
			}
		}

		public bool KeyAgreement
		{
			get
			{
				bool[] bits = Bits;
				return bits.Length > 4 && bits[4];
			}
		}

		public bool KeyCertSign
		{
			get
			{
				bool[] bits = Bits;
				return bits.Length > 5 && bits[5];
			}
		}

		public bool CrlSign
		{
			get
			{
				bool[] bits = Bits;
				return bits.Length > 6 && bits[6];
			}
		}

		public bool EncipherOnly
		{
			get
			{
				bool[] bits = Bits;
				return bits.Length > 7 && bits[7];
			}
		}

		public bool DecipherOnly
		{
			get
			{
				bool[] bits = Bits;
				return bits.Length > 8 && bits[8];
			}
		}
		#region IRepresentable
		/// <summary>
		/// Liefert den Baumknoten für die Darstellung. 
		/// Implementierung aus IRepresentable.
		/// </summary>
		public override ObjectTreeNode RepresentationTreeNode
		{
			get
			{
				string[] strs = KeyUsageFlags;
				ObjectTreeNode[] nodes = new ObjectTreeNode[strs.Length];
				// Each flag name becomes a child node, under a parent named by TypeDescription
				// that refers back to this extension.
				for (int i = 0; i < strs.Length; ++i)
					nodes[i] = new ObjectTreeNode(strs[i], null);
				return new ObjectTreeNode(TypeDescription, nodes, this);
			}
		}
		/// <summary>
		/// Liefert einen einzeiligen Textstring für die Darstellung. 
		/// Implementierung aus IRepresentable.
		/// </summary>
		public override string ValueRepresentationString
		{
			get
			{
				string val = string.Empty;
				string[] strs = KeyUsageFlags;
				for (int i = 0; i < strs.Length; ++i)
				{
					val += strs[i];
					// The separator goes only between names, so two flags give "A; B" and none
					// gives an empty string.
					if (i + 1 < strs.Length)
						val += "; ";
				}
				return val;
			}
		}
		/// <summary>
		/// Liefert einen mehrzeiligen Textstring für die Darstellung. 
		/// Implementierung aus IRepresentable.
		/// </summary>
		public override string ValueRepresentationMultilineString
		{
			get
			{
				// The multiline form is the same single line.
				return ValueRepresentationString;
			}
		}
		#endregion
	}
}
