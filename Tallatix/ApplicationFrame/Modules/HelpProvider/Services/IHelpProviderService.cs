namespace Tallatix.ApplicationFrame.Modules.HelpProvider.Services
{
    /// <summary>
    /// Opens the help for a screen.
    /// </summary>
    public interface IHelpProviderService
    {
        /// <summary>
        /// Opens the help topic mapped to the class (full type name of the view).
        /// </summary>
        void CallHelp(string className);
    }
}
