/*
 * Exposes a process-wide Emulation flag read once from the XiMultiCard section of the application
 * configuration. It stays false when the file cannot be opened or the section is absent or of
 * another type.
 */
using System.Configuration;

namespace AlleLio.Cryptography
{
	public class XiMultiCard
	{
		private static bool s_Emulation;
		
		static XiMultiCard()
		{
			Configuration configuration = null;
			XiMultiCardConfig config = null;

			try
			{
				configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
			}
			catch
			{			
				// Konfiguration nicht lesbar, Standardwert bleibt erhalten
				configuration = null;
			}
			
			if (configuration != null)
			{
				config = configuration.GetSection("XiMultiCard") as XiMultiCardConfig;
			}
			
			if (config != null)
			{
				s_Emulation = config.Emulation;
			}
		}
		
		public static bool Emulation
		{
			get
			{
				return s_Emulation;				
			}
		}
	}
}
