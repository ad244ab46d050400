using System;
using Lannetra.Components.Elster.Transmission;

namespace Lannetra.Components.Elster.TransmissionInterfaces
{
    /// <summary>
    /// One send case being transmitted. Its result is raised through ResultCallback once the case
    /// has been sent.
    /// </summary>
    public interface ITransmissionInfo
    {
        string Description { get; }

        event Action<ITransmissionResult> ResultCallback;
    }
}
