namespace AlleLio.Cryptography
{
	/// <summary>
	/// Ein geprüftes Attributzertifikat.
	/// </summary>
	public interface IVerifiedAttributeCertificate : IVerifiedCertificate, IVerifiableAttributeCertificate
	{
	}
}
