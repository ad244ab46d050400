using System;
using System.IO;
using System.Text;

namespace AlleLio.Mail.Smime
{
	/// <summary>
	/// Quoted-printable encoding (RFC 2045 6.7). Encoded lines end in a soft line break "=" CRLF
	/// and are, with that "=", never longer than the line length; an "=XX" is never split.
	/// </summary>
	public class QuotedPrintable
	{
		/// <summary>
		/// Longest encoded line of a MIME body, including the soft break "=".
		/// </summary>
		private const int MaxLineLength = 76;

		private QuotedPrintable()
		{
		}

		/// <summary>
		/// Encodes every byte outside "!".."~" and also "=", "?" and "_", so the result can stand in
		/// an encoded word (RFC 2047 "Q"). Lines are broken softly at lineLength.
		/// </summary>
		public static string Encode(byte[] data, int lineLength)
		{
			StringBuilder sb = new StringBuilder();
			int column = 0;
			foreach (byte b in data)
			{
				string token = (b > 32 && b < 127 && b != '=' && b != '?' && b != '_') ? ((char)b).ToString() : "=" + b.ToString("X2");
				if (column + token.Length > lineLength - 1)
				{
					sb.Append("=\r\n");
					column = 0;
				}
				sb.Append(token);
				column += token.Length;
			}
			return sb.ToString();
		}

		/// <summary>
		/// Encodes text for a MIME body in the given character set.
		/// </summary>
		public static string Encode(string text, Encoding encoding)
		{
			return EncodeFormatted(encoding.GetBytes(text));
		}

		/// <summary>
		/// Body form: CR LF pairs stay line breaks, printable characters and inner blanks stay as
		/// they are, blanks before a line end and all other bytes are encoded, and lines are broken
		/// softly at 76 characters.
		/// </summary>
		public static string EncodeFormatted(byte[] data)
		{
			StringBuilder sb = new StringBuilder();
			int column = 0;
			for (int i = 0; i < data.Length; i++)
			{
				byte b = data[i];
				if (b == '\r' && i + 1 < data.Length && data[i + 1] == '\n')
				{
					sb.Append("\r\n");
					column = 0;
					i++;
					continue;
				}

				bool lineEnd = (i + 1 == data.Length) || (data[i + 1] == '\r' && i + 2 < data.Length && data[i + 2] == '\n');
				bool literal = (b > 32 && b < 127 && b != '=') || ((b == ' ' || b == '\t') && !lineEnd);
				string token = literal ? ((char)b).ToString() : "=" + b.ToString("X2");

				if (column + token.Length > MaxLineLength - 1)
				{
					sb.Append("=\r\n");
					column = 0;
				}
				sb.Append(token);
				column += token.Length;
			}
			return sb.ToString();
		}

		/// <summary>
		/// Decodes "=XX" (either case) and removes soft line breaks and the blanks before a line
		/// end, which transports may add. An "=" not followed by two hex digits or a line end is
		/// kept as it is.
		/// </summary>
		public static byte[] Decode(string data)
		{
			MemoryStream ms = new MemoryStream();
			int i = 0;
			while (i < data.Length)
			{
				char c = data[i];
				if (c == '=')
				{
					if (i + 2 < data.Length && IsHex(data[i + 1]) && IsHex(data[i + 2]))
					{
						ms.WriteByte(Convert.ToByte(data.Substring(i + 1, 2), 16));
						i += 3;
						continue;
					}
					int end = SkipBlanks(data, i + 1);
					int next = AfterLineEnd(data, end);
					if (next >= 0)
					{
						i = next;
						continue;
					}
					ms.WriteByte((byte)'=');
					i++;
					continue;
				}
				if (c == ' ' || c == '\t')
				{
					int end = SkipBlanks(data, i);
					if (AfterLineEnd(data, end) >= 0)
					{
						i = end;
						continue;
					}
				}
				ms.WriteByte(c < 256 ? (byte)c : (byte)'?');
				i++;
			}
			return ms.ToArray();
		}

		public static string Decode(string data, Encoding encoding)
		{
			return encoding.GetString(Decode(data));
		}

		private static bool IsHex(char c)
		{
			return (c >= '0' && c <= '9') || (c >= 'A' && c <= 'F') || (c >= 'a' && c <= 'f');
		}

		private static int SkipBlanks(string data, int i)
		{
			while (i < data.Length && (data[i] == ' ' || data[i] == '\t'))
			{
				i++;
			}
			return i;
		}

		/// <summary>
		/// Position after the line end (CR LF, LF or the end of the data) at i, or -1 if there is
		/// none.
		/// </summary>
		private static int AfterLineEnd(string data, int i)
		{
			if (i == data.Length)
			{
				return i;
			}
			if (data[i] == '\n')
			{
				return i + 1;
			}
			if (data[i] == '\r' && i + 1 < data.Length && data[i + 1] == '\n')
			{
				return i + 2;
			}
			return -1;
		}
	}
}
