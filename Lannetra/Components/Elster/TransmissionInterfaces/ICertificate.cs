using System.Security;

namespace Lannetra.Components.Elster.TransmissionInterfaces
{
    /// <summary>
    /// A certificate for sending: its key store (a file, or the driver of a security stick) and
    /// the PIN given for it.
    /// </summary>
    public interface ICertificate
    {
        string KeyStore { get; }

        /// <summary>
        /// Null as long as no PIN was given.
        /// </summary>
        SecureString Pin { get; }

        /// <summary>
        /// Set by the ERiC provider once it has checked the PIN.
        /// </summary>
        bool PinIsValid { get; set; }

        void SetPin(string pin);
    }
}
