namespace Lannetra.Components.Elster.Transmission
{
    public interface ITransmissionFailure : ITransmissionResult
    {
        /// <summary>
        /// The ERiC error code.
        /// </summary>
        string ErrorCode { get; }
    }
}
