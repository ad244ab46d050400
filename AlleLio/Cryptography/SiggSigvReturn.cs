namespace AlleLio.Cryptography
{
	/// <summary>
	/// Die Ergebnisse von SiggSigv, mit denen eine Prüfung als bestanden gilt.
	/// </summary>
	public static class SiggSigvReturn
	{
		/// <summary>Ergebnis von IsValidSignatureMethod für ein geeignetes Verfahren.</summary>
		public const BoolUnknown IsValidAlgoritmus = BoolUnknown.OK;

		/// <summary>Ergebnis von IsValidSignatureHash für ein geeignetes Hashverfahren.</summary>
		public const BoolUnknown IsValidHash = BoolUnknown.OK;
	}
}
