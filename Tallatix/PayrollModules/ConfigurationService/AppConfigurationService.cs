using System;
using System.Configuration;
using System.IO;
using Tallatix.ApplicationFrame.CompositeUI;

namespace Tallatix.PayrollModules.ConfigurationService
{
    /// <summary>
    /// Settings from the appSettings of the program's configuration file.
    /// </summary>
    [Service(typeof(IConfigurationService))]
    public class AppConfigurationService : IConfigurationService
    {
        /// <summary>
        /// The app setting "Path." + key; a relative folder is taken from the program folder.
        /// </summary>
        public string GetPath(string key)
        {
            string path = ConfigurationManager.AppSettings.Get("Path." + key);
            if (path == null)
                throw new ConfigurationErrorsException("App setting Path." + key + " is missing");
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        }

        /// <summary>
        /// The app setting key: an int when it is a whole number, else the text.
        /// </summary>
        public T GetConfiguration<T>(string key)
        {
            string value = ConfigurationManager.AppSettings.Get(key);
            int number;
            if (value != null && int.TryParse(value, out number))
                return (T)(object)number;
            return (T)(object)value;
        }
    }
}
