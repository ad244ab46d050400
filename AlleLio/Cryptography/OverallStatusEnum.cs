namespace AlleLio.Cryptography
{
	/// <summary>
	/// Gesamtergebnis einer Prüfung. Ein höherer Wert ist ein schlechteres Ergebnis.
	/// </summary>
	public enum OverallStatusEnum
	{
		OK = 0,
		YetToBeVerified = 1,
		NotOK = 2
	}
}
