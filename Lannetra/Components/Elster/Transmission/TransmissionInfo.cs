using System;
using Lannetra.Components.Elster.TransmissionInterfaces;

namespace Lannetra.Components.Elster.Transmission
{
    internal class TransmissionInfo : ITransmissionInfo
    {
        public TransmissionInfo(string description)
        {
            Description = description;
        }

        public string Description { get; }

        public event Action<ITransmissionResult> ResultCallback;

        public void Report(ITransmissionResult result)
        {
            ResultCallback?.Invoke(result);
        }
    }
}
