using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace AlleLio.Processing.Schemas
{
	/// <summary>
	/// An action of the XiEngine: its name and the configuration of its processing steps. The
	/// engine keeps actions by Name; elements and attributes the client does not know are kept as
	/// they are, so an action read with GetAction can be changed and stored again with SetAction.
	/// </summary>
	[XmlTypeAttribute(Namespace="http://schemas.allelio.com/Action")]
	[XmlRootAttribute(Namespace="http://schemas.allelio.com/Action", IsNullable = false)]
	public class Action
	{
		public string			Name;
		[XmlAnyElementAttribute()]
		public XmlElement[]		Any;
		[XmlAnyAttributeAttribute()]
		public XmlAttribute[]	AnyAttr;

		private static XmlSerializer	s_XmlSerializer;
		private static XmlSerializer	Serializer
		{
			get
			{
				if (s_XmlSerializer == null)
				{
					s_XmlSerializer = new XmlSerializer (typeof (Action));
				}
				return s_XmlSerializer;
			}
		}

		public string	GetOuterXml()
		{
			return AlleLio.Xml.Serializer.GetOuterXml (this, Serializer);
		}

		public static Action Create (string data)
		{
			return Serializer.Deserialize (new StringReader (data)) as Action;
		}
	}
}
