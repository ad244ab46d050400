using System;
using AlleLio.Base;

namespace AlleLio.Cryptography.X509
{
	/// <summary>
	/// Zusammenfassung für SubjectKeyIdentifierExtension.
	/// </summary>
	public class SubjectKeyIdentifierExtension:Extension
	{
		public SubjectKeyIdentifierExtension()
			: base(new TLVNode[]{
				new AsnObjectIdentifier("2.5.29.14"),
				new AsnOctetString(new AsnOctetString().Binary)})
		{
		}
		
		public SubjectKeyIdentifierExtension(TLVNode node) : base(node)
		{ }

		public void SetPublicKey(byte[] publicKeyBytes)
		{
			System.Security.Cryptography.SHA1Managed sha1 = new System.Security.Cryptography.SHA1Managed();
			// The identifier is the SHA-1 hash of exactly the bytes passed, always 20 bytes. It
			// goes through the ExtensionValue setter so that it is labelled like a parsed value.
			byte[] keyIdentifier = sha1.ComputeHash(publicKeyBytes);
			ExtensionValue = new AsnOctetString(keyIdentifier);
		}
		
		public override TLVNode ExtensionValue
		{
			get
			{
				return base.ExtensionValue;
			}
			set
			{
				if (value == null || !(value is AsnOctetString))
					throw new Exception("Der SubjectKeyIdentifier ist fehlerhaft.");
				value.NodeName = "Key Identifier";
				value.ValueIsBinary = true;
				base.ExtensionValue = value;
			}
		}

		#region IRepresentable
		public override string ValueRepresentationString
		{
			get
			{
				return "0x" + ExtensionValue.ValueHexString;
			}
		}
		#endregion
	}
}
