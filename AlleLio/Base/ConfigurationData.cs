using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Xml;

namespace AlleLio.Base
{
	/// <summary>
	/// Key/value store behind an AbstractConfig. Read from a config section of the form
	/// &lt;section&gt;&lt;add key="Url" value="http://..." /&gt;...&lt;/section&gt;; keys are
	/// case-sensitive. A missing key reads as null; GetBoolValue and GetIntValue throw on a
	/// missing or unreadable value, so the config properties fall back to their defaults.
	/// </summary>
	public class ConfigurationData
	{
		private NameValueCollection i_Values = new NameValueCollection();

		public ConfigurationData()
		{
		}

		public ConfigurationData(XmlNode configNode)
		{
			if (configNode == null)
			{
				return;
			}
			foreach (XmlNode node in configNode.ChildNodes)
			{
				if (node.NodeType == XmlNodeType.Element && node.Name == "add" && node.Attributes["key"] != null)
				{
					XmlAttribute value = node.Attributes["value"];
					i_Values[node.Attributes["key"].Value] = value == null ? null : value.Value;
				}
			}
		}

		public string GetValue(string key)
		{
			return i_Values[key];
		}

		public void SetValue(string key, string value)
		{
			i_Values[key] = value;
		}

		public bool GetBoolValue(string key)
		{
			return bool.Parse(GetValue(key));
		}

		public void SetBoolValue(string key, bool value)
		{
			SetValue(key, value.ToString());
		}

		public int GetIntValue(string key)
		{
			return int.Parse(GetValue(key), CultureInfo.InvariantCulture);
		}

		public void SetIntValue(string key, int value)
		{
			SetValue(key, value.ToString(CultureInfo.InvariantCulture));
		}
	}
}
