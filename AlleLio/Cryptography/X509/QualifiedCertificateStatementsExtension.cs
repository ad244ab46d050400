/*
 * Holds the qualified certificate statements extension, OID 1.3.6.1.5.5.7.1.3, defaulting to an
 * empty sequence. Assigning ExtensionValue requires a sequence, checks each statement's leading
 * OID to set the compliance flag, then stores the value. The one-line text lists the description
 * of each statement's OID.
 */
using System;
using AlleLio.Base;

namespace AlleLio.Cryptography.X509
{
	/// <summary>
	/// Zusammenfassung für QualifiedCertificateStatementsExtension.
	/// </summary>
	public class QualifiedCertificateStatementsExtension:Extension
	{
		public QualifiedCertificateStatementsExtension()
			: base(new TLVNode[]
				{
					new AsnObjectIdentifier("1.3.6.1.5.5.7.1.3"),
					new AsnOctetString(new byte[] { 0x30, 0x00 })
				})
		{}

		public QualifiedCertificateStatementsExtension(TLVNode node) : base(node)
		{
			;
		}

		/*
		 * id-etsi-qcs QC-COMPLIANCE OBJECT IDENTIFIER ::= {id-etsi-qcs 1}
		 */
		private bool i_QcCompliance;

		/// <summary>
		/// The flag starts false, and only the ExtensionValue setter sets it.
		/// </summary>
		public bool QualifiedCertificateCompliance
		{ 
			get
			{
				return i_QcCompliance;
			}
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
					throw new Exception("Das QualifiedCertificateStatement ist fehlerhaft.");
				if (value.ChildCount > 0)
				{
					foreach (TLVNode child in value.ChildNodes)
					{
						if (child is AsnSequence && child.ChildCount > 0 && child.ChildNodes[0] is AsnObjectIdentifier)
						{
							// 0.4.0.1862.1.1 is the QC-compliance statement named in the comment
							// above; a match sets the flag, and nothing here clears it.
							if ((child.ChildNodes[0] as AsnObjectIdentifier).OidString.CompareTo("0.4.0.1862.1.1") == 0)
								i_QcCompliance = true;
						}
					}
				}
				base.ExtensionValue = value;
			}
		}

		#endregion
		#region IRepresentable
		public override string ValueRepresentationString
		{
			get
			{
				string str = string.Empty;
				if (ExtensionValue.ChildCount > 0)
				{
					foreach (TLVNode child in ExtensionValue.ChildNodes)
					{
						if (child is AsnSequence && child.ChildCount > 0 && child.ChildNodes[0] is AsnObjectIdentifier)
						{
							AsnObjectIdentifier oid = (child.ChildNodes[0] as AsnObjectIdentifier);
							// Each statement adds its OID description plus a space; statements
							// that are not a sequence starting with an OID are skipped.
							str += oid.OidDescription + " ";
						}
					}
				}
				return str;
			}
		}
		#endregion
	}
}
