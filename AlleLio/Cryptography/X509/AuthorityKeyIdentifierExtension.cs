using System;
using AlleLio.Base;

namespace AlleLio.Cryptography.X509
{
	/// <summary>
	/// Zusammenfassung für AuthorityKeyIdentifierExtension.
	/// </summary>
	public class AuthorityKeyIdentifierExtension:Extension
	{
		public AuthorityKeyIdentifierExtension() : base(new TLVNode[]{
																		 new AsnObjectIdentifier("2.5.29.35"),
 new AsnOctetString(new
																		  AsnSequence().Binary)})
		{
		}
		
		public AuthorityKeyIdentifierExtension(TLVNode node) : base(node)
		{ }

		public override TLVNode ExtensionValue
		{
			get
			{
				return base.ExtensionValue;
			}
			set
			{
				if (value == null || !(value is AsnSequence))
					throw new Exception("Der Authority Key Identifier ist fehlerhaft.");

				for (int i = 0; i < value.ChildCount; ++i)
				{
					// 0x80 is primitive [0], the key identifier, read as an octet string and shown
					// as binary.
					if (value.ChildNodes[i].Type[0] == 0x80)
					{
						AsnOctetString val = new AsnOctetString();
						AsnContextSpecific ctx = (AsnContextSpecific) value.ChildNodes[i];
						ctx.ActAs(val);
						value.ChildNodes[i].ValueIsBinary = true;
						value.ChildNodes[i].NodeName = "Key Identifier";
						value.ChildNodes[i].NodeDesc = "Key Identifier";
					} 
					else if (value.ChildNodes[i].Type[0] == 0xA1) 
					{
						// 0xA1 is constructed [1]; its children are reparsed as GeneralNames.
						GeneralNames val = new GeneralNames(value.ChildNodes[i].ChildNodes);
						AsnContext ctx = (AsnContext) value.ChildNodes[i];
						ctx.ActAs(val);
						value.ChildNodes[i].NodeName = "AuthorityCertIssuer";
						value.ChildNodes[i].NodeDesc = "AuthorityCertIssuer";
					} 
					else if (value.ChildNodes[i].Type[0] == 0x82) 
					{
						// 0x82 is primitive [2], the issuer's serial number; children with any
						// other tag stay as parsed.
						AsnInteger val = new AsnInteger(0);
						AsnContextSpecific ctx = (AsnContextSpecific) value.ChildNodes[i];
						ctx.ActAs(val);
						value.ChildNodes[i].NodeName = "AuthorityCertSerialNumber";
						value.ChildNodes[i].NodeDesc = "AuthorityCertSerialNumber";
					}
				}
				base.ExtensionValue = value;
			}
		}
		#region IRepresentable
		public override string ValueRepresentationString
		{
			get
			{
				// Shows the first child's hex, normally the key identifier, or the whole value's
				// hex when it has no children.
				if (ExtensionValue.ChildCount > 0)
					return "0x" + ExtensionValue.ChildNodes[0].ValueHexString;
				else
					return ExtensionValue.ValueHexString;
			}
		}
		#endregion
	}
}
