namespace Tallatix.ApplicationFrame.Modules.SessionInstanceInit.Constants
{
    /// <summary>
    /// UI extension sites of the session modules.
    /// </summary>
    public class IuiExtensionSiteNames
    {
    }
}
