using AlleLio.Base;

namespace AlleLio.Cryptography.X509
{
	/// <summary>
	/// Zusammenfassung für CertificatePolicyExtension.
	/// </summary>
	public class CertificatePolicyExtension:Extension
	{
		public CertificatePolicyExtension():base(new TLVNode[]
			{
				new AsnObjectIdentifier("2.5.29.32"),
				new AsnOctetString(new byte[] { 0x30, 0x00 })
			})
		{ }

		public CertificatePolicyExtension(TLVNode node) : base(node)
		{}
		
		#region IRepresentable
		/// <summary>
		/// Liefert einen einzeiligen Textstring für die Darstellung. 
		/// Implementierung aus IRepresentable.
		/// </summary>
		public override string ValueRepresentationString
		{
			get
			{
				TLVNode node = ExtensionValue;
				string val = string.Empty;
				// Each PolicyInformation sequence contributes its first child's text plus a space,
				// so two policies give "A B "; a policy with no children adds just a space.
				if (node is AsnSequence && node.ChildCount > 0)
				{
					for (int i = 0; i < node.ChildCount; ++i)
					{
						if (node.ChildNodes[i] is AsnSequence)
						{
							string cp = string.Empty;
							if (node.ChildNodes[i].ChildCount > 0)
								cp = node.ChildNodes[i].ChildNodes[0].RepresentationString;
							val += cp + " ";
						}
					}
				}
				return val;
			}
		}
		#endregion
		public override TLVNode ExtensionValue
		{
			get
			{
				return base.ExtensionValue;
			}
			set
			{
				// Unlike the other extensions here, a non-sequence value is not rejected; it is
				// stored with no names set.
				if (value is AsnSequence)
				{
					value.NodeName = "CertificatePoliciesSyntax";
					if (value.ChildCount > 0)
					{
						foreach (TLVNode child in value.ChildNodes)
						{
							if (child is AsnSequence)
							{
								child.NodeName = "PolicyInformation";
								if (child.ChildCount > 0)
									child.ChildNodes[0].NodeName = "PolicyIdentifier";
							}
						}
					}
				}
				base.ExtensionValue = value;
			}
		}
	}
}
