using System;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace AlleLio
{
	/// <summary>
	/// Zugriff auf Name, Konfiguration und Ablageorte der laufenden Anwendung.
	/// </summary>
	public static class AppManager
	{
		/// <summary>
		/// Einstellungen der Anwendung aus dem Abschnitt appSettings der Anwendungskonfiguration.
		/// </summary>
		public class AppConfig
		{
			/// <summary>
			/// Der Proxy für HTTP-Anfragen (Schlüssel "Proxy"); null oder leer: kein Proxy.
			/// </summary>
			public string Proxy
			{
				get { return ConfigurationManager.AppSettings["Proxy"]; }
			}
		}

		private static readonly AppConfig s_Config = new AppConfig();

		/// <summary>
		/// Die Einstellungen der Anwendung.
		/// </summary>
		public static AppConfig Config
		{
			get { return s_Config; }
		}

		/// <summary>
		/// Der Name der Anwendung (Name der gestarteten Assembly).
		/// </summary>
		public static string ApplicationName
		{
			get
			{
				Assembly entry = Assembly.GetEntryAssembly();
				if (entry != null)
					return entry.GetName().Name;
				return AppDomain.CurrentDomain.FriendlyName;
			}
		}

		/// <summary>
		/// Die Datenbankverbindung der Anwendung: der Eintrag mit dem Namen der Anwendung im
		/// Abschnitt connectionStrings der Anwendungskonfiguration.
		/// </summary>
		public static string ConnectionString
		{
			get
			{
				ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[ApplicationName];
				if (settings == null)
					throw new ConfigurationErrorsException("In der Anwendungskonfiguration ist keine Datenbankverbindung '" + ApplicationName + "' eingetragen.");
				return settings.ConnectionString;
			}
		}

		/// <summary>
		/// Gibt den Konfigurationsabschnitt mit dem angegebenen Namen zurück, null wenn es ihn nicht gibt.
		/// </summary>
		public static object GetConfig(string sectionName)
		{
			return ConfigurationManager.GetSection(sectionName);
		}

		/// <summary>
		/// Gibt das Datenverzeichnis für alle Benutzer einer Firma und eines Produktes zurück und
		/// legt es an, wenn es noch fehlt.
		/// </summary>
		public static string GetCustomAllUsersApplicationDataPath(string company, string product)
		{
			string path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), company), product);
			try
			{
				Directory.CreateDirectory(path);
			}
			catch (Exception ex)
			{
				EventLogger.WriteWarning("Das Verzeichnis " + path + " konnte nicht angelegt werden.", ex);
			}
			return path;
		}

		/// <summary>
		/// Prüft, ob eine Assembly mit dem Schlüssel von AlleLio signiert ist
		/// (Token des öffentlichen Schlüssels gleich SessionManager.AllelioStrongName).
		/// </summary>
		public static bool IsAlleLio(Assembly assembly)
		{
			if (assembly == null)
				return false;
			return AlleLio.Base.XiBinary.IsEqual(assembly.GetName().GetPublicKeyToken(), AlleLio.Cryptography.SessionManager.AllelioStrongName);
		}
	}
}
