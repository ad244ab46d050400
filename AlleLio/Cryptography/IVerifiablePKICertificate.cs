namespace AlleLio.Cryptography
{
	/// <summary>
	/// Ein X.509-Zertifikat mit öffentlichem Schlüssel, das geprüft werden kann.
	/// </summary>
	public interface IVerifiablePKICertificate : IVerifiableCertificate
	{
		AsnSequence SubjectPublicKeyInfo { get; }
	}
}
