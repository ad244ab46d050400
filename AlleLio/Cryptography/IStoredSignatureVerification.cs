namespace AlleLio.Cryptography
{
	/// <summary>
	/// Eine gespeicherte frühere Prüfung einer Signatur: je Unterzeichner eine Prüfung.
	/// </summary>
	public interface IStoredSignatureVerification
	{
		IStoredSignerVerification[] StoredSignerVerifications { get; }
	}
}
