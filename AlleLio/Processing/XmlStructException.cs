using System;

namespace AlleLio.Processing
{
	/// <summary>
	/// A service answered with an ExceptionXML. The message is the service's exception message
	/// (or the reply itself when it cannot be read); Xml keeps the reply.
	/// </summary>
	public class XmlStructException : Exception
	{
		private string i_Xml;

		public XmlStructException(string xml) : base(GetMessage(xml))
		{
			i_Xml = xml;
		}

		public string Xml
		{
			get { return i_Xml; }
		}

		private static string GetMessage(string xml)
		{
			try
			{
				ExceptionStruct s = ExceptionXML.Create(xml).ExceptionStruct;
				return s.ExceptionMessage + " (" + s.AssemblyQualifiedName + ")";
			}
			catch
			{
				return xml;
			}
		}
	}
}
