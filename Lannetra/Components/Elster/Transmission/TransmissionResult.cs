namespace Lannetra.Components.Elster.Transmission
{
    internal class TransmissionResult : ITransmissionResult
    {
        public TransmissionResult(string message, string elsterInfo)
        {
            Message = message;
            ElsterInfo = elsterInfo;
        }

        public virtual bool WasSuccessful => true;

        public string Message { get; }

        public string ElsterInfo { get; }
    }
}
