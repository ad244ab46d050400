using System;
using System.Xml.Serialization;
using AlleLio.Xml;

namespace AlleLio.Invoice
{
	/// <summary>
	/// Answer of an invoice job that failed: the fault text and the log of messages.
	/// </summary>
	[System.SerializableAttribute()]
	[XmlTypeAttribute(Namespace="http://schemas.allelio.com/Invoice")]
	[XmlRootAttribute("SendInvoiceResponse", Namespace="http://schemas.allelio.com/Invoice", IsNullable=false)]
	public class SendInvoiceResponse : ISerializableAsXml
	{
		public string Fault;
		public string[] Log;

		private static XmlSerializer s_XmlSerializer;

		public string GetOuterXml()
		{
			if (s_XmlSerializer == null)
			{
				s_XmlSerializer = new XmlSerializer(typeof(SendInvoiceResponse));
			}
			return AlleLio.Xml.Serializer.GetOuterXml(this, s_XmlSerializer);
		}
	}
}
