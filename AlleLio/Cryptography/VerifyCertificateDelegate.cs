namespace AlleLio.Cryptography
{
	/// <summary>
	/// Die Zertifikatsprüfung von XiVerifier, für den asynchronen Aufruf.
	/// </summary>
	public delegate VerifyCertificateResult VerifyCertificateDelegate(Certificate certificate, Certificate[] certificates, bool isOcspCertificate);
}
