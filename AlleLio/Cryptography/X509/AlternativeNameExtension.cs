using System;
using AlleLio.Base;
using AlleLio.Cryptography.X509;

namespace AlleLio.Cryptography.X509
{
	/// <summary>
	/// Zusammenfassung für AlternativeNameExtension.
	/// </summary>
	public class AlternativeNameExtension:Extension
	{
		public AlternativeNameExtension():base(new TLVNode[]
			{
				new AsnObjectIdentifier("2.5.29.18"),
				new AsnOctetString(new byte[] { 0x30, 0x00 })}
				)
		{ }

		public AlternativeNameExtension(TLVNode node) : base(node)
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
					throw new Exception("Der AlternativeName ist fehlerhaft.");

				if (value is AsnSequence)
				{
					if (ExtensionId.OidString.CompareTo("2.5.29.18")==0)
					{
						value.NodeName = "IssuerAltName";
					}
					else if (ExtensionId.OidString.CompareTo("2.5.29.17")==0)
					{
						value.NodeName = "SubjectAltName";
					}
					if (value.ChildCount > 0)
					{
						foreach (TLVNode node in value.ChildNodes)
						{
							node.ValueIsText = true;
							// The second hex digit of the tag gives the GeneralName choice: tag
							// 0xA4 yields "A4", so '4' names it Directory Name; digits above 8
							// leave the name unchanged.
							switch (node.TypeHexString[1])
							{
								case '0': node.NodeName = "Other Name"; break;
								case '1': node.NodeName = "RFC 822 Name"; break;
								case '2': node.NodeName = "DNS Name"; break;
								case '3': node.NodeName = "X400 Address"; break;
								case '4': node.NodeName = "Directory Name"; break;
								case '5': node.NodeName = "EDI Party Name"; break;
								case '6': node.NodeName = "Uniform Resource Identifier"; break;
								case '7': node.NodeName = "IP Address"; break;
								case '8': node.NodeName = "Registered ID"; break;
							}
						}
					}
				}
				base.ExtensionValue = value;
			}
		}
	}
}
