/*
 * Parses the CRL distribution points extension, OID 2.5.29.31. Assigning ExtensionValue rejects
 * anything but a sequence and wraps it in CRLDistPointSyntax. CRLDistPointSyntax lets the base
 * store the children and then turns each child into a CRLDistributionPoint. The default
 * constructor starts from an empty sequence (0x30 0x00).
 */
using System;
using AlleLio.Base;

namespace AlleLio.Cryptography.X509
{
	#region
	/*
	 * CRLDistPointSyntax = SEQUENCE OF CRLDistributionPoint
	 *  CRLDistributionPoint    ::=     SEQUENCE {
	 *       distributionPoint       [0]     DistributionPointName OPTIONAL,
	 *       reasons                 [1]     ReasonFlags OPTIONAL,
	 *       cRLIssuer               [2]     GeneralNames OPTIONAL }
	 * 
	 *  DistributionPointName ::= CHOICE {
	 *   fullName                [0]     GeneralNames,
	 *   nameRelativeToCRLIssuer [1]     RelativeDistinguishedName }
	 * 
	 *  ReasonFlags ::= BIT STRING {
	 *   unused                  (0),
	 *   keyCompromise           (1),
	 *   cACompromise            (2),
	 *   affiliationChanged      (3),
	 *   superseded              (4),
	 *   cessationOfOperation    (5),
	 *   certificateHold         (6) }
	 */
	#endregion
	/// <summary>
	/// Summary description for CRLDistPointSyntax.
	/// </summary>
	public class CRLDistPointSyntax : AsnSequence
	{
		public CRLDistPointSyntax():base((TLVNode)new AsnSequence()){}
		public CRLDistPointSyntax(TLVNode node):base(node){}

		#region TLVNode

		protected override void SetChildNodes(TLVNode[] nodes)
		{
			// Runs before the loop so that ChildCount is already set from the stored children when
			// the loop bounds itself.
			base.SetChildNodes (nodes);
			try
			{
				for (int i = 0; i < ChildCount; i++)
				{
					nodes[i] = new CRLDistributionPoint(nodes[i]);
				}
			}
                catch (Exception e)
			{
				// Any failure while building a distribution point is rethrown as a plain Exception
				// whose message ends with the inner exception's text.
				throw new Exception("CRLDistPointSyntax parsing error"+e);
			}
		}

		#endregion
	}

	public class CRLDistributionPointsExtension : Extension
	{
		public CRLDistributionPointsExtension() : base(
				new TLVNode[]{
								 new AsnObjectIdentifier("2.5.29.31"),
 new AsnOctetString(new byte[] {
								  0x30, 0x00 })
								 })
		{ 
		}

		public CRLDistributionPointsExtension(TLVNode node) : base(node)
		{
			;
		}

		
		#region TLVNode

		public override TLVNode ExtensionValue
		{
			get
			{
				return base.ExtensionValue;
			}
			set
			{
				if (value == null || !(value is AsnSequence))
					throw new Exception("CRLDistributionPointsExtension corrupt.");

				// The wrapper, not the raw value, is what the base stores, so readers of
				// ExtensionValue get a CRLDistPointSyntax.
				CRLDistPointSyntax crls = new CRLDistPointSyntax(value);
				base.ExtensionValue = (TLVNode)crls;
			}
		}
		#endregion
	}
}
