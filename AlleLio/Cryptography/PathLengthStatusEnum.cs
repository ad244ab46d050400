namespace AlleLio.Cryptography
{
	/// <summary>
	/// Ergebnis der Prüfung der Pfadlänge.
	/// </summary>
	public enum PathLengthStatusEnum
	{
		Ok,
		NotOk
	}
}
