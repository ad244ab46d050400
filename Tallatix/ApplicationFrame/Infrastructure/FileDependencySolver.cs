using System;
using System.Configuration;
using System.IO;

namespace Tallatix.ApplicationFrame.Infrastructure
{
    /// <summary>
    /// Resolves a key to the file named by the app setting of the same name and reads it.
    /// </summary>
    public static class FileDependencySolver
    {
        /// <summary>
        /// Text of the file the app setting "key" names; a relative name is taken from the
        /// program folder.
        /// </summary>
        public static string GetContent(string key)
        {
            string fileName = ConfigurationManager.AppSettings.Get(key);
            if (string.IsNullOrEmpty(fileName))
                throw new ConfigurationErrorsException("App setting " + key + " is missing");
            return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName));
        }
    }
}
