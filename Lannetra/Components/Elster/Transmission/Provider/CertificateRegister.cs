using System;
using System.Collections.Generic;

namespace Lannetra.Components.Elster.Transmission.Provider
{
    /// <summary>
    /// The security sticks ERiC supports: stick id and the driver (PKCS#11 library) ERiC opens.
    /// </summary>
    public class CertificateRegister
    {
        public static CertificateRegister Create() => new CertificateRegister();

        public IEnumerable<Tuple<string, string>> StickCertificates { get; } = new[]
            {
                Tuple.Create("StarSign", Environment.OSVersion.Platform == PlatformID.Unix ? "libaetpkss.so" : "aetpkss1.dll")
            };
    }
}
