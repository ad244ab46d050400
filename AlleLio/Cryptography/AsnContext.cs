namespace AlleLio.Cryptography
{
	public partial class AsnContext
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="nodes">Unterknoten der Instanz.</param>
		/// <param name="contextNumber">Die Kontext Nummer (0-15).</param>
		public AsnContext(TLVNode[] nodes, byte contextNumber) : base(new byte[] {(byte)(0xA0 + contextNumber)}, nodes) {}

		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="derValue">DER kodierter Wert mit Unterknoten der Instanz. Er wird in Unterknoten decodiert.</param>
		/// <param name="contextNumber">Die Kontext Nummer (0-15).</param>
		public AsnContext(byte[] derValue, byte contextNumber) : base(new byte[] {(byte)(0xA0 + contextNumber)}, derValue) {}

		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="derValue">DER kodierter Wert mit Unterknoten der Instanz. Er wird in Unterknoten decodiert.</param>
		/// <param name="contextNumber">Die Kontext Nummer (0-15).</param>
		/// <param name="length">Enthält zur Rückgabe die Länge der verwendeten Bytes von <code>derValue</code>.</param>
		public AsnContext(byte[] derValue, byte contextNumber, out int? length) : base(new byte[] {(byte)(0xA0 + contextNumber)}, derValue, out length) {}
	}
}
