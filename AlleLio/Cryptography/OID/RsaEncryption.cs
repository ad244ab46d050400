namespace AlleLio.Cryptography.OID
{
	/// <summary>
	/// OID 1.2.840.113549.1.1.1 (rsaEncryption).
	/// </summary>
	public class RsaEncryption : AsnObjectIdentifier
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		public RsaEncryption() : base("1.2.840.113549.1.1.1") {}
	}
}
