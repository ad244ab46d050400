namespace AlleLio.Cryptography
{
	/// <summary>
	/// Ergebnis der Prüfung einer OCSP-Antwort.
	/// </summary>
	public enum OcspResponseValidity
	{
		OcspResponseValid = 0,
		OcspResponseModified,
		OcspResponseIssuerNotTrustable,
		OcspResponseIssuerCertNotSupplied,
		OcspResponseIssuerCertVerificationFailed,
		OcspResponseWrongPublicKey
	}
}
