using System;
using System.Text;

namespace AlleLio.Base
{
	/// <summary>
	/// Hilfsfunktionen für Byte-Arrays.
	/// </summary>
	public static class XiBinary
	{
		/// <summary>
		/// Gibt die Bytes als Hex-Zeichenkette (Großbuchstaben, ohne Trennzeichen) zurück.
		/// </summary>
		public static string ToHexString(byte[] data)
		{
			if (data == null)
				return null;
			StringBuilder sb = new StringBuilder(data.Length * 2);
			foreach (byte b in data)
				sb.Append(b.ToString("X2"));
			return sb.ToString();
		}

		/// <summary>
		/// Wandelt eine Hex-Zeichenkette in Bytes; Groß- und Kleinschreibung ist gleichgültig,
		/// Leerzeichen werden übergangen.
		/// </summary>
		public static byte[] FromHexString(string hex)
		{
			if (hex == null)
				return null;
			hex = hex.Replace(" ", "");
			if (hex.Length % 2 != 0)
				throw new FormatException("Die Hex-Zeichenkette hat eine ungerade Anzahl Zeichen: " + hex);
			byte[] result = new byte[hex.Length / 2];
			for (int i = 0; i < result.Length; i++)
				result[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
			return result;
		}

		/// <summary>
		/// Vergleicht zwei Byte-Arrays inhaltlich; zwei null-Werte sind gleich.
		/// </summary>
		public static bool IsEqual(byte[] a, byte[] b)
		{
			if (a == null || b == null)
				return a == b;
			if (a.Length != b.Length)
				return false;
			for (int i = 0; i < a.Length; i++)
				if (a[i] != b[i])
					return false;
			return true;
		}

		/// <summary>
		/// Gibt die Bytes von <code>from</code> bis einschließlich <code>to</code> zurück.
		/// </summary>
		public static byte[] SubSet(byte[] data, int from, int to)
		{
			int length = to - from + 1;
			if (length <= 0)
				return new byte[0];
			byte[] result = new byte[length];
			Array.Copy(data, from, result, 0, length);
			return result;
		}

		/// <summary>
		/// Gibt die Bits (höchstwertiges Bit zuerst) als bool-Array zurück; die
		/// <code>unusedBits</code> letzten Bits des letzten Bytes zählen nicht.
		/// </summary>
		public static bool[] ToBoolArray(byte[] data, byte unusedBits)
		{
			int count = data.Length * 8 - unusedBits;
			if (count < 0)
				count = 0;
			bool[] result = new bool[count];
			for (int i = 0; i < count; i++)
				result[i] = (data[i / 8] & (0x80 >> (i % 8))) != 0;
			return result;
		}

		/// <summary>
		/// Gibt die Bits (höchstwertiges Bit zuerst) als Zeichenkette aus '0' und '1' zurück; die
		/// <code>unusedBits</code> letzten Bits des letzten Bytes zählen nicht.
		/// </summary>
		public static string ToBitString(byte[] data, byte unusedBits)
		{
			bool[] bits = ToBoolArray(data, unusedBits);
			StringBuilder sb = new StringBuilder(bits.Length);
			foreach (bool bit in bits)
				sb.Append(bit ? '1' : '0');
			return sb.ToString();
		}
	}
}
