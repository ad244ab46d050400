/*
 * Sends a request text to the routing web service as a SOAP document call and returns the reply
 * text. The two methods differ only in the SOAP action and operation name, and both block until
 * the service answers.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace AlleLio.Processing
{
	/// <summary>
	/// SOAP client proxy for the authenticated calls of the routing service. The request is the
	/// serialized AuthenticatedRequest text; the answer is the service's reply text.
	/// </summary>
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Web.Services.WebServiceBindingAttribute(Name="XiHttpRouterSoap", Namespace="http://allelio.com/webservices/")]
	public class AuthenticatedRequestHttpRouter : System.Web.Services.Protocols.SoapHttpClientProtocol {
		public AuthenticatedRequestHttpRouter(string url) : base()
		{
			// Every call goes to this address; the namespace and binding name come from the
			// attributes, not from the URL.
			this.Url = url;
		}

		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://allelio.com/webservices/AuthenticatedRequest", RequestNamespace="http://allelio.com/webservices/", ResponseNamespace="http://allelio.com/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public string AuthenticatedRequest(string request) {
			// Invoke serializes the argument under the given method name and returns the response
			// parts as an array; element 0 is the single string result.
			return ((string)(this.Invoke("AuthenticatedRequest", new object[] {
				request})[0]));
		}

		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://allelio.com/webservices/BeginAuthenticatedRequest", RequestNamespace="http://allelio.com/webservices/", ResponseNamespace="http://allelio.com/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public string BeginAuthenticatedRequest(string request) {
			return ((string)(this.Invoke("BeginAuthenticatedRequest", new object[] {
				request})[0]));
		}
	}
}
