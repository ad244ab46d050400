using System;
using System.Xml;

namespace AlleLio.Base
{
	/// <summary>
	/// Base of the filter configs. The settings live in ConfigurationData: empty for a new
	/// config, read from the section node for one made by a config section handler.
	/// </summary>
	public abstract class AbstractConfig : IConfig
	{
		private ConfigurationData i_ConfigurationData;
		private bool i_Changed = false;

		protected AbstractConfig()
		{
			i_ConfigurationData = new ConfigurationData();
		}

		protected AbstractConfig(XmlNode configNode)
		{
			i_ConfigurationData = new ConfigurationData(configNode);
		}

		public ConfigurationData ConfigurationData
		{
			get { return i_ConfigurationData; }
		}

		/// <summary>
		/// True once a setting was written after construction.
		/// </summary>
		public bool Changed
		{
			get { return i_Changed; }
		}

		protected void SetChanged()
		{
			i_Changed = true;
		}

		/// <summary>
		/// The IConfigurationSectionHandler that reads this config from a config file.
		/// </summary>
		public abstract Type ConfigSectionHandlerType { get; }

		public abstract void SetDefaults();

		public abstract string DefaultUserUnderstandableName { get; }
	}
}
