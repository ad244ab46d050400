/*
 * A SOAP client proxy sends string requests to a web service router, and XML-serializable message
 * classes describe the payloads. SimpleRequestHttpRouter maps each public method onto a named
 * service operation through the Invoke, BeginInvoke and EndInvoke calls it inherits.
 * AuthenticatedRequest carries a SignedRequest together with a binary signature and a source IP.
 * SimpleRequest and SimpleRequestImpersonation are plain payloads. AuthenticatedRequest,
 * SimpleRequest and SimpleRequestImpersonation each create one XmlSerializer on first use, keep it
 * in a static field and reuse it for Create and GetOuterXml.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace AlleLio.Processing
{
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Web.Services.WebServiceBindingAttribute(Name="XiHttpRouterSoap", Namespace="http://allelio.com/webservices/")]
	public class SimpleRequestHttpRouter : System.Web.Services.Protocols.SoapHttpClientProtocol {
		/// <summary>
		/// The endpoint comes only from the caller, so every proxy instance is bound to the URL
		/// given here.
		/// </summary>
		public SimpleRequestHttpRouter(string url) : base()
		{
			this.Url = url;
		}
		
		/// <summary>
		/// Invoke sends the request under the SOAP action named in this attribute and returns the
		/// response parts in order; element zero is the string result.
		/// </summary>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://allelio.com/webservices/BeginSimpleRequest", RequestNamespace="http://allelio.com/webservices/", ResponseNamespace="http://allelio.com/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public string BeginSimpleRequest(string request) {
			return ((string)(this.Invoke("BeginSimpleRequest", new object[] {
				request})[0]));
		}
		
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://allelio.com/webservices/SimpleRequest", RequestNamespace="http://allelio.com/webservices/", ResponseNamespace="http://allelio.com/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public string SimpleRequest(string request) {
			return ((string)(this.Invoke("SimpleRequest", new object[] {
				request})[0]));
		}
		
		/// <summary>
		/// Sends the request string and the account ID as two wrapped parameters of a single SOAP
		/// call.
		/// </summary>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://allelio.com/webservices/SimpleRequestImpersonation", RequestNamespace="http://allelio.com/webservices/", ResponseNamespace="http://allelio.com/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public string SimpleRequestImpersonation(string request, string accountID) {
			return ((string)(this.Invoke("SimpleRequestImpersonation", new object[] {
                                                                       request,
                                                                       accountID})[0]));
		}
		
		/// <summary>
		/// This asynchronous overload starts the "SimpleRequest" operation, not
		/// "BeginSimpleRequest". Its result must be passed to EndSimpleRequest.
		/// </summary>
		public System.IAsyncResult BeginSimpleRequest(string request, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("SimpleRequest", new object[] {
						request}, callback, asyncState);
		}
		
		/// <summary>
		/// Blocks until the call started by the asynchronous BeginSimpleRequest completes, then
		/// returns element zero of the response as a string.
		/// </summary>
		public string EndSimpleRequest(System.IAsyncResult asyncResult) {
			return ((string)(this.EndInvoke(asyncResult)[0]));
		}
	}
}

namespace AlleLio.Processing
{	
	[XmlTypeAttribute(Namespace="http://schemas.allelio.com/AuthenticatedRequest")]
	[XmlRootAttribute(Namespace="http://schemas.allelio.com/AuthenticatedRequest", IsNullable = false)]
	public class AuthenticatedRequest
	{
		public SignedRequest				SignedRequest;
		/// <summary>
		/// The serializer writes these bytes as base64 text inside the element.
		/// </summary>
		[XmlElementAttribute(DataType="base64Binary")]
		public byte[]						Signature;
		public string						RequestSourceIp;
		/// <summary>
		/// Collects attributes on this element that match no member, so they survive a read and a
		/// later write.
		/// </summary>
		[XmlAnyAttributeAttribute()]
		public XmlAttribute[]				AnyAttr;

		private static XmlSerializer		s_XmlSerializer;

		public AuthenticatedRequest()
		{
		}

		/// <summary>
		/// Fills the fields from XML text through LoadXml. Malformed text makes the XmlDocument
		/// parse throw.
		/// </summary>
		public AuthenticatedRequest(string serializedXml)
		{
			LoadXml (serializedXml);
		}

		/// <summary>
		/// UTF-8 without byte order mark, so the bytes read back with Encoding.UTF8 start with the
		/// XML declaration.
		/// </summary>
		public byte [] Serialize ()
		{
			return Serialize (new System.Text.UTF8Encoding (false));
		}

		/// <summary>
		/// Writes this object as XML into a memory stream, using the given encoding, and returns
		/// the stream's bytes.
		/// </summary>
		public byte [] Serialize (System.Text.Encoding encoding)
		{
			byte []			byReturn = null;
			using (MemoryStream memStream = new System.IO.MemoryStream())
			{
				XmlTextWriter	w = new XmlTextWriter (memStream, encoding);
				XmlSerializer	s = new XmlSerializer (typeof (AuthenticatedRequest));
				s.Serialize (w, this);
				byReturn = memStream.ToArray();
				w.Close();
			}
			return byReturn;
		}

		/// <summary>
		/// Parses the text, deserializes a temporary instance and copies SignedRequest, Signature
		/// and RequestSourceIp from it onto this object.
		/// </summary>
		public void LoadXml (string xml)
		{
			XmlDocument		doc = new XmlDocument();
			doc.LoadXml (xml);
			XmlSerializer	s = new XmlSerializer (typeof (AuthenticatedRequest));
			AuthenticatedRequest	req = s.Deserialize (new XmlNodeReader(doc)) as AuthenticatedRequest;
			SignedRequest = req.SignedRequest;
			Signature = req.Signature;
			RequestSourceIp = req.RequestSourceIp;
		}

		/// <summary>
		/// Builds the serializer on the first read and hands back the same instance on every later
		/// read.
		/// </summary>
		private static XmlSerializer	Serializer
		{
			get
			{
				if (s_XmlSerializer == null)
				{
					s_XmlSerializer = new XmlSerializer (typeof (AuthenticatedRequest));
				}
				return s_XmlSerializer;
			}
		}

		public string	GetOuterXml()
		{
			return AlleLio.Xml.Serializer.GetOuterXml (this, Serializer);
		}

		/// <summary>
		/// Reads the node through an XmlNodeReader. The "as" cast yields null when the result is
		/// not an AuthenticatedRequest.
		/// </summary>
		public static AuthenticatedRequest Create (XmlNode node)
		{
			return Serializer.Deserialize (new XmlNodeReader (node)) as AuthenticatedRequest;
		}

		/// <summary>
		/// The string must contain the whole XML document, whose root element is in the
		/// AuthenticatedRequest namespace.
		/// </summary>
		public static AuthenticatedRequest Create (string data)
		{
			return Serializer.Deserialize (new StringReader (data)) as AuthenticatedRequest;
		}
	}

	/// <summary>
	/// Declares no root attribute, so on the wire it appears mainly as the SignedRequest child of
	/// AuthenticatedRequest.
	/// </summary>
	[XmlTypeAttribute(Namespace="http://schemas.allelio.com/AuthenticatedRequest")]
	public class SignedRequest
	{
		public string		Id;
		public string		Action;
		public string		Batch;
		public string		Request;
		[XmlAnyAttributeAttribute()]
		public XmlAttribute[] AnyAttr;

		/// <summary>
		/// Serializes this object alone through a new XmlSerializer, writing into memory with the
		/// encoding the caller supplies.
		/// </summary>
		public byte[]		Serialize (System.Text.Encoding encoding)
		{
			byte []			byReturn = null;
			using (MemoryStream memStream = new System.IO.MemoryStream())
			{
				XmlTextWriter	w = new XmlTextWriter (memStream, encoding);
				XmlSerializer	s = new XmlSerializer(typeof(SignedRequest));
				s.Serialize (w, this);
				byReturn = memStream.ToArray();
				w.Close();
			}
			return byReturn;
		}
	}

	[XmlTypeAttribute(Namespace="http://schemas.allelio.com/SimpleRequest")]
	[XmlRootAttribute(Namespace="http://schemas.allelio.com/SimpleRequest", IsNullable = false)]
	public class SimpleRequest
	{
		public string		Action;
		public string		Batch;
		public string		Request;
		public string		RequestSourceIp;
		[XmlAnyAttributeAttribute()]
		public XmlAttribute[] AnyAttr;

		private static XmlSerializer	s_XmlSerializer;
		private static XmlSerializer	Serializer
		{
			get
			{
				if (s_XmlSerializer == null)
				{
					s_XmlSerializer = new XmlSerializer (typeof (SimpleRequest));
				}
				return s_XmlSerializer;
			}
		}

		/// <summary>
		/// Turns this object into XML text by passing the cached serializer to the shared helper.
		/// </summary>
		public string	GetOuterXml()
		{
			return AlleLio.Xml.Serializer.GetOuterXml (this, Serializer);
		}

		public static SimpleRequest Create (XmlNode node)
		{
			return Serializer.Deserialize (new XmlNodeReader (node)) as SimpleRequest;
		}

		/// <summary>
		/// Deserializes from the full XML text; a root element in another namespace does not match
		/// this type.
		/// </summary>
		public static SimpleRequest Create (string data)
		{
			return Serializer.Deserialize (new StringReader (data)) as SimpleRequest;
		}
	}

	[XmlTypeAttribute(Namespace="http://schemas.allelio.com/SimpleRequestImpersonation")]
	[XmlRootAttribute(Namespace="http://schemas.allelio.com/SimpleRequestImpersonation", IsNullable = false)]
	public class SimpleRequestImpersonation
	{
		/// <summary>
		/// Element names follow these lowercase field names as written, for example simpleRequest
		/// and accountID.
		/// </summary>
		public SimpleRequest	simpleRequest;
		public string			accountID;

		private static XmlSerializer	s_XmlSerializer;
		private static XmlSerializer	Serializer
		{
			get
			{
				if (s_XmlSerializer == null)
				{
					s_XmlSerializer = new XmlSerializer (typeof (SimpleRequestImpersonation));
				}
				return s_XmlSerializer;
			}
		}

		public string	GetOuterXml()
		{
			return AlleLio.Xml.Serializer.GetOuterXml (this, Serializer);
		}

		public static SimpleRequestImpersonation Create (XmlNode node)
		{
			return Serializer.Deserialize (new XmlNodeReader (node)) as SimpleRequestImpersonation;
		}

		public static SimpleRequestImpersonation Create (string data)
		{
			return Serializer.Deserialize (new StringReader (data)) as SimpleRequestImpersonation;
		}
	}
}
