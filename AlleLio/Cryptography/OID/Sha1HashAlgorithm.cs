namespace AlleLio.Cryptography.OID
{
	/// <summary>
	/// OID 1.3.14.3.2.26 (SHA-1).
	/// </summary>
	public class Sha1HashAlgorithm : AsnObjectIdentifier
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		public Sha1HashAlgorithm() : base("1.3.14.3.2.26") {}
	}
}
