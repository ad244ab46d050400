using System;
using System.IO;
using System.Xml.Serialization;
using AlleLio.Xml;

namespace AlleLio.Invoice
{
	/// <summary>
	/// Invoice job for the XiMessenger service: the e-mail (Email schema), the invoice XML, its
	/// PDF, the recipient's encryption certificate and the certificate to sign with. The service
	/// answers with the same document; RequestedContent ("All", "Bl" or "Report") chooses what it
	/// fills in, ResponseContent holds the answer (for batch jobs the job Guid).
	/// </summary>
	[System.SerializableAttribute()]
	[XmlTypeAttribute(Namespace="http://schemas.allelio.com/Invoice")]
	[XmlRootAttribute("SendInvoice", Namespace="http://schemas.allelio.com/Invoice", IsNullable=false)]
	public class SendInvoice : ISerializableAsXml
	{
		public Email Email;
		public string InvoiceXml;
		[XmlElementAttribute(DataType="base64Binary")]
		public byte[] Pdf;
		[XmlElementAttribute(DataType="base64Binary")]
		public byte[] EncryptionCertificate;
		[XmlElementAttribute(DataType="base64Binary")]
		public byte[] SignatureCertificate;
		public string RequestedContent;
		public string ResponseContent;

		private static XmlSerializer s_XmlSerializer;

		private static XmlSerializer Serializer
		{
			get
			{
				if (s_XmlSerializer == null)
				{
					s_XmlSerializer = new XmlSerializer(typeof(SendInvoice));
				}
				return s_XmlSerializer;
			}
		}

		public string GetOuterXml()
		{
			return AlleLio.Xml.Serializer.GetOuterXml(this, Serializer);
		}

		/// <summary>
		/// Takes XML text; throws when it is not a SendInvoice document.
		/// </summary>
		public static SendInvoice Create(string xml)
		{
			return Serializer.Deserialize(new StringReader(xml)) as SendInvoice;
		}

		/// <summary>
		/// Builds the job from files: the e-mail in the Email schema, the invoice XML (read as
		/// UTF-8), the PDF and the two certificates. Empty or null file names leave the field unset.
		/// </summary>
		public static SendInvoice Create(string emailFileName, string invoiceFileName, string pdfFileName, string encryptionCert, string signatureCert, string requestedContent)
		{
			SendInvoice si = new SendInvoice();
			if (emailFileName != null && emailFileName.Length != 0)
			{
				si.Email = Email.Create(System.Text.Encoding.UTF8.GetString(AlleLio.IO.File.GetContent(emailFileName)));
			}
			if (invoiceFileName != null && invoiceFileName.Length != 0)
			{
				si.InvoiceXml = System.Text.Encoding.UTF8.GetString(AlleLio.IO.File.GetContent(invoiceFileName));
			}
			if (pdfFileName != null && pdfFileName.Length != 0)
			{
				si.Pdf = AlleLio.IO.File.GetContent(pdfFileName);
			}
			if (encryptionCert != null && encryptionCert.Length != 0)
			{
				si.EncryptionCertificate = AlleLio.IO.File.GetContent(encryptionCert);
			}
			if (signatureCert != null && signatureCert.Length != 0)
			{
				si.SignatureCertificate = AlleLio.IO.File.GetContent(signatureCert);
			}
			si.RequestedContent = requestedContent;
			return si;
		}
	}

	/// <summary>
	/// The e-mail of an invoice: body text with its content type, and the header with the
	/// attachments.
	/// </summary>
	[System.SerializableAttribute()]
	[XmlTypeAttribute(Namespace="http://schemas.allelio.com/Invoice")]
	[XmlRootAttribute("Email", Namespace="http://schemas.allelio.com/Invoice", IsNullable=false)]
	public class Email
	{
		public EmailHeader Header;
		public string ContentType;
		public string Body;

		private static XmlSerializer s_XmlSerializer;

		/// <summary>
		/// Takes XML text in the Email schema.
		/// </summary>
		public static Email Create(string xml)
		{
			if (s_XmlSerializer == null)
			{
				s_XmlSerializer = new XmlSerializer(typeof(Email));
			}
			return s_XmlSerializer.Deserialize(new StringReader(xml)) as Email;
		}
	}

	[System.SerializableAttribute()]
	[XmlTypeAttribute(Namespace="http://schemas.allelio.com/Invoice")]
	public class EmailHeader
	{
		public EmailHeaderAttachments Attachments;
	}

	/// <summary>
	/// PdfName and XmlName name the attachments made from SendInvoice.Pdf and InvoiceXml.
	/// </summary>
	[System.SerializableAttribute()]
	[XmlTypeAttribute(Namespace="http://schemas.allelio.com/Invoice")]
	public class EmailHeaderAttachments
	{
		public string PdfName;
		public string XmlName;
		[XmlElementAttribute("Attachment")]
		public Attachment[] Attachment;
	}

	[System.SerializableAttribute()]
	[XmlTypeAttribute(Namespace="http://schemas.allelio.com/Invoice")]
	public class Attachment
	{
		public string Name;
		public string ContentType;
		public string ContentTransferEncoding;
		[XmlElementAttribute(DataType="base64Binary")]
		public byte[] Content;
	}

	/// <summary>
	/// Restriction of the invoice contents the client asks for; carried by the client, not sent.
	/// </summary>
	[System.SerializableAttribute()]
	[XmlTypeAttribute(Namespace="http://schemas.allelio.com/Invoice")]
	public class Restriction
	{
	}
}
