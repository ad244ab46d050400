namespace Tallatix.ApplicationFrame.Modules.SessionInstanceInit.Constants
{
    /// <summary>
    /// Command names of the session modules, beside those of the infrastructure.
    /// </summary>
    public class ICommandNames : Tallatix.ApplicationFrame.Infrastructure.Constants.ICommandNames
    {
    }
}
