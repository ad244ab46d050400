namespace AlleLio.Cryptography
{
	/// <summary>
	/// CRC-32 (IEEE 802.3, Polynom 0xEDB88320 reflektiert).
	/// </summary>
	public class CRC32
	{
		private static readonly uint[] s_Table = CreateTable();

		private static uint[] CreateTable()
		{
			uint[] table = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint c = i;
				for (int k = 0; k < 8; k++)
					c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
				table[i] = c;
			}
			return table;
		}

		/// <summary>
		/// Gibt die Prüfsumme der Daten als Int32 zurück.
		/// </summary>
		public int ComputeIntHash(byte[] data)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in data)
				crc = s_Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return unchecked((int)(crc ^ 0xFFFFFFFF));
		}
	}
}
