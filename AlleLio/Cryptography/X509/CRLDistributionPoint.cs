/*
 * Turns one parsed CRL distribution point into typed children and keeps the typed parts in fields.
 * After the base stores the children, each one is dispatched on the tag number in its first type
 * byte. [0] holds a distribution point name whose own first child is either a full GeneralNames or
 * a relative name; [1] holds the reason flags bit string and [2] the CRL issuer names. Each
 * context node is made to act as the object built from it.
 */
using System;
using AlleLio.Base;

namespace AlleLio.Cryptography.X509
{
	/*
	 *  CRLDistPointSyntax = SEQUENCE OF CRLDistributionPoint
	 *  CRLDistributionPoint ::=
	 *	SEQUENCE {
	 *	       distributionPoint [0] DistributionPointName OPTIONAL,
	 *	       reasons           [1] ReasonFlags OPTIONAL,
	 *	       cRLIssuer         [2] GeneralNames OPTIONAL
	 *	}
	 * 
	 *	DistributionPointName ::= CHOICE {
	 *	       fullName                [0] GeneralNames,
	 *	       nameRelativeToCRLIssuer [1] RelativeDistinguishedName }
	 * 
	 *	ReasonFlags ::=
	 *	 BIT STRING {
	 *	       unused               (0),
	 *	       keyCompromise        (1),
	 *	       cACompromise         (2),
	 *	       affiliationChanged   (3),
	 *	       superseded           (4),
	 *	       cessationOfOperation (5),
	 *	       certificateHold      (6) }
	 */

	/// <summary>
	/// Summary description for CRLDistributionPoint.
	/// </summary>
	public class CRLDistributionPoint : AsnSequence
	{
		/// <summary>
		/// These four fields are set only while SetChildNodes parses; a point without the matching
		/// optional field leaves its field null.
		/// </summary>
		private GeneralNames i_DistributionPointNameFull;
		private X509Name i_DistributionPointNameDName;
		private GeneralNames i_CrlIssuer;
		private TLVNode i_ReasonFlags;

		public CRLDistributionPoint() : base((TLVNode)new AsnSequence())
		{ }

		public CRLDistributionPoint(TLVNode node) : base(node)
		{
			;
		}

		#region TLVNode

		protected override void SetChildNodes(TLVNode[] nodes)
		{
			base.SetChildNodes (nodes);
			// Errors are swallowed: children handled before a failure keep their new types and
			// fields, and the rest stay as parsed.
			try
			{
				NodeName = "CRL distribution point";
				for (int i = 0; i < ChildCount; ++i)
				{
					// The low five bits give the tag number whatever the class and form, e.g. 0xA0
					// & 0x1f = 0 and 0x81 & 0x1f = 1.
					int type = (nodes[i].Type[0] & 0x1f);
					
					switch(type)
					{
						case 0:
							switch (nodes[i].ChildNodes[0].Type[0] & 0x1f)
							{
								case 0:
									i_DistributionPointNameFull = new GeneralNames(nodes[i].ChildNodes[0].ChildNodes);
									nodes[i].ChildNodes[0].ChildNodes[0].NodeDesc="Distribution point name";
									((AsnContext) nodes[i].ChildNodes[0]).ActAs(i_DistributionPointNameFull);
									break;
								case 1:
									i_DistributionPointNameDName = new X509Name(nodes[i].ChildNodes[0].ChildNodes);
									nodes[i].ChildNodes[0].NodeDesc="Distribution point name";
									((AsnContextSpecific) nodes[i].ChildNodes[0]).ActAs(i_DistributionPointNameDName);
									break;
							}
							nodes[i].NodeDesc="Distributionpoint name";
							break;
						case 1:
							i_ReasonFlags = new AsnBitString(nodes[i].Value);
							((AsnContextSpecific)nodes[i]).ActAs(i_ReasonFlags);
							i_ReasonFlags.NodeDesc="Reason flags";
							break;
						case 2:
							i_CrlIssuer = new GeneralNames(nodes[i].ChildNodes);
							i_CrlIssuer.NodeDesc="CRL Issuer";
							((AsnContext) nodes[i]).ActAs(i_CrlIssuer);
							nodes[i].NodeDesc="Issuer";
							break;
					}
				}
			}
			catch
			{
			}
		}

		#endregion
	}
}
