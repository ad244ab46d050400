using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace AlleLio.Xml
{
	/// <summary>
	/// XML helpers of the message classes.
	/// </summary>
	public class Serializer
	{
		private Serializer()
		{
		}

		/// <summary>
		/// Serializes obj with the given serializer and returns the outer XML of its root element,
		/// without an XML declaration.
		/// </summary>
		public static string GetOuterXml(object obj, XmlSerializer serializer)
		{
			XmlDocument doc = new XmlDocument();
			using (StringWriter sw = new StringWriter())
			{
				serializer.Serialize(sw, obj);
				doc.LoadXml(sw.ToString());
			}
			return doc.DocumentElement.OuterXml;
		}
	}
}
