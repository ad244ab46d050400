namespace AlleLio.Cryptography
{
	/// <summary>
	/// Woher ein geprüftes Zertifikat stammt.
	/// </summary>
	public enum LocationEnum
	{
		/// <summary>Aus der Signatur.</summary>
		Signature,
		/// <summary>Aus einem anderen Zertifikat oder der Vertrauensliste.</summary>
		Certificate,
		/// <summary>Aus einer gespeicherten früheren Prüfung.</summary>
		Verification,
		/// <summary>Aus dem Zertifikatsspeicher von Windows.</summary>
		MicrosoftCertificateStore
	}
}
