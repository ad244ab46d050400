/*
 * Converts the action name list to and from XML text with one XmlSerializer shared by all
 * instances. Serializer builds it on first use, and both GetOuterXml and Create go through it.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace AlleLio.Processing.Schemas
{
	/// <summary>
	/// The names of the actions configured in the XiEngine, as AlleLio_GetActionList answers them.
	/// </summary>
	[XmlTypeAttribute(Namespace="http://schemas.allelio.com/ActionNameList")]
	[XmlRootAttribute(Namespace="http://schemas.allelio.com/ActionNameList", IsNullable = false)]
	public class ActionNameList
	{
		[XmlArrayItemAttribute("ActionName")]
		public string[]			ActionNames;

		private static XmlSerializer	s_XmlSerializer;
		private static XmlSerializer	Serializer
		{
			get
			{
				if (s_XmlSerializer == null)
				{
					s_XmlSerializer = new XmlSerializer (typeof (ActionNameList));
				}
				return s_XmlSerializer;
			}
		}

		public string	GetOuterXml()
		{
			return AlleLio.Xml.Serializer.GetOuterXml (this, Serializer);
		}

		public static ActionNameList Create (string data)
		{
			// Text that is not a valid ActionNameList document makes Deserialize throw
			// InvalidOperationException, and null data throws from StringReader.
			return Serializer.Deserialize (new StringReader (data)) as ActionNameList;
		}
	}
}
