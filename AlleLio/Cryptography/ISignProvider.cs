namespace AlleLio.Cryptography
{
	/// <summary>
	/// Erzeugt mit einem XiSigner eine Signatur eines bestimmten Formats (z.B. S/MIME).
	/// </summary>
	public interface ISignProvider
	{
		/// <summary>Legt den Signierer fest.</summary>
		void Initialize(XiSigner signer);
		/// <summary>Signiert die Daten und gibt das signierte Ergebnis zurück.</summary>
		byte[] Sign(string name, byte[] data);
	}
}
