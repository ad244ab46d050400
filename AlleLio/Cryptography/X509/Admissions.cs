/*
 * Re-types the children of parsed admission sequences into named, typed nodes. AdmissionSyntax
 * lets the base store its children first. It then turns an optional leading authority into a
 * general name and wraps each element of the next sequence as Admissions. Admissions rewrites its
 * array by first tag byte before passing it to the base, and wraps each element of a nested
 * sequence as ProfessionInfo. ProfessionInfo turns its leading [0] child into a NamingAuthority,
 * which labels its children by tag.
 */
using System;
using AlleLio.Base;

namespace AlleLio.Cryptography.X509
{
	public class AdmissionSyntax : AsnSequence
	{
		public AdmissionSyntax(TLVNode node) : base(node)
		{
		}
		protected override void SetChildNodes (TLVNode[] nodes)
		{
			base.SetChildNodes (nodes);
			int i = 0;
			// Two children mean the optional authority comes first; with one child, i stays 0 and
			// that child is taken as the admissions sequence.
			if(ChildCount == 2)
			{
				ChildNodes[i] = GeneraNameFactory.CreateGeneralName(ChildNodes[i]);
				ChildNodes[i].NodeDesc=SmallCsp.RM.Get("AdmissionSyntax.AdmissionAuthority");
				i++;
			}
			for(int j=0; j<ChildNodes[i].ChildCount; j++)
			{
				((AsnConstructed)ChildNodes[i]).ChildNodes[j] = new Admissions(ChildNodes[i].ChildNodes[j]);
				((AsnConstructed)ChildNodes[i]).ChildNodes[j].NodeDesc=SmallCsp.RM.Get("AdmissionSyntax.Admission");
			}
		}
	}
	public class Admissions : AsnSequence
	{
		public Admissions(TLVNode node) : base(node)
		{
		}
		protected override void SetChildNodes (TLVNode[] nodes)
		{
			for(int i=0; i<nodes.Length; i++)
			{
				switch(nodes[i].Type[0])
				{
					// 0x80/0xA0 are context tag 0 and 0x81/0xA1 are tag 1, each in primitive or
					// constructed form; other first bytes except 0x30 pass through unchanged.
					case 0x80:
					case 0xA0:
						nodes[i] = GeneraNameFactory.CreateGeneralName(nodes[i]);
						nodes[i].NodeDesc=SmallCsp.RM.Get("AdmissionSyntax.AdmissionAuthority");
						break;
					case 0x81:
					case 0xA1:
						nodes[i] = GeneraNameFactory.CreateGeneralName(nodes[i]);
						nodes[i].NodeDesc=SmallCsp.RM.Get("Admissions.NamingAuthority");
						break;
					case 0x30:
						for(int j=0; j<nodes[i].ChildCount; j++)
						{
							nodes[i].ChildNodes[j] = new ProfessionInfo(nodes[i].ChildNodes[j]);
							nodes[i].ChildNodes[j].NodeDesc=SmallCsp.RM.Get("Admissions.ProfessionInfo");
						}
						break;
				}
			}
			base.SetChildNodes (nodes);
		}
	}

	public class NamingAuthority : AsnSequence
	{
		public NamingAuthority(TLVNode node) : base(node)
		{
		}
		protected override void SetChildNodes (TLVNode[] nodes)
		{
			for(int i=0; i<nodes.Length; i++)
			{
				// 0x06 is the OBJECT IDENTIFIER tag and 0x16 is IA5String; any other tag is
				// labelled as text.
				switch(nodes[i].Type[0])
				{
					case 0x06:
						nodes[i].NodeDesc="Authority ID";
						break;
					case 0x16:
						nodes[i].NodeDesc="Authority URL";
						break;
					default:
						nodes[i].NodeDesc="Authority Text";
						break;
				}
			}
			base.SetChildNodes (nodes);
		}
	}

	public class ProfessionInfo : AsnSequence
	{
		public ProfessionInfo(TLVNode node) : base(node)
		{
		}
		protected override void SetChildNodes (TLVNode[] nodes)
		{
			if(nodes.Length > 0)
			{
				if(nodes[0].Type[0] == 0x80)
				{
					nodes[0] = new NamingAuthority(nodes[0]);
				}
			}
			base.SetChildNodes (nodes);
		}
	}
}
