namespace AlleLio.Cryptography
{
	/// <summary>
	/// Ergebnis der Prüfung der Schlüsselverwendung.
	/// </summary>
	public enum KeyUsageStatusEnum
	{
		OK,
		EndUserNonRepudationBitNotSet,
		EndUserOtherBitSet,
		CAcRLSignBitNotSet,
		CAOtherBitSet
	}
}
