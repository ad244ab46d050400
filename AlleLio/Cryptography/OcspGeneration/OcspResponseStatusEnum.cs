namespace AlleLio.Cryptography.OcspGeneration
{
	/// <summary>
	/// Der Status einer OCSP-Antwort unter den Namen der OCSP-Erzeugung.
	/// </summary>
	public static class OcspResponseStatusEnum
	{
		/// <summary>successful (0).</summary>
		public const OcspResponseStatus OcspRsSuccessful = OcspResponseStatus.OcspSuccessful;
	}
}
