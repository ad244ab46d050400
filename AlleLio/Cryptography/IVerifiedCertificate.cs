namespace AlleLio.Cryptography
{
	/// <summary>
	/// Ein geprüftes Zertifikat eines Zertifizierungspfades.
	/// </summary>
	public interface IVerifiedCertificate : IVerifiableCertificate
	{
		/// <summary>
		/// True, wenn das Zertifikat in dem Pfad bis zu diesem Zertifikat schon vorkommt.
		/// </summary>
		bool CertificateInPath(IVerifiableCertificate checkCertificate);
	}
}
