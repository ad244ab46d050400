using Tallatix.BusinessComponents.Core.Objects;

namespace Tallatix.ApplicationFrame.Modules.SessionInstanceInit
{
    /// <summary>
    /// Initialises the shared session instance.
    /// </summary>
    public interface ISessionInstanceInitService
    {
        ISessionInstance Instance { get; }
    }
}
