/*
 * Models an ASN.1 SEQUENCE of an issuer name followed by a serial number, either parsed from a
 * node through SetChildNodes or built from both parts; GetChildNodes writes them back in that same
 * order.
 */
using System;

namespace AlleLio.Cryptography
{
    public class IssuerAndSerialNumber : AsnSequence
	{
		private X509Name i_Issuer;
		private AsnInteger i_SerialNumber;

		public IssuerAndSerialNumber(TLVNode node) : base(node)
		{
		
		}
	
		public IssuerAndSerialNumber(X509Name issuer, AsnInteger serialNumber) : base(new TLVNode[] {issuer, serialNumber})
	    {

	    }
        
        public X509Name Issuer
        {
			get
			{
				this.CheckValidity();

				return i_Issuer;
			}
			set
			{
				TLVNode.CheckNullAndNonvalid(value);
				
				i_Issuer = value;
			}
        }
        
		public AsnInteger SerialNumber
        {
			get
			{
				this.CheckValidity();

				return i_SerialNumber;
			}
			set
			{
				TLVNode.CheckNullAndNonvalid(value);

				i_SerialNumber = value;
			}
        }
		   
        protected override TLVNode[] GetChildNodes()
        {
			return new TLVNode[] {i_Issuer, i_SerialNumber};
        }

		protected override void SetChildNodes(TLVNode[] nodes)
		{
			// Exactly two nodes are required, issuer first and serial number second; any other
			// count, or null, throws.
			if (nodes == null || nodes.Length != 2)
			{
				throw new Exception("IssuerAndSerialNumber muss zwei Knoten haben.");
			}

			try
			{
				// Any failure to read the first node as an X509Name is reported with this generic
				// message instead.
				i_Issuer = new X509Name(nodes[0]);
			}
			catch
			{
				throw new Exception("Der erste Knoten (Issuer) ist ungültig.");
			}

			// The serial number is accepted only if it was already parsed as an AsnInteger; no
			// conversion is tried.
			if (nodes[1] is AsnInteger)
			{
				i_SerialNumber = (AsnInteger)(nodes[1]);
			}
			else
			{
				throw new Exception("Der zweite Knoten (SerialNumber) muss vom Typ AsnInteger sein.");
			}
		} 
		
        public override bool Valid
        {
			get
			{
				// Both parts must be present in addition to the base checks.
				return i_Issuer != null && i_SerialNumber != null && base.Valid;
			}
        }
	}
}
