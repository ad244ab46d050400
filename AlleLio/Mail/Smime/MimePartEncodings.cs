/*
 * Holds Content-Transfer-Encoding header tokens as constants; the private constructor prevents
 * instances.
 */
namespace AlleLio.Mail.Smime
{
	/// <summary>
	/// Description of MimePartEncodings.
	/// </summary>
	public class MimePartEncodings
	{
		public const string Ascii = "7bit";
		public const string Utf8 = "8bit";
		public const string Base64 = "base64";
		public const string QuotedPrintable = "quoted-printable";

		private MimePartEncodings()
		{
		}
	}
}
