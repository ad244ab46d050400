namespace AlleLio.Cryptography.OID
{
	/// <summary>
	/// OID 2.16.840.1.101.3.4.2.3 (SHA-512).
	/// </summary>
	public class Sha512HashAlgorithm : AsnObjectIdentifier
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		public Sha512HashAlgorithm() : base("2.16.840.1.101.3.4.2.3") {}
	}
}
