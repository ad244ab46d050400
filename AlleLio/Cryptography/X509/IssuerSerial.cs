/*
 * Parses an issuer and serial pair. SetChildNodes keeps the raw children and, when at least two
 * exist, builds the issuer GeneralNames from the first child and the serial number from the second
 * child's value bytes; the two properties expose these.
 */
using System;
using AlleLio.Base;

namespace AlleLio.Cryptography.X509
{
	/// <summary>
	/// Summary description for IssuerSerial.
	/// </summary>
	public class IssuerSerial : AsnSequence
	{
		private TLVNode[] i_ChildNodes;
		private GeneralNames i_Issuer;
		private AsnInteger i_CertificateSerialNumber;

		public IssuerSerial():base(new AsnSequence())
		{ }
		
		public IssuerSerial(TLVNode node):base(node)
		{ }

		public IssuerSerial(TLVNode[] nodes) : base(nodes)
		{ }

		#region properties

		public GeneralNames Issuer
		{
			get
			{
				return i_Issuer;
			}
		}

		public AsnInteger CertificateSerialNumber
		{
			get
			{
				return i_CertificateSerialNumber;
			}
		}

		#endregion

		#region TLVNode

		protected override TLVNode[] GetChildNodes()
		{
			return i_ChildNodes;
		}

		protected override void SetChildNodes(TLVNode[] nodes)
		{
			i_ChildNodes = nodes;
			// Both fields are cleared first, so null or fewer than two children leave them null
			// rather than holding the result of an earlier parse.
			i_CertificateSerialNumber = null;
			i_Issuer = null;

			try
			{
				if (nodes != null && nodes.Length >= 2)
				{
					i_Issuer = new GeneralNames(nodes[0]);
					i_CertificateSerialNumber = new AsnInteger(nodes[1].Value);
				}
			}
			catch
			{
				i_ChildNodes = null;
				throw new Exception("Mindestens ein Element von IssuerSerial ist fehlerhaft. Es entspricht nicht dem Typ IssuerSerial.");
			}
		}

		#endregion
	}
}
