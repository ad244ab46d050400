namespace Lannetra.Components.Elster.TransmissionInterfaces
{
    /// <summary>
    /// What the configuration tells about the active certificate.
    /// </summary>
    public class CertificateProperties
    {
        public CertificateProperties(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The name shown for the certificate, or null.
        /// </summary>
        public string Name { get; }
    }
}
