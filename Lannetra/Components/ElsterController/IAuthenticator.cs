using Lannetra.Components.Elster.DataServer;
using Lannetra.Components.Elster.TransmissionInterfaces;

namespace Lannetra.Components.ElsterController
{
    /// <summary>
    /// Certificate selection and PIN handling used by ElsterController.
    /// </summary>
    internal interface IAuthenticator
    {
        ICertificate Certificate { get; }

        /// <summary>
        /// Returns true if a certificate is found and a link can be established with the Krypto device.
        /// </summary>
        bool CanEstablishLink { get; }

        /// <summary>
        /// Returns true if PIN is saved in config.
        /// </summary>
        bool PinIsStored { get; }

        /// <summary>
        /// Returns true if ActiveCertificate is either software certificat or stick and PIN is correct.
        /// </summary>
        bool CorrectPinGiven { get; }

        /// <summary>
        /// Sets the given PIN on the certificate and checks it.
        /// </summary>
        bool PinIsValid(string pin);

        void StorePin(IDataServer dataServer);

        void RemovePin(IDataServer dataServer);

        /// <summary>
        /// True if the PIN is already valid or the user confirmed the PIN dialog.
        /// </summary>
        bool IsAuthentified(IDataServer dataServer);
    }
}
