using System;
using System.Text;
using System.Collections;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;

namespace AlleLio.Mail.Smime
{
	/// <summary>
	/// Description of Emime.
	/// </summary>
	public class Emime : MimePart
	{
		/// <summary>
		/// Expects base64 of an encoded EnvelopedCms, as Encrypt produces.
		/// </summary>
		public Emime(string base64data)
		{
			ContentType = "application/pkcs7-mime";
			ContentTypeAttributes = new Hashtable();
			ContentTypeAttributes.Add("smime-type", "enveloped-data");
			Name = "smime.p7m";
			FileName = "smime.p7m";
			ContentTransferEncoding = "base64";
			ContentDisposition = "attachment";
			Encoding = Encoding.Unicode;
			EncodedContent = base64data;
		}

		/// <summary>
		/// Null or empty certificate bytes return the part unencrypted. Otherwise the whole part,
		/// headers included, is encrypted as ASCII bytes for that single recipient.
		/// </summary>
		public static MimePart Encrypt(MimePart mimePart, byte[] certificateBytes)
		{
			if (mimePart == null) {
				throw new ArgumentNullException("mimePart");
			}
			if (certificateBytes == null || certificateBytes.Length == 0) {
				return mimePart;
			}

			// The content is the part's bytes themselves (Mono's EnvelopedCms would wrap them in an OCTET STRING).
			CmsEnvelopedDataGenerator generator = new CmsEnvelopedDataGenerator();
			generator.AddKeyTransRecipient(new X509CertificateParser().ReadCertificate(certificateBytes));
			CmsEnvelopedData cms = generator.Generate(new CmsProcessableByteArray(System.Text.Encoding.ASCII.GetBytes(mimePart.MimePartString)), CmsEnvelopedGenerator.DesEde3Cbc);
			// InsertLineBreaks keeps the base64 lines within the 76 characters MIME allows.
			return new Emime(Convert.ToBase64String(cms.GetEncoded(), Base64FormattingOptions.InsertLineBreaks));
		}
	}
}
