namespace Tallatix.PayrollModules.ConfigurationService
{
    /// <summary>
    /// The program's settings.
    /// </summary>
    public interface IConfigurationService
    {
        /// <summary>
        /// The folder configured for key (e.g. "help").
        /// </summary>
        string GetPath(string key);

        /// <summary>
        /// The setting key; null when it is not set.
        /// </summary>
        T GetConfiguration<T>(string key);
    }
}
