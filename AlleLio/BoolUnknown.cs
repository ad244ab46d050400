namespace AlleLio
{
	/// <summary>
	/// Ein Prüfergebnis, das auch unbestimmt sein kann.
	/// </summary>
	public enum BoolUnknown
	{
		/// <summary>Die Prüfung war erfolgreich.</summary>
		OK,
		/// <summary>Die Prüfung ist fehlgeschlagen.</summary>
		NotOK,
		/// <summary>Das Ergebnis ist nicht bestimmbar.</summary>
		Unknown
	}
}
