namespace Tallatix.ApplicationFrame.Modules.SessionInstanceInit.Constants
{
    /// <summary>
    /// Event topics of the session modules.
    /// </summary>
    public class IEventTopicNames
    {
    }
}
