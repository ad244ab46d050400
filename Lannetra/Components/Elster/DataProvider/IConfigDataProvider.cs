using System;
using System.Collections.Generic;
using Lannetra.Components.Elster.DataServer;
using Lannetra.Components.Elster.TransmissionInterfaces;

namespace Lannetra.Components.Elster.DataProvider
{
    /// <summary>
    /// The ELSTER configuration kept in the data server.
    /// </summary>
    public interface IConfigDataProvider
    {
        CertificateType ActiveCertificateType { get; }

        /// <summary>
        /// The first configured software certificate, or null.
        /// </summary>
        SoftwareCertificateEntry FirstSoftwareCertificate { get; }

        /// <summary>
        /// The id of the configured security stick.
        /// </summary>
        string StickCertificate { get; }

        CertificateProperties GetActiveCertificateProperties();

        bool PinIsStored { get; }

        string Pin { get; set; }

        /// <summary>
        /// The send cases waiting in the outbox.
        /// </summary>
        IEnumerable<Guid> SendCaseGuids { get; }

        /// <summary>
        /// Makes the key store the active ELSTER-Basis certificate.
        /// </summary>
        void SetSoftwareCertificate(string keyStore);

        void Save(IDataServer dataServer);
    }
}
