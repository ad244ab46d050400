/*
 * Empty implementation of IWorkspaceNames that adds no workspace names.
 */
using Tallatix.ApplicationFrame.Modules.SessionInstanceInit.Constants;
namespace Tallatix.ApplicationFrame.Modules.SessionInstanceInitStd.Constants
{
    public class WorkspaceNames : IWorkspaceNames
    {
    }
}
