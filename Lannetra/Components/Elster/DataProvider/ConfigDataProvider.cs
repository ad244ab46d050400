/*
 * Keeps the Elster configuration row as one XElement loaded by Create. Every getter reads from
 * that element and every setter changes it in memory only, so nothing reaches the data server
 * until Save writes the whole element back. Create also collects the GUIDs of all outbox send
 * cases once, so SendCaseGuids does not follow later changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Lannetra.Components.Elster.DataServer;
using Lannetra.Components.Elster.DbDeclarations;
using Lannetra.Components.Elster.TransmissionInterfaces;

namespace Lannetra.Components.Elster.DataProvider
{
    /// <summary>
    /// The configuration row "Elster" of the table Config: the certificate type, the software
    /// certificates, the stick, the stored PIN and the proxy. Without a configuration the
    /// certificate type is ELSTER-Basis.
    /// </summary>
    public class ConfigDataProvider : IConfigDataProvider
    {
        public const string Table = "Config";
        public const string Key = "Elster";

        private readonly XElement _config;

        private ConfigDataProvider(XElement config, IEnumerable<Guid> sendCaseGuids)
        {
            _config = config;
            SendCaseGuids = sendCaseGuids;
        }

        public static IConfigDataProvider Create(IDataServer dataServer)
        {
            var guids = new List<Guid>();
            foreach (ElsterDbDeclarations.TaxType taxType in Enum.GetValues(typeof(ElsterDbDeclarations.TaxType)))
            {
                dataServer.GetGuidListWithStatusAndTaxType(ElsterDbDeclarations.StatusIDs.Outbox, taxType, string.Empty, out var list, out _);
                // Each tax type yields a comma-separated list, and empty entries are dropped, so
                // two GUIDs separated by ",," keep both. A non-GUID entry makes Guid.Parse throw
                // FormatException.
                guids.AddRange(list.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(Guid.Parse));
            }

            // A missing row starts as an empty ElsterConfig element, so all getters return their
            // defaults.
            return new ConfigDataProvider(dataServer.GetRow(Table, Key) ?? new XElement("ElsterConfig"), guids);
        }

        public CertificateType ActiveCertificateType
        {
            get
            {
                // An absent or empty element gives ElsterBasisZertifikat. Any other text must be
                // an exact CertificateType name, or Enum.Parse throws ArgumentException.
                var type = (string)_config.Element("ActiveCertificateType");
                return string.IsNullOrEmpty(type)
                           ? CertificateType.ElsterBasisZertifikat
                           : (CertificateType)Enum.Parse(typeof(CertificateType), type);
            }
        }

        public SoftwareCertificateEntry FirstSoftwareCertificate
        {
            get
            {
                // Skips entries with empty text and takes the first one left; if none is left, the
                // result is null.
                var first = _config.Elements("SoftwareCertificate").FirstOrDefault(e => !string.IsNullOrEmpty(e.Value));
                return first == null ? null : new SoftwareCertificateEntry(first.Value);
            }
        }

        public string StickCertificate => (string)_config.Element("StickCertificate");

        public CertificateProperties GetActiveCertificateProperties()
        {
            return new CertificateProperties((string)_config.Element("CertificateName"));
        }

        /// <summary>
        /// An empty Pin element still counts as stored; only a missing one does not.
        /// </summary>
        public bool PinIsStored => Pin != null;

        public string Pin
        {
            get { return (string)_config.Element("Pin"); }
            // Setting null removes the Pin element, which makes PinIsStored false.
            set { _config.SetElementValue("Pin", value); }
        }

        public IEnumerable<Guid> SendCaseGuids { get; }

        public void SetSoftwareCertificate(string keyStore)
        {
            // Replaces all software certificates with the one given and makes ELSTER-Basis the
            // active type.
            _config.Elements("SoftwareCertificate").Remove();
            _config.SetElementValue("ActiveCertificateType", CertificateType.ElsterBasisZertifikat.ToString());
            _config.Add(new XElement("SoftwareCertificate", keyStore));
        }

        public void Save(IDataServer dataServer)
        {
            dataServer.SetRow(Table, Key, _config);
        }
    }
}
