/*
 * Labels the optional [1], [2] and [3] fields in that order, moving i past each one found. It
 * types the [3] content as an IssuerSerial when it is a sequence, and otherwise as a general name.
 */
using System;
using AlleLio.Base;

namespace AlleLio.Cryptography.X509 
{
	public class ProcurationSyntax : AsnSequence
	{
		public ProcurationSyntax(TLVNode node) : base(node)
		{
		}
		protected override void SetChildNodes (TLVNode[] nodes)
		{
			try
			{
				int i=0;
				if((nodes[i].Type[0] & 0x1f) == 1)
				{
					nodes[i].ChildNodes[0].NodeDesc="Country";
					i++;
				}
				if((nodes[i].Type[0] & 0x1f) == 2)
				{
					nodes[i].ChildNodes[0].NodeDesc="Type of Substitution";
					i++;
				}
				if((nodes[i].Type[0] & 0x1f) == 3)
				{
					nodes[i].ChildNodes[0].NodeDesc="Signing for";
					if(nodes[i].ChildNodes[0] is AsnSequence)
					{
						nodes[i].ChildNodes[0] = new IssuerSerial(nodes[i].ChildNodes[0]);
					}
					else
					{
						nodes[i].ChildNodes[0] = GeneraNameFactory.CreateGeneralName(nodes[i].ChildNodes[0]);
					}
				}
				// An exception above, such as reading past the last child, skips this call.
				base.SetChildNodes (nodes);
			}
                catch
			{
				// invalid ProcurationSyntax, simply ignore
			}
		}
	}
}
