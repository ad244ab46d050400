using System;
using System.Configuration;
using AlleLio.Cryptography.SmartCard.PcSc;

namespace AlleLio.Cryptography.Configs
{
	/// <summary>
	/// Abschnitt "SmartcardService" der Anwendungskonfiguration: mode (SmartcardManagerMode,
	/// Vorgabe PcscEnabled) und blockedCertificates, die Seriennummern (hex, durch ';' getrennt)
	/// der Kartenzertifikate, die nicht verwendet werden dürfen.
	/// </summary>
	public class SmartcardServiceConfig : ConfigurationSection
	{
		private static readonly ConfigurationProperty s_Mode =
			new ConfigurationProperty("mode", typeof(SmartcardManagerMode), SmartcardManagerMode.PcscEnabled, ConfigurationPropertyOptions.None);
		private static readonly ConfigurationProperty s_BlockedCertificates =
			new ConfigurationProperty("blockedCertificates", typeof(string), "", ConfigurationPropertyOptions.None);

		private ConfigurationPropertyCollection i_Properties;

		protected override ConfigurationPropertyCollection Properties
		{
			get{ return i_Properties; }
		}

		public SmartcardServiceConfig()
		{
			i_Properties = new ConfigurationPropertyCollection();

			i_Properties.Add(s_Mode);
			i_Properties.Add(s_BlockedCertificates);
		}

		public SmartcardManagerMode SmartcardServiceMode
		{
			get 
			{
				return (SmartcardManagerMode) this["mode"];
			}
			set 
			{
				this["mode"] = value;
			}
		}

		/// <summary>
		/// true, wenn die Seriennummer des Zertifikats in blockedCertificates steht. Die Liste kommt
		/// aus dem Abschnitt der Anwendungskonfiguration, fehlt er, aus dieser Instanz.
		/// </summary>
		public bool HasToBeBlocked(Certificate certificate)
		{
			SmartcardServiceConfig configured = AppManager.GetConfig("SmartcardService") as SmartcardServiceConfig ?? this;
			string serial = certificate.SerialNumber.ValueHexString.TrimStart('0');
			foreach (string blocked in ((string)configured["blockedCertificates"]).Split(';'))
			{
				if (blocked.Trim().Length > 0 && string.Compare(blocked.Trim().TrimStart('0'), serial, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return true;
				}
			}
			return false;
		}
	}
}
