namespace Lannetra.Components.Elster.Transmission
{
    /// <summary>
    /// The proxy for sending. User and password are not stored; they are asked for each run.
    /// </summary>
    public class ProxySettings
    {
        public string Host { get; set; }

        public string Port { get; set; }

        public bool ProxyNeedsAuthentification { get; set; }

        public string User { get; set; }

        public string Password { get; set; }
    }
}
