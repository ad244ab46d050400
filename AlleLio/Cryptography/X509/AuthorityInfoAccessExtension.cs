/*
 * Holds the authority information access extension, OID 1.3.6.1.5.5.7.1.1, with an empty sequence
 * as its default value; after parsing, access locations are marked to display as text.
 */
using AlleLio.Base;

namespace AlleLio.Cryptography.X509
{
	/// <summary>
	/// Zusammenfassung für AuthorityInfoAccessExtension.
	/// </summary>
	public class AuthorityInfoAccessExtension:Extension
	{
		public AuthorityInfoAccessExtension():base(new TLVNode[]
			{
				new AsnObjectIdentifier("1.3.6.1.5.5.7.1.1"),
				new AsnOctetString(new byte[] { 0x30, 0x00 })
			})
		{
		}

		public AuthorityInfoAccessExtension(TLVNode node) : base(node)
		{
			;
		}

		#region TLVNode

		protected override void SetChildNodes(TLVNode[] nodes)
		{
			base.SetChildNodes (nodes);
			if (ExtensionValue is AsnSequence && ExtensionValue.ChildCount > 0)
			{
				foreach (TLVNode kid in ExtensionValue.ChildNodes)
				{
					// Only a sequence that starts with an OID and has a second child is touched;
					// that second child, the location, loses its name and is shown as text.
					if (kid is AsnSequence && kid.ChildCount > 1 && kid.ChildNodes[0] is AsnObjectIdentifier)
					{
						kid.ChildNodes[1].NodeName = string.Empty;
						kid.ChildNodes[1].ValueIsText = true;
					}
				}
			}
		}

		#endregion
	}
}
