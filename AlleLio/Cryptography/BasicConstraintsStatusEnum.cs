namespace AlleLio.Cryptography
{
	/// <summary>
	/// Ergebnis der Prüfung der Basiseinschränkungen.
	/// </summary>
	public enum BasicConstraintsStatusEnum
	{
		OK,
		ForEndUserCAFlagSet,
		ForCACAFlagNotSet,
		CAPathLengthLessThanCACount
	}
}
