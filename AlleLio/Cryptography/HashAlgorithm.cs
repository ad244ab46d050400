namespace AlleLio.Cryptography
{
	/// <summary>
	/// Die Hashverfahren, die für Signaturen gewählt werden können (Konfiguration "XiHashAlgorithm").
	/// </summary>
	public enum HashAlgorithm
	{
		RipeMd160,
		Sha1,
		Sha256,
		Sha384,
		Sha512
	}
}
