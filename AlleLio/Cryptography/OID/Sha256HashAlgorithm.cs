namespace AlleLio.Cryptography.OID
{
	/// <summary>
	/// OID 2.16.840.1.101.3.4.2.1 (SHA-256).
	/// </summary>
	public class Sha256HashAlgorithm : AsnObjectIdentifier
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		public Sha256HashAlgorithm() : base("2.16.840.1.101.3.4.2.1") {}
	}
}
