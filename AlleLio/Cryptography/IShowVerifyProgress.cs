namespace AlleLio.Cryptography
{
	/// <summary>
	/// Eine Anzeige des Fortschritts einer Prüfung.
	/// </summary>
	public interface IShowVerifyProgress
	{
		/// <summary>Die Gesamtzahl der Schritte.</summary>
		int Total { get; }
		/// <summary>Die bisher erledigten Schritte.</summary>
		int SoFar { get; }
		/// <summary>Zeigt den Fortschritt an.</summary>
		void ShowVerifyProgress(int total, int soFar);
	}
}
