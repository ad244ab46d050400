using System;
using System.IO;
using AlleLio.Cryptography;
using AlleLio.IO;
using AlleLio.Xml;
using System.Diagnostics;
using System.Xml.Serialization;

namespace AlleLio.SignService {
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.allelio.com/Sign")]
	[System.Xml.Serialization.XmlRootAttribute("SignRequest", Namespace="http://schemas.allelio.com/Sign", IsNullable=true)]
	public class SignRequest : ISerializableAsXml {
		
		private SignatureType signatureTypeField;
		
		private byte[] dataToSignField;
		
		private byte[] certificateField;
		
		private byte[][] attributeCertificatesField;
		
		private PdfAttachment[] pdfAttachmentsField;
		
		private string documentNameField;
		
		private string signatureReasonField;
		
		public SignatureType SignatureType {
			get {
				return this.signatureTypeField;
			}
			set {
				this.signatureTypeField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
		public byte[] DataToSign {
			get {
				return this.dataToSignField;
			}
			set {
				this.dataToSignField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
		public byte[] Certificate {
			get {
				return this.certificateField;
			}
			set {
				this.certificateField = value;
			}
		}
		
		public byte[][] AttributeCertificates {
			get {
				return this.attributeCertificatesField;
			}
			set {
				this.attributeCertificatesField = value;
			}
		}
		
		public PdfAttachment[] PdfAttachments {
			get {
				return this.pdfAttachmentsField;
			}
			set {
				this.pdfAttachmentsField = value;
			}
		}
		
		public string DocumentName {
			get {
				return this.documentNameField;
			}
			set {
				this.documentNameField = value;
			}
		}
		
		public string SignatureReason {
			get {
				return this.signatureReasonField;
			}
			set {
				this.signatureReasonField = value;
			}
		}

		public static SignRequest Create(string fileToSign, string certificate, string attributeCertificate, string signatureType, string pdfAttachment, string pdfAttachmentName)
		{
			SignRequest request = new SignRequest();
			request.DataToSign = AlleLio.IO.File.GetContent(fileToSign);
			if (certificate != null && certificate.Length != 0)
			{
				request.Certificate = AlleLio.IO.File.GetContent(certificate);
			}
			if ((attributeCertificate != null) && (attributeCertificate != String.Empty))
			{
				request.AttributeCertificates = new byte[1][];
				request.AttributeCertificates[0] = AlleLio.IO.File.GetContent(attributeCertificate);
			}
			request.SignatureType = (SignatureType) Enum.Parse(typeof(SignatureType), signatureType, true);
			if ((pdfAttachment != null) && (pdfAttachment != String.Empty))
			{
				request.PdfAttachments = new PdfAttachment[1];
				request.PdfAttachments[0] = new PdfAttachment();
				request.PdfAttachments[0].AttachmentData = AlleLio.IO.File.GetContent(pdfAttachment);
				request.PdfAttachments[0].AttachmentName = pdfAttachmentName;
			}
			return request;
		}

		private static System.Xml.Serialization.XmlSerializer s_XmlSerializer;

		private static System.Xml.Serialization.XmlSerializer Serializer {
			get {
				if (s_XmlSerializer == null) {
					s_XmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(SignRequest));
				}
				return s_XmlSerializer;
			}
		}
		
		public string GetOuterXml()
		{
			return AlleLio.Xml.Serializer.GetOuterXml(this, Serializer);
		}
		
		public static SignRequest Create(System.Xml.XmlNode node)
		{
			return (SignRequest) Serializer.Deserialize(new System.Xml.XmlNodeReader(node));
		}
		
		public static SignRequest Create(string data)
		{
			return (SignRequest) Serializer.Deserialize(new System.IO.StringReader(data));
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.allelio.com/Sign")]
	[System.Xml.Serialization.XmlRootAttribute("PdfAttachment", Namespace="http://schemas.allelio.com/Sign", IsNullable=true)]
	public class PdfAttachment {
		
		private string attachmentNameField;
		
		private byte[] attachmentDataField;
		
		public string AttachmentName {
			get {
				return this.attachmentNameField;
			}
			set {
				this.attachmentNameField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
		public byte[] AttachmentData {
			get {
				return this.attachmentDataField;
			}
			set {
				this.attachmentDataField = value;
			}
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.allelio.com/Sign")]
	[System.Xml.Serialization.XmlRootAttribute("SignResponse", Namespace="http://schemas.allelio.com/Sign", IsNullable=true)]
	public class SignResponse : ISerializableAsXml {
		
		private byte[] resultField;
		
		private string faultField;
		
		private string[] logField;
		
		[System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
		public byte[] Result {
			get {
				return this.resultField;
			}
			set {
				this.resultField = value;
			}
		}
		
		public string Fault {
			get {
				return this.faultField;
			}
			set {
				this.faultField = value;
			}
		}
		
		public string[] Log {
			get {
				return this.logField;
			}
			set {
				this.logField = value;
			}
		}

		private static System.Xml.Serialization.XmlSerializer s_XmlSerializer;

		private static System.Xml.Serialization.XmlSerializer Serializer {
			get {
				if (s_XmlSerializer == null) {
					s_XmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(SignResponse));
				}
				return s_XmlSerializer;
			}
		}
		
		public string GetOuterXml()
		{
			return AlleLio.Xml.Serializer.GetOuterXml(this, Serializer);
		}
		
		public static SignResponse Create(System.Xml.XmlNode node)
		{
			return (SignResponse) Serializer.Deserialize(new System.Xml.XmlNodeReader(node));
		}
		
		public static SignResponse Create(string data)
		{
			return (SignResponse) Serializer.Deserialize(new System.IO.StringReader(data));
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.allelio.com/Sign")]
	[System.Xml.Serialization.XmlRootAttribute("MultiSignRequest", Namespace="http://schemas.allelio.com/Sign", IsNullable=true)]
	public class MultiSignRequest {
		
		private SignatureType signatureTypeField;
		
		private byte[] certificateField;
		
		private byte[][] attributeCertificatesField;
		
		private DocumentToSign[] documentsToSignField;
		
		public SignatureType SignatureType {
			get {
				return this.signatureTypeField;
			}
			set {
				this.signatureTypeField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
		public byte[] Certificate {
			get {
				return this.certificateField;
			}
			set {
				this.certificateField = value;
			}
		}
		
		public byte[][] AttributeCertificates {
			get {
				return this.attributeCertificatesField;
			}
			set {
				this.attributeCertificatesField = value;
			}
		}
		
		public DocumentToSign[] DocumentsToSign {
			get {
				return this.documentsToSignField;
			}
			set {
				this.documentsToSignField = value;
			}
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.allelio.com/Sign")]
	[System.Xml.Serialization.XmlRootAttribute("DocumentToSign", Namespace="http://schemas.allelio.com/Sign", IsNullable=true)]
	public class DocumentToSign {
		
		private byte[] dataField;
		
		private string nameField;
		
		private PdfAttachment[] pdfAttachmentsField;
		
		private string signatureReasonField;
		
		[System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
		public byte[] Data {
			get {
				return this.dataField;
			}
			set {
				this.dataField = value;
			}
		}
		
		public string Name {
			get {
				return this.nameField;
			}
			set {
				this.nameField = value;
			}
		}
		
		public PdfAttachment[] PdfAttachments {
			get {
				return this.pdfAttachmentsField;
			}
			set {
				this.pdfAttachmentsField = value;
			}
		}
		
		public string SignatureReason {
			get {
				return this.signatureReasonField;
			}
			set {
				this.signatureReasonField = value;
			}
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.allelio.com/Sign")]
	[System.Xml.Serialization.XmlRootAttribute("SignedDocument", Namespace="http://schemas.allelio.com/Sign", IsNullable=true)]
	public class SignedDocument {
		
		private byte[] dataField;
		
		private string faultField;
		
		private string[] logField;
		
		[System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
		public byte[] Data {
			get {
				return this.dataField;
			}
			set {
				this.dataField = value;
			}
		}
		
		public string Fault {
			get {
				return this.faultField;
			}
			set {
				this.faultField = value;
			}
		}
		
		public string[] Log {
			get {
				return this.logField;
			}
			set {
				this.logField = value;
			}
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.allelio.com/Sign")]
	[System.Xml.Serialization.XmlRootAttribute("MultiSignResponse", Namespace="http://schemas.allelio.com/Sign", IsNullable=true)]
	public class MultiSignResponse {
		
		private SignedDocument[] signedDocumentsField;
		
		private string faultField;
		
		private string[] logField;
		
		public SignedDocument[] SignedDocuments {
			get {
				return this.signedDocumentsField;
			}
			set {
				this.signedDocumentsField = value;
			}
		}
		
		public string Fault {
			get {
				return this.faultField;
			}
			set {
				this.faultField = value;
			}
		}
		
		public string[] Log {
			get {
				return this.logField;
			}
			set {
				this.logField = value;
			}
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.allelio.com/Sign")]
	[System.Xml.Serialization.XmlRootAttribute("SmartcardInfo", Namespace="http://schemas.allelio.com/Sign", IsNullable=false)]
	public class SmartcardInfo {
		
		private string readerNameField;
		
		private byte[] certificateField;
		
		private bool statusField;
		
		public string ReaderName {
			get {
				return this.readerNameField;
			}
			set {
				this.readerNameField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
		public byte[] Certificate {
			get {
				return this.certificateField;
			}
			set {
				this.certificateField = value;
			}
		}
		
		public bool Status {
			get {
				return this.statusField;
			}
			set {
				this.statusField = value;
			}
		}

		public SmartcardInfo() {
		}

		public SmartcardInfo(string readerName, AlleLio.Cryptography.Certificate certificate, bool verified) {
			if (certificate == null) {
				throw new ArgumentNullException("certificate");
			}
			if (readerName == null) {
				throw new ArgumentNullException("readerName");
			}
			this.Certificate = certificate.Binary;
			this.ReaderName = readerName;
			this.Status = verified;
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.allelio.com/Sign")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.allelio.com/Sign", IsNullable=false)]
	public class SmartcardInfos {
		private SmartcardInfo[] smartcardInfoField;
		
		[System.Xml.Serialization.XmlElementAttribute("SmartcardInfo")]
		public SmartcardInfo[] SmartcardInfo {
			get {
				return this.smartcardInfoField;
			}
			set {
				this.smartcardInfoField = value;
			}
		}
		
		public SmartcardInfos() {
		}
	}
	
}
