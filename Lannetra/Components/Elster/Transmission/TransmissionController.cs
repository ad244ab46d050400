using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Lannetra.Components.Elster.DbDeclarations;
using Lannetra.Components.Elster.Transmission.Provider;
using Lannetra.Components.Elster.TransmissionInterfaces;
using Lannetra.Components.ElsterUtilities;
using Lannetra.Components.EricWrapper.NativeBindings;
using Lannetra.Components.EricWrapper.NativeBindings.EricTypes;

namespace Lannetra.Components.Elster.Transmission
{
    /// <summary>
    /// Sends the waiting send cases through ERiC (validate and send) with the given certificate
    /// and writes each result back to its case.
    /// </summary>
    public class TransmissionController
    {
        private readonly ISendCaseRepository _repository;
        private readonly string _dataPath;
        private readonly bool _deliveredByOutbox;
        private List<SendCase> _sendCases = new List<SendCase>();

        public TransmissionController(ISendCaseRepository repository, string dataPath, bool deliveredByOutbox)
        {
            _repository = repository;
            _dataPath = dataPath;
            _deliveredByOutbox = deliveredByOutbox;
        }

        public bool HasSendCases => _sendCases.Count > 0;

        public void LoadSendCases()
        {
            _sendCases = _repository.LoadSendCases(_deliveredByOutbox).ToList();
        }

        /// <summary>
        /// Yields the info of each case before the case is sent; its result is raised through the
        /// info's ResultCallback when the caller asks for the next case (or the end).
        /// </summary>
        public IEnumerable<ITransmissionInfo> Transmit(ICertificate certificate)
        {
            using (var eric = new EricInstance(Path.Combine(_dataPath, "Elster")))
            {
                SetProxy(eric.Bindings, _repository.Proxy);

                foreach (var sendCase in _sendCases)
                {
                    var info = new TransmissionInfo(sendCase.Description);
                    yield return info;

                    var result = Send(eric.Bindings, sendCase, certificate);
                    sendCase.Status = !result.WasSuccessful
                                          ? ElsterDbDeclarations.StatusIDs.Error
                                          : sendCase.TaxType == ElsterDbDeclarations.TaxType.ElsterRequestMaterial
                                              ? ElsterDbDeclarations.StatusIDs.Processing
                                              : ElsterDbDeclarations.StatusIDs.Sent;
                    sendCase.SetResult(result);
                    _repository.Save(sendCase);
                    info.Report(result);
                }
            }
        }

        private static void SetProxy(EricNativeBindings eric, ProxySettings proxy)
        {
            if (proxy == null)
            {
                return;
            }

            eric.EricEinstellungSetzen("http.proxy_host", proxy.Host);
            eric.EricEinstellungSetzen("http.proxy_port", proxy.Port ?? string.Empty);
            eric.EricEinstellungSetzen("http.proxy_username", proxy.User ?? string.Empty);
            eric.EricEinstellungSetzen("http.proxy_password", proxy.Password ?? string.Empty);
        }

        private static ITransmissionResult Send(EricNativeBindings eric, SendCase sendCase, ICertificate certificate)
        {
            var rc = eric.EricGetHandleToCertificate(out var handle, out _, certificate.KeyStore);
            if (rc != EricFehlerCode.ERIC_OK)
            {
                return Failure(eric, rc, string.Empty);
            }

            try
            {
                var crypto = new EricVerschluesselungsParameter
                                 {
                                     ZertifikatHandle = handle,
                                     Pin = StringUtil.SecureStringToString(certificate.Pin)
                                 };
                rc = eric.EricBearbeiteVorgang(sendCase.Data,
                                               sendCase.DatenartVersion,
                                               EricBearbeitung.Validiere | EricBearbeitung.Sende,
                                               null,
                                               crypto,
                                               new EricTransferParameter(),
                                               out var rueckgabeXml,
                                               out var serverantwortXml);
                if (rc != EricFehlerCode.ERIC_OK)
                {
                    return Failure(eric, rc, rueckgabeXml);
                }

                return new TransmissionResult("Übermittelt: " + sendCase.Description, Texts(serverantwortXml, "Hinweis"));
            }
            finally
            {
                eric.EricCloseHandleToCertificate(handle);
            }
        }

        private static ITransmissionResult Failure(EricNativeBindings eric, EricFehlerCode rc, string rueckgabeXml)
        {
            eric.EricHoleFehlerText(rc, out var text);
            var details = Texts(rueckgabeXml, "Text");
            return new TransmissionFailure(((int)rc).ToString(),
                                           string.IsNullOrEmpty(details) ? text : text + "\r\n" + details);
        }

        /// <summary>
        /// The texts of all elements with the local name in an ERiC or server answer, one per line.
        /// </summary>
        private static string Texts(string xml, string localName)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return string.Empty;
            }

            return string.Join("\r\n", XElement.Parse(xml).Descendants().Where(e => e.Name.LocalName == localName).Select(e => e.Value));
        }
    }
}
