namespace AlleLio.Cryptography
{
	/// <summary>
	/// CertStatus einer OCSP-Antwort (RFC 6960).
	/// </summary>
	public enum OcspCertificateStatus
	{
		OcspCertGood,
		OcspCertRevoked,
		OcspCertStatusUnknow
	}
}
