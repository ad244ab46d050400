namespace Lannetra.Components.Elster.Transmission
{
    internal class TransmissionFailure : TransmissionResult, ITransmissionFailure
    {
        public TransmissionFailure(string errorCode, string message) : base(message, string.Empty)
        {
            ErrorCode = errorCode;
        }

        public override bool WasSuccessful => false;

        public string ErrorCode { get; }
    }
}
