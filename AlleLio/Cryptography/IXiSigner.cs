namespace AlleLio.Cryptography
{
	/// <summary>
	/// Ein Signierer mit privatem Schlüssel (Smartcard oder Zertifikatsspeicher): liefert den
	/// PKCS#1-Signaturwert.
	/// </summary>
	public interface IXiSigner
	{
		/// <summary>Das Zertifikat des Schlüssels.</summary>
		Certificate Certificate { get; }
		/// <summary>Signiert die Daten mit dem eingestellten Hashverfahren.</summary>
		byte[] SignBinary(byte[] data, string documentName);
		/// <summary>Signiert die Daten mit dem Hashverfahren (OID).</summary>
		byte[] SignBinary(byte[] data, string documentName, string hashMethod);
		/// <summary>Signiert die signierten Attribute einer CMS-Signatur.</summary>
		byte[] SignBinary(byte[] data, string documentName, TLVNode authenticatedAttributes);
	}
}
