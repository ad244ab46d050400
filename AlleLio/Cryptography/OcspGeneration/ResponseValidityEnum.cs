namespace AlleLio.Cryptography.OcspGeneration
{
	/// <summary>
	/// Die Gültigkeit einer OCSP-Antwort unter den Namen der OCSP-Erzeugung.
	/// </summary>
	public static class ResponseValidityEnum
	{
		/// <summary>Die Antwort ist gültig.</summary>
		public const OcspResponseValidity Valid = OcspResponseValidity.OcspResponseValid;
	}
}
