namespace AlleLio.Cryptography
{
	/// <summary>
	/// Ein geprüftes X.509-Zertifikat.
	/// </summary>
	public interface IVerifiedPKICertificate : IVerifiedCertificate, IVerifiablePKICertificate
	{
	}
}
