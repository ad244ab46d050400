using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace AlleLio.Processing
{
	/// <summary>
	/// An exception in XML form, as the services return it in place of an answer. System.Exception
	/// itself is not XML-serializable, so its type and message travel in ExceptionStruct.
	/// </summary>
	[Serializable]
	[XmlTypeAttribute(Namespace="http://schemas.allelio.com/ExceptionXML")]
	[XmlRootAttribute(Namespace="http://schemas.allelio.com/ExceptionXML", IsNullable = false)]
	public class ExceptionXML
	{
		public ExceptionStruct ExceptionStruct;

		private static XmlSerializer s_XmlSerializer;

		private static XmlSerializer Serializer
		{
			get
			{
				if (s_XmlSerializer == null)
				{
					s_XmlSerializer = new XmlSerializer(typeof(ExceptionXML));
				}
				return s_XmlSerializer;
			}
		}

		/// <summary>
		/// Setting stores type and message of the exception. Getting rebuilds it: the type named by
		/// AssemblyQualifiedName with its (string) constructor, or a plain Exception with the
		/// message when that type cannot be made here. Null when nothing is stored.
		/// </summary>
		[XmlIgnore]
		public Exception ExceptionObject
		{
			get
			{
				if (ExceptionStruct.AssemblyQualifiedName == null)
				{
					return null;
				}
				try
				{
					Type t = Type.GetType(ExceptionStruct.AssemblyQualifiedName, false);
					if (t != null && typeof(Exception).IsAssignableFrom(t))
					{
						return (Exception)Activator.CreateInstance(t, new object[] { ExceptionStruct.ExceptionMessage });
					}
				}
				catch
				{
				}
				return new Exception(ExceptionStruct.ExceptionMessage);
			}
			set
			{
				ExceptionStruct = new ExceptionStruct();
				if (value != null)
				{
					ExceptionStruct.AssemblyQualifiedName = value.GetType().AssemblyQualifiedName;
					ExceptionStruct.ExceptionMessage = value.Message;
				}
			}
		}

		public string GetOuterXml()
		{
			return AlleLio.Xml.Serializer.GetOuterXml(this, Serializer);
		}

		/// <summary>
		/// Throws when the text is not XML with an ExceptionXML root.
		/// </summary>
		public static ExceptionXML Create(string xml)
		{
			return Serializer.Deserialize(new StringReader(xml)) as ExceptionXML;
		}
	}

	[Serializable]
	[XmlTypeAttribute(Namespace="http://schemas.allelio.com/ExceptionXML")]
	public struct ExceptionStruct
	{
		public string AssemblyQualifiedName;
		public string ExceptionMessage;
	}
}
