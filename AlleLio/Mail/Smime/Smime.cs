/*
 * Turns a MIME part into a multipart/signed S/MIME message in place. Every instance Sign overload
 * ends in Sign(SignParameters, string), which takes its signer from the parameters or from the one
 * stored by SetSigner. It normalizes the part's text, signs the ASCII bytes and rebuilds this part
 * as two children: the normalized content and a base64 smime.p7s signature. The static Sign copies
 * a part into a new Smime and signs that copy. Signed and SignatureValid become true once Sign
 * succeeds.
 */
using System;
using System.Text;
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using AlleLio.Cryptography;

namespace AlleLio.Mail.Smime
{
	// The namespace AlleLio.XiSigner would hide the class XiSigner here.
	using XiSigner = AlleLio.Cryptography.XiSigner;

	/// <summary>
	/// Description of Smime.
	/// </summary>
	public class Smime : MimePart
	{
		public const string StandardBoundaryForSigned = "SignedAlleLioSemanticMail";

		bool i_Signed;
		bool i_SignatureValid;

		/// <summary>
		/// Signer used when Sign gets null parameters; it is set by SetSigner or by the XiSigner
		/// overload.
		/// </summary>
		XiSigner i_Signer;
		string i_SigningError = string.Empty;

		public Smime() : base()
		{
		}

		public Smime(string mimeString) : base(mimeString)
		{
			CheckSignature();
		}

		void CheckSignature()
		{
		}

		public bool Signed
		{
			get
			{
				return i_Signed;
			}
		}

		public bool SignatureValid
		{
			get
			{
				return i_SignatureValid;
			}
		}

		public void SetSigner(XiSigner signer)
		{
			i_Signer = signer;
		}

		public void Sign(string certificateBase64, string documentName)
		{
			if (certificateBase64 == null) {
				throw new ArgumentNullException("certificateBase64");
			}

			// Malformed base64 throws FormatException here, before the part is touched.
			AlleLio.Cryptography.Certificate cert = new AlleLio.Cryptography.Certificate(Convert.FromBase64String(certificateBase64));
			Sign(new SignParameters(cert, (string)null, false), documentName);
		}
		
		public void Sign(XiSigner signer, string documentName)
		{
			if (signer == null) {
				throw new ArgumentNullException ("signer");
			}

			SetSigner(signer);
			Sign((SignParameters)null, documentName);
		}

		public void Sign(SignParameters signParams, string documentName)
		{
			// Either explicit parameters or a stored signer must exist; explicit parameters win
			// when both are present.
			if (signParams == null && i_Signer == null) {
				throw new ArgumentNullException("signParams");
			}

			try	{
				XiSigner signer = null;
				if (signParams != null) {
					signer = new XiSigner(signParams);
				} else {
					signer = i_Signer;
				}

				string startmimepart = this.MimePartString;
	
				// Replace linebreaks, as signing with "\r\n " gives a different hash as signing with "\r\n\t"
				string s = startmimepart.Replace("\t", "\r\n\t");
				// We may have "\r\n\r\n\t", so we have to replace again for "\r\n\t"
				startmimepart = s.Replace("\r\n\r\n\t","\r\n\t");
				//... and now get rid of double "\r\n ", e.g. for <at:KEYSTORE>...</at:KEYSTORE> in eCard-API-Framework:CreateCMeSSignatureResponse.
				do {
					// Example: "a  \r\n" becomes "a \r\n", then "a\r\n"; the loop ends once a pass
					// shortens nothing.
					s = startmimepart;
					startmimepart = s.Replace(" \r\n","\r\n");
				} while (startmimepart.Length < s.Length); // as long as there is something left that has been replaced ...
				
				// The same normalized string becomes the first child below, so the signed bytes
				// match the content sent; non-ASCII characters turn into '?' here.
				byte[] content4signing = System.Text.Encoding.ASCII.GetBytes(startmimepart);
				
				Signature signature = signer.Sign(content4signing, documentName);
				string b64signature = System.Convert.ToBase64String(signature.Binary, Base64FormattingOptions.InsertLineBreaks);
	
				// Failures inside the signer occur before this point and leave the part as it was.
				Reset();
				ContentType = "multipart/signed";
				ContentTypeAttributes = new Hashtable();
				ContentTypeAttributes.Add("protocol", "application/pkcs7-signature");
				// micalg names the digest of the first signer info; an unrecognized OID yields
				// "unknown".
				ContentTypeAttributes.Add("micalg", GetMicalg(signature.SignerInfo[0].DigestAlgorithmString));
				Boundary = StandardBoundaryForSigned;
	
				MimePart firstPart = new MimePart(startmimepart);
	
				AddPart(firstPart);
	
				MimePart signaturePart = new MimePart();
				signaturePart.ContentType = "application/pkcs7-signature";
				signaturePart.Name = "smime.p7s";
				signaturePart.ContentTransferEncoding = "base64";
				signaturePart.ContentDisposition = "attachment";
				signaturePart.FileName = "smime.p7s";
				signaturePart.Encoding = Encoding.Unicode;
				signaturePart.EncodedContent = b64signature;
	
				AddPart(signaturePart);
	
				// Both flags are set together, without a separate verification of the new
				// signature.
				i_Signed = true;
				i_SignatureValid = true;
			}
			catch (Exception ex)
			{
				// Any failure is rethrown wrapped, with the original as inner exception.
				throw new ApplicationException("Email - Signatur fehlgeschlagen.", ex);
			}
		}
		
		/// <summary>
		/// The micalg parameter (RFC 5751) for the digest algorithm that signed.
		/// </summary>
		private static string GetMicalg(string digestOid)
		{
			switch (digestOid) {
				case "1.2.840.113549.2.5": return "md5";
				case "1.3.14.3.2.26": return "sha-1";
				case "2.16.840.1.101.3.4.2.4": return "sha-224";
				case "2.16.840.1.101.3.4.2.1": return "sha-256";
				case "2.16.840.1.101.3.4.2.2": return "sha-384";
				case "2.16.840.1.101.3.4.2.3": return "sha-512";
				default: return "unknown";
			}
		}

		public static MimePart Sign(MimePart mimePart, SignParameters signParams)
		{
			if (mimePart == null) {
				throw new ArgumentNullException("mimePart");
			}
			// Null parameters mean no signing: the same part object comes back.
			if (signParams == null) {
				return mimePart;
			}
			// Rebuilding from the serialized string leaves mimePart itself unmodified.
			Smime sm = new Smime(mimePart.MimePartString);
			sm.Sign(signParams, "Email.eml");
			return sm;
		}
	}
}
