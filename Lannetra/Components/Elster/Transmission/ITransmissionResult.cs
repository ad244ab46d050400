namespace Lannetra.Components.Elster.Transmission
{
    public interface ITransmissionResult
    {
        bool WasSuccessful { get; }

        /// <summary>
        /// The text shown for the result.
        /// </summary>
        string Message { get; }

        /// <summary>
        /// Information of the ELSTER server for the user, or empty.
        /// </summary>
        string ElsterInfo { get; }
    }
}
