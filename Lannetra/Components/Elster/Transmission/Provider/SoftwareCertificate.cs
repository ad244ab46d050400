using Lannetra.Components.Elster.TransmissionInterfaces;

namespace Lannetra.Components.Elster.Transmission.Provider
{
    /// <summary>
    /// An ELSTER-Basis certificate: a PKCS#12 key store file.
    /// </summary>
    public class SoftwareCertificate : CertificateBase
    {
        public SoftwareCertificate(string keyStore, CertificateProperties properties, string pin)
            : base(keyStore, properties, pin)
        {
        }
    }
}
