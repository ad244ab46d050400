namespace AlleLio.Cryptography
{
	/// <summary>
	/// Ergebnis des Abgleichs eines Attributzertifikats mit seinem Basiszertifikat.
	/// </summary>
	public enum BaseCertificateEnum
	{
		OK,
		MisMatch,
		Unknown,
		NotDefined
	}
}
