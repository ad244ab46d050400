/*
 * A configuration section holding one required bool attribute, emulation, defaulting to false,
 * which XiMultiCard reads in its static constructor.
 */
using System.Configuration;

namespace AlleLio.Cryptography
{
	public class XiMultiCardConfig : ConfigurationSection
	{
		private static readonly ConfigurationProperty s_MultiCardEmulation =
			new ConfigurationProperty("emulation", typeof(bool), false, ConfigurationPropertyOptions.IsRequired);

		private ConfigurationPropertyCollection i_Properties;
		private bool i_ReadOnly;

		protected override ConfigurationPropertyCollection Properties
		{
			get{ return i_Properties; }
		}

		private bool IsReadOnly
		{
			get{ return i_ReadOnly; }
		}

		private void ThrowIfReadOnly(string propertyName)
		{
			if(this.IsReadOnly)
				throw new ConfigurationErrorsException("The property " + propertyName + " is read only.");
		}

		protected override object GetRuntimeObject()
		{
			// After this runs, the Emulation setter throws ConfigurationErrorsException through
			// ThrowIfReadOnly.
			i_ReadOnly = true;
			return base.GetRuntimeObject();
		}

		public bool Emulation
		{
			get 
			{
				return (bool) this["emulation"];
			}
			set 
			{
				ThrowIfReadOnly("emulation");
				this["emulation"] = value;
			}
		}
		
		public XiMultiCardConfig() : this(false)
		{
			
		}

		public XiMultiCardConfig(bool emulation)
		{
			// The per-instance collection has to be filled before the indexer write below, since
			// the base indexer finds the attribute through Properties.
			i_Properties = new ConfigurationPropertyCollection();

			i_Properties.Add(s_MultiCardEmulation);

			this["emulation"] = emulation;
		}
	}
}
