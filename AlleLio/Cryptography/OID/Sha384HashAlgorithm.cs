namespace AlleLio.Cryptography.OID
{
	/// <summary>
	/// OID 2.16.840.1.101.3.4.2.2 (SHA-384).
	/// </summary>
	public class Sha384HashAlgorithm : AsnObjectIdentifier
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		public Sha384HashAlgorithm() : base("2.16.840.1.101.3.4.2.2") {}
	}
}
