namespace AlleLio.Cryptography.OID
{
	/// <summary>
	/// OID 1.3.36.3.2.1 (RIPEMD-160).
	/// </summary>
	public class RipeMd160HashAlgorithm : AsnObjectIdentifier
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		public RipeMd160HashAlgorithm() : base("1.3.36.3.2.1") {}
	}
}
