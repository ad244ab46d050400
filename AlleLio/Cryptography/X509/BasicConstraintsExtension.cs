using System;
using AlleLio.Base;

namespace AlleLio.Cryptography.X509
{
	/// <summary>
	/// Zusammenfassung für BasicConstraintsExtension.
	/// </summary>
	public class BasicConstraintsExtension:Extension
	{
		/// <summary>
		/// isCA true gives SEQUENCE { BOOLEAN TRUE }; false gives an empty SEQUENCE, since cA
		/// defaults to FALSE.
		/// </summary>
		public BasicConstraintsExtension(bool isCA) : base(
			new TLVNode[]
			{
				new AsnObjectIdentifier("2.5.29.19"),
				new AsnOctetString(GetDefaultValue(isCA).Binary)
			})
		{
		}

		public BasicConstraintsExtension(TLVNode node) : base(node)
		{
			;
		}

		/// <summary>
		/// der Standardwert je nach CA-Einstellung
		/// </summary>
		/// <param name="isCA"></param>
		/// <returns></returns>
		private static TLVNode GetDefaultValue(bool isCA)
		{
			TLVNode[] childs = new TLVNode[0];
			if (isCA)
			{
				childs = new TLVNode[]{ new AsnBoolean(true) };
			}
			return new AsnSequence(childs);
		}

		/// <summary>
		/// darf Zertifikate ausgegeben werden
		/// </summary>
		public bool CA
		{
			get
			{
				AsnSequence seq = ExtensionValue as AsnSequence;
				if (seq == null)
					throw new Exception("BasicConstraintsExtension ist fehlerhaft.");

				// An empty sequence, or one that starts with the path length, means cA is absent
				// and so FALSE.
				if (seq.ChildCount == 0 || seq.ChildNodes[0] is AsnInteger)
				{
					return false;
				}
				else if (seq.ChildNodes[0] is AsnBoolean)
				{
					return ((AsnBoolean)seq.ChildNodes[0]).BooleanValue;
				}
				else 
				{
					throw new Exception("BasicConstraintsExtension ist fehlerhaft.");
				}
			}
		}

		/// <summary>
		/// die Einschränkung der Pfadtiefe,
		/// falls unter Basic Constraints die Pfadtiefe als Tag in der Erweiterung angegeben ist
		/// </summary>
		public long PathLengthConstraint
		{
			// Returns -1 when cA is present without a path length; throws FieldNotSetException
			// when no length is given and cA is absent.
			get
			{
				AsnSequence seq = ExtensionValue as AsnSequence;
				if (seq == null)
					throw new Exception("BasicConstraintsExtension ist fehlerhaft.");

				if (seq.ChildCount == 0) //kein Eintrag 
				{
					throw new FieldNotSetException();
				}
				else if (seq.ChildCount == 1)//nur BasicConstraints 
				{
					if (seq.ChildNodes[0] is AsnBoolean)
					{
						return -1;
					}
					else
					{
						throw new FieldNotSetException();
					}
				}
				else if (seq.ChildNodes[0] is AsnInteger)//nur Pfadtiefe
				{
					return ((AsnInteger)seq.ChildNodes[0]).IntValue.IntValue;
				}
				else if (seq.ChildCount == 2 && seq.ChildNodes[1] is AsnInteger)//beides
				{
					return ((AsnInteger)seq.ChildNodes[1]).IntValue.IntValue;
				}
				else 
				{
					throw new Exception("BasicConstraints Extension ist fehlerhaft.");
				}
			}
		}

		#region IRepresentable
		/// <summary>
		/// einzeiliger Textstring für die Darstellung
		/// </summary>
		public override string ValueRepresentationString
		{
			get
			{
				string val = null;
				if (CA)
				{
					val = "Darf Zertifikate ausgeben. Pfadlängeneinschränkung: ";
					// -1 stays when the getter throws, which the text shows as unrestricted.
					long i = -1;
					try
					{
						i = PathLengthConstraint;
					}
					catch { }
					if (i >= 0)
					{
						val += i.ToString();
					}
					else
					{
						val += "uneingeschränkt";
					}
				}
				else
				{
					val = "Darf keine Zertifikate ausgeben.";
				}
				return val;
			}
		}

		/// <summary>
		/// mehrzeiliger Textstring für die Darstellung
		/// </summary>
		public override string ValueRepresentationMultilineString
		{
			get
			{
				// Appends "\n\r", in that order.
				return ValueRepresentationString + "\n\r";
			}
		}

		#endregion
	}
}
