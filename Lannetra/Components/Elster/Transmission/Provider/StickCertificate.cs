using Lannetra.Components.Elster.TransmissionInterfaces;

namespace Lannetra.Components.Elster.Transmission.Provider
{
    /// <summary>
    /// An ELSTER-Spezial certificate on a security stick, reached through the stick's driver.
    /// </summary>
    public class StickCertificate : CertificateBase
    {
        public StickCertificate(string id, string driver, CertificateProperties properties, string pin)
            : base(driver, properties, pin)
        {
            Id = id;
        }

        public string Id { get; }

        public string Name => Properties?.Name ?? Id;
    }
}
