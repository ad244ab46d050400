namespace Tallatix.ApplicationFrame.Modules.SessionInstanceInit.Constants
{
    /// <summary>
    /// Workspace names of the session modules.
    /// </summary>
    public class IWorkspaceNames
    {
    }
}
