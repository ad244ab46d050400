using System.Security;
using Lannetra.Components.Elster.TransmissionInterfaces;

namespace Lannetra.Components.Elster.Transmission.Provider
{
    public abstract class CertificateBase : ICertificate
    {
        protected CertificateBase(string keyStore, CertificateProperties properties, string pin)
        {
            KeyStore = keyStore;
            Properties = properties;
            SetPin(pin);
        }

        public string KeyStore { get; }

        public CertificateProperties Properties { get; }

        public SecureString Pin { get; private set; }

        public bool PinIsValid { get; set; }

        /// <summary>
        /// A new PIN is not known to be valid until it has been checked.
        /// </summary>
        public void SetPin(string pin)
        {
            PinIsValid = false;
            if (pin == null)
            {
                Pin = null;
                return;
            }

            Pin = new SecureString();
            foreach (var c in pin)
            {
                Pin.AppendChar(c);
            }
            Pin.MakeReadOnly();
        }
    }
}
