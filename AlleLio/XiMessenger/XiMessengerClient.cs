#region Using

using System;

using AlleLio.Cryptography;
using AlleLio.Invoice;
using AlleLio.Processing;

#endregion

namespace AlleLio.XiMessenger
{
    /// <summary>
    /// Interface, um eine Kommunikation mit einem XiServiceBase-Service zu erlauben.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("1a5c06e7-a2f3-467f-af50-790421b2a0b7")] 
    public interface IXiMessengerClient : IXiServicesClient
    {
        /// <summary>
        /// Synchrones Senden einer Rechnung (XML) erzeugt nach Senden des XMLs ein XFF-Dokument (PDF) und versendet dieses. Gibt eine XML-Rückmeldung mit evtl. Fehlermeldung zurück.
        /// Deprecated: Bitte nur noch SendInvoice Funktionen benutzen!
        /// </summary>
        /// <param name="url">Url des Dienstes.</param>
        /// <param name="emailFileName">E-Mail im Email-Schema.</param>
        /// <param name="invoiceFileName">Rechnung im Invoice- oder EdifactInvoice-Schema.</param>
        /// <param name="pdfFileName">PDF-Datei der Rechnung.</param>
        /// <param name="encryptionCertificateFileName">Zertifikat des Rechnungsempfängers.</param>
        /// <param name="signatureCertificate">Zertifikat der Authentifizierung.</param>
        /// <param name="requestedContent">Die angeforderte Rückgabe: "All" oder "Report".</param>
        /// <returns>SendInvoiceMessage im SendInvoice-Schema oder im Report-Schema.</returns>
        String Send(string url, string emailFileName, string invoiceFileName, string pdfFileName, string encryptionCertificateFileName, String signatureCertificate, string requestedContent);

        /// <summary>
        /// Synchrones Senden einer Rechnung (XML) erzeugt nach Senden des XMLs ein XFF-Dokument (PDF) und versendet dieses. Gibt eine XML-Rückmeldung mit evtl. Fehlermeldung zurück.
        /// Deprecated: Bitte nur noch SendInvoice Funktionen benutzen!
        /// </summary>
        /// <param name="serviceUrl">Url des XiMessenger-Dienstes.</param>
        /// <param name="request">Die Rechnungsanforderung.</param>
        /// <returns>Rückmeldung des Dienstes.</returns>
        AlleLio.Invoice.SendInvoice SendInvoice(string serviceUrl, AlleLio.Invoice.SendInvoice request);

        /// <summary>
        /// Synchrones Senden einer Rechnung (XML) erzeugt nach Senden des XMLs ein XFF-Dokument (PDF) und versendet dieses. Gibt eine XML-Rückmeldung mit evtl. Fehlermeldung zurück.
        /// Deprecated: Bitte nur noch SendInvoice Funktionen benutzen!
        /// </summary>
        /// <param name="serviceUrl">Url des XiMessenger-Dienstes.</param>
        /// <param name="request">Die Rechnungsanforderung.</param>
        /// <param name="batchGuid">Identifikation des Batches.</param>
        /// <returns>Der neue Batch.</returns>
        Guid SendInvoiceInBatch(string serviceUrl, AlleLio.Invoice.SendInvoice request, Guid batchGuid);

        /// <summary>
        /// Synchrones Senden einer Rechnung (XML) erzeugt nach Senden des XMLs ein XFF-Dokument (PDF) und versendet dieses. Gibt eine XML-Rückmeldung mit evtl. Fehlermeldung zurück.
        /// Deprecated: Bitte nur noch SendInvoice Funktionen benutzen!
        /// </summary>
        /// <param name="serviceUrl">Url des XiMessenger-Dienstes.</param>
        /// <param name="request">Die Rechnungsanforderung.</param>
        /// <returns>Rückmeldung des Dienstes.</returns>
        AlleLio.Invoice.SendInvoice AuthenticatedSendInvoice(string serviceUrl, AlleLio.Invoice.SendInvoice request);

        /// <summary>
        /// Synchrones Senden einer Rechnung (XML) erzeugt nach Senden des XMLs ein XFF-Dokument (PDF) und versendet dieses. Gibt eine XML-Rückmeldung mit evtl. Fehlermeldung zurück.
        /// Deprecated: Bitte nur noch SendInvoice Funktionen benutzen!
        /// </summary>
        /// <param name="serviceUrl">Url des XiMessenger-Dienstes.</param>
        /// <param name="request">Die Rechnungsanforderung.</param>
        /// <param name="batchGuid">Identifikation des Batches.</param>
        /// <returns>Der neue Batch.</returns>
        Guid AuthenticatedSendInvoiceInBatch(string serviceUrl, AlleLio.Invoice.SendInvoice request, Guid batchGuid);

        /// <summary>
        /// Liest oder setzt die Aktion, die beim Aufruf der altenBenutzerschnittstelle benutzt wird: "SendInvoice" ist die Standardwert.
        /// </summary>
        string DefaultAction
        {
            // Callers may change this at any time. It takes effect on the next invoice call.
            get;
            set;
        }
    }

    /// <summary>
    /// Zugriff auf das XiMessenger-Dienst. 
    /// </summary>
    /// <remarks>
    /// Zugriff auf das XiMessenger-Dienst an einer Adresse <see cref="XiServicesClient.ServiceUrl"/>.
    /// </remarks>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.GuidAttribute("113c74cf-9873-4631-8f08-4f518e902039")] 
    public class XiMessengerClient : XiServicesClient, IXiMessengerClient, IDisposable
    {
        #region Private

        private Restriction i_Restriction       = null;

        /// <summary>
        /// Authenticated invoice calls prefix this with "AlleLio_", so by default they send
        /// "AlleLio_SendInvoice". Simple calls send "SendInvoice" unchanged.
        /// </summary>
        private string      i_DefaultAction     = "SendInvoice";


        #endregion

        #region IDisposable-Schnittstelle

        /// <summary>
        /// Dispose die Ressourcen XiServices.Client.XiMessengerClient verwendet.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region Ctor

        /// <summary>
        /// Initialisiert die Instanz der Klasse XiServices.Client.XiMessengerClient.
        /// </summary>
        public XiMessengerClient()
            : base()
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Richtet die Einschränkung als Restriction Collection ein.
        /// Die Einschränkung wird benützt um eine der Rechnung Inhalte festzustellen.
        /// </summary>
        public Restriction Restriction
        {
            get
            {
                return this.i_Restriction;
            }
            set
            {
                this.i_Restriction = value;
            }
        }

        #endregion


        /// <summary>
        /// Startet eine authentifizierte Rechnung Aufgabe.
        /// </summary>
        /// <param name="serviceUrl">XiMessenger-Url.</param>
        /// <param name="request">Die Rechnungsanforderung.</param>
        /// <param name="jobGuid">Die Identifikation der Aufgabe.</param>
        /// <returns>Die Rechnungsrückmeldung.</returns>
        /// <remarks>
        /// Der Rückgabewert hat Wert Null, wenn <paramref name="jobGuid"/> eine gültige Identifikation ist. 
        /// </remarks>
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        public AlleLio.Invoice.SendInvoice BeginAuthenticatedSendInvoice(string serviceUrl, AlleLio.Invoice.SendInvoice request, out Guid jobGuid)
        {
            // The request is checked before any network call, so a null request never reaches the
            // service.
            if (request == null)
                throw new ArgumentNullException("request");

            // jobGuid is preset so it stays Guid.Empty whenever the response is not a job id.
            jobGuid = Guid.Empty;

            // Only the stored credentials are checked here; serviceUrl is taken as given.
            string r = this.BeginAuthenticatedRequest(serviceUrl, "AlleLio_" + i_DefaultAction, request.GetOuterXml());

            try
            {
                try
                {
                    // A response that parses as a Guid is a job id, and null is returned.
                    // Otherwise the response is parsed as SendInvoice XML. If both fail, an
                    // ApplicationException carries the raw response as its message.
                    jobGuid = new Guid(r);
                    return null;
                }
                catch
                {
                    return AlleLio.Invoice.SendInvoice.Create(r);
                }
            }
            catch (Exception e)
            {
                throw new ApplicationException(r, e);
            }
        }

        /// <summary>
        /// Startet eine authentifizierte Rechnung Aufgabe in einem Batch.
        /// </summary>
        /// <param name="serviceUrl">XiMessenger-Url.</param>
        /// <param name="request">Die Rechnungsanforderung.</param>
        /// <returns>Die Rechnungsrückmeldung.</returns>
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        public AlleLio.Invoice.SendInvoice AuthenticatedSendInvoice(string serviceUrl, AlleLio.Invoice.SendInvoice request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            // Unlike the Begin variant, this result is always parsed as SendInvoice XML and never
            // as a job id.
            string r = this.SendAuthenticatedRequest(serviceUrl, "AlleLio_" + i_DefaultAction, request.GetOuterXml());

            try
            {
                return AlleLio.Invoice.SendInvoice.Create(r);
            }
            catch (Exception e)
            {
                throw new ApplicationException(r, e);
            }
        }

        /// <summary>
        /// Sendet einen Rechnung an <paramref name="serviceUrl"/>.
        /// </summary>
        /// <param name="serviceUrl">XiMessenger-Url.</param>
        /// <param name="request">Die Rechnungsanforderung.</param>
        /// <param name="batchGuid">Die Identifikation des Batches.</param>
        /// <returns>Die neue Batch; oder ApplicationException bei Misserfolg.</returns>
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        public Guid AuthenticatedSendInvoiceInBatch(string serviceUrl, AlleLio.Invoice.SendInvoice request, Guid batchGuid)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            string r = this.SendAuthenticatedRequest(serviceUrl, "AlleLio_" + i_DefaultAction, request.GetOuterXml(), batchGuid);

            try
            {
                // A batch response must carry the job id in ResponseContent. If it is missing or
                // not a Guid, the error is rethrown wrapped, with the raw response as its message.
                AlleLio.Invoice.SendInvoice req = AlleLio.Invoice.SendInvoice.Create(r);
                if (req.ResponseContent != null)
                    return new Guid(req.ResponseContent);
                throw new ApplicationException("Die Antwort enthielt keine JobGuid.");
            }
            catch (Exception e)
            {
                throw new ApplicationException(r, e);
            }
        }

        /// <summary>
        /// Liest oder setzt die Aktion, die beim Aufruf der altenBenutzerschnittstelle benutzt wird: "SendInvoice" ist der Standardwert.
        /// </summary>
        public string DefaultAction
        {
            get
            {
                return this.i_DefaultAction;
            }
            set
            {
                // Null and empty values both throw ArgumentNullException, so the prefixed action
                // name can never be just "AlleLio_".
                if ((value == null) || (value == String.Empty))
                    throw new ArgumentNullException();

                this.i_DefaultAction = value;
            }
        }


        /// <summary>
        /// Startet eine Rechnung Aufgabe.
        /// </summary>
        /// <param name="serviceUrl">XiMessenger-Url.</param>
        /// <param name="request">Die Rechnungsanforderung.</param>
        /// <param name="jobGuid">Die Identifikation der Aufgabe.</param>
        /// <returns>Die Rechnungsrückmeldung.</returns>
        /// <remarks>
        /// Der Rückgabewert hat Wert Null, wenn <paramref name="jobGuid"/> eine gültige Identifikation ist. 
        /// </remarks>
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        public AlleLio.Invoice.SendInvoice BeginSendInvoice(string serviceUrl, AlleLio.Invoice.SendInvoice request, out Guid jobGuid)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            jobGuid = Guid.Empty;

            // Simple requests use DefaultAction without the "AlleLio_" prefix.
            string r = this.BeginSimpleRequest(serviceUrl, this.i_DefaultAction, request.GetOuterXml());

            try
            {
                try
                {
                    // As in the authenticated variant, a Guid response means a started job, and
                    // any other text is parsed as SendInvoice XML.
                    jobGuid = new Guid(r);
                    return null;
                }
                catch
                {
                    return AlleLio.Invoice.SendInvoice.Create(r);
                }
            }
            catch (Exception e)
            {
                throw new ApplicationException(r, e);
            }
        }

        /// <summary>
        /// Sendet einen Rechnung an <paramref name="serviceUrl"/>.
        /// </summary>
        /// <param name="serviceUrl">XiMessenger-Url.</param>
        /// <param name="request">Die Rechnungsanforderung.</param>
        /// <returns>Die Rechnungsrückmeldung; oder ApplicationException bei Misserfolg.</returns>
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        public AlleLio.Invoice.SendInvoice SendInvoice(string serviceUrl, AlleLio.Invoice.SendInvoice request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            string r = this.SendSimpleRequest(serviceUrl, this.i_DefaultAction, request.GetOuterXml());

            try
            {
                return AlleLio.Invoice.SendInvoice.Create(r);
            }
            catch (Exception e)
            {
                throw new ApplicationException(r, e);
            }
        }

        /// <summary>
        /// Sendet einen Rechnung in einem Batch an <paramref name="serviceUrl"/>.
        /// </summary>
        /// <param name="serviceUrl">XiMessenger-Url.</param>
        /// <param name="request">Die Rechnungsanforderung.</param>
        /// <param name="batchGuid">Die Identifikation des Batches.</param>
        /// <returns>Die neue Batch; oder ApplicationException bei Misserfolg.</returns>
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        public Guid SendInvoiceInBatch(string serviceUrl, AlleLio.Invoice.SendInvoice request, Guid batchGuid)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            // The batch Guid is boxed into the batch parameter. The job id is read from
            // ResponseContent as in the authenticated variant.
            string r = this.SendSimpleRequest(serviceUrl, this.i_DefaultAction, request.GetOuterXml(), batchGuid);

            try
            {
                AlleLio.Invoice.SendInvoice req = AlleLio.Invoice.SendInvoice.Create(r);
                if (req.ResponseContent != null)
                    return new Guid(req.ResponseContent);
                throw new ApplicationException("Die Antwort enthielt keine JobGuid.");
            }
            catch (Exception e)
            {
                throw new ApplicationException(r, e);
            }
        }



        #region Kompatibilitäts-Wrapper

        #region Send / BeginSend
        /// <summary>
        /// Synchrones Senden einer Rechnung (XML) erzeugt nach Senden des XMLs ein XFF-Dokument (PDF) und versendet dieses. Gibt eine XML-Rückmeldung mit evtl. Fehlermeldung zurück.
        /// </summary>
        /// <param name="url">Url des Dienstes.</param>
        /// <param name="emailFileName">E-Mail im Email-Schema.</param>
        /// <param name="invoiceFileName">Rechnung im Invoice- oder EdifactInvoice-Schema.</param>
        /// <param name="pdfFileName">PDF-Datei der Rechnung.</param>
        /// <param name="encryptionCert">Zertifikat des Rechnungsempfängers.</param>
        /// <param name="signatureCert">Zertifikat der Authentifizierung.</param>
        /// <param name="requestedContent">Die angeforderte Rückgabe: "All", "Bl" oder "Report".</param>
        /// <returns>SendInvoiceMessage im SendInvoice-Schema oder im Report-Schema.</returns>
        public String BeginSend(string url, string emailFileName, string invoiceFileName, string pdfFileName, string encryptionCert, string signatureCert, string requestedContent)
        {
            // The flags are async=true and authenticated=false. The result is either job id text
            // or XML.
            return this.Send(url, emailFileName, invoiceFileName, pdfFileName, encryptionCert, signatureCert, requestedContent, true, false);
        }

        /// <summary>
        /// Synchrones Senden einer Rechnung (XML) nach Senden des XMLs als XFF-Dokument (PDF).
        /// </summary>
        /// <param name="url">Url des Dienstes.</param>
        /// <param name="emailFileName">E-Mail im Email-Schema.</param>
        /// <param name="invoiceFileName">Rechnung im Invoice- oder EdifactInvoice-Schema.</param>
        /// <param name="pdfFileName">PDF-Datei der Rechnung.</param>
        /// <param name="encryptionCert">Zertifikat des Rechnungsempfängers.</param>
        /// <param name="signatureCert">Zertifikat der Authentifizierung.</param>
        /// <param name="requestedContent">Die angeforderte Rückgabe: "All", "Bl" oder "Report".</param>
        /// <returns>SendInvoiceMessage im SendInvoice-Schema oder im Report-Schema.</returns>
        public String Send(string url, string emailFileName, string invoiceFileName, string pdfFileName, string encryptionCert, string signatureCert, string requestedContent)
        {
            return this.Send(url, emailFileName, invoiceFileName, pdfFileName, encryptionCert, signatureCert, requestedContent, false, false);
        }

        /// <summary>
        /// Sendet einen Rechnung an <paramref name="url"/>.
        /// </summary>
        /// <param name="url">Url des Dienstes.</param>
        /// <param name="emailFileName">E-Mail im Email-Schema.</param>
        /// <param name="invoiceFileName">Rechnung im Invoice-Schema.</param>
        /// <param name="pdfFileName">PDF-Datei der Rechnung.</param>
        /// <param name="encryptionCert">Zertifikat des Rechnungsempfängers.</param>
        /// <param name="signatureCert">Zertifikat der Authentifizierung.</param>
        /// <param name="requestedContent">Die angeforderte Rückgabe: "All", "Bl" oder "Report".</param>
        /// <returns>SendInvoiceMessage im SendInvoice-Schema oder im Report-Schema.</returns>
        public String AuthenticatedSend(string url, string emailFileName, string invoiceFileName, string pdfFileName, string encryptionCert, string signatureCert, string requestedContent)
        {
            return this.Send(url, emailFileName, invoiceFileName, pdfFileName, encryptionCert, signatureCert, requestedContent, false, true);
        }

        /// <summary>
        /// Startet eine authentifizierte Rechnung-Aufgabe.
        /// </summary>
        /// <param name="url">Url des Dienstes.</param>
        /// <param name="emailFileName">E-Mail im Email-Schema.</param>
        /// <param name="invoiceFileName">Rechnung im Invoice-Schema.</param>
        /// <param name="pdfFileName">PDF-Datei der Rechnung.</param>
        /// <param name="encryptionCert">Zertifikat des Rechnungsempfängers.</param>
        /// <param name="signatureCert">Zertifikat der Authentifizierung.</param>
        /// <param name="requestedContent">Die angeforderte Rückgabe: "All", "Bl" oder "Report".</param>
        /// <returns>SendInvoiceMessage im SendInvoice-Schema oder im Report-Schema.</returns>
        public String BeginAuthenticatedSend(string url, string emailFileName, string invoiceFileName, string pdfFileName, string encryptionCert, string signatureCert, string requestedContent)
        {
            return this.Send(url, emailFileName, invoiceFileName, pdfFileName, encryptionCert, signatureCert, requestedContent, true, true);
        }

        /// <summary>
        /// Senden einer Rechnung (XML) erzeugt nach Senden des XMLs ein XFF-Dokument (PDF) und versendet dieses. Gibt eine XML-Rückmeldung mit evtl. Fehlermeldung zurück.
        /// </summary>
        /// <param name="url">Url des Dienstes.</param>
        /// <param name="emailFileName">E-Mail im Email-Schema.</param>
        /// <param name="invoiceFileName">Rechnung im Invoice- oder EdifactInvoice-Schema.</param>
        /// <param name="pdfFileName">PDF-Datei der Rechnung.</param>
        /// <param name="encryptionCert">Zertifikat des Rechnungsempfängers.</param>
        /// <param name="signatureCert">Zertifikat der Authentifizierung.</param>
        /// <param name="requestedContent">Die angeforderte Rückgabe: "All" oder "Report".</param>
        /// <param name="async">
        /// `true` wenn asynchroner Modus; ansonsten `false`.
        /// </param>
        /// <param name="authenticated">
        /// `true` wenn Authentifizierung; ansonsten `false`.
        /// </param>
        /// <returns>SendInvoiceMessage im SendInvoice-Schema oder im Report-Schema.</returns>
        private String Send(string url, string emailFileName, string invoiceFileName, string pdfFileName, string encryptionCert, string signatureCert, string requestedContent, bool async, bool authenticated)
        {
            AlleLio.Invoice.SendInvoice r;

            try
            {
                // The request is built from the files inside the try, so a missing or invalid file
                // becomes fault XML rather than an exception.
                AlleLio.Invoice.SendInvoice request = AlleLio.Invoice.SendInvoice.Create(emailFileName, invoiceFileName, pdfFileName, encryptionCert, signatureCert, requestedContent);

                // A null url does not escape as an exception. It is thrown and then caught below
                // as fault XML.
                if (url != null)
                {
                    Guid jobGuid = Guid.Empty;
                    if (async)
                    {
                        if (authenticated)
                            r = this.BeginAuthenticatedSendInvoice(url, request, out jobGuid);
                        else
                            r = this.BeginSendInvoice(url, request, out jobGuid);

                        // A null r means a job was started, so the caller gets the Guid text
                        // instead of XML.
                        if (r == null)
                            return jobGuid.ToString();
                    }
                    else
                    {
                        if (authenticated)
                            r = this.AuthenticatedSendInvoice(url, request);
                        else
                            r = this.SendInvoice(url, request);
                    }

                    return r.GetOuterXml();
                }

                throw new ArgumentNullException("url");
            }
            catch (Exception e)
            {
                // Every failure, including argument errors, is returned as SendInvoiceResponse XML
                // with Fault set. This method never throws.
                return SendInvoiceResponseFault(EventLogger.GetErrorMessage(e));
            }
        }
        #endregion

        #region SendInvoiceResponseFault
        /// <summary>
        /// Konstruiert ein SendInvoiceMessage im Invoice-Schema für einen Fehler. 
        /// </summary>
        /// <param name="message">Der Text der Meldung</param>
        private static String SendInvoiceResponseFault(String message)
        {
            return SendInvoiceResponseFault(message, null);
        }

        /// <summary>
        /// Konstruiert ein SendInvoiceMessage im Invoice-Schema für einen Fehler. 
        /// </summary>
        /// <param name="message">Der Text der Meldung</param>
        /// <param name="log">Das Protokoll der Meldungen</param>
        private static String SendInvoiceResponseFault(String message, String[] log)
        {
            // The fault XML has the SendInvoiceResponse shape, so callers must handle both this
            // and SendInvoice XML.
            AlleLio.Invoice.SendInvoiceResponse si = new AlleLio.Invoice.SendInvoiceResponse();
            si.Fault    = message;
            si.Log      = log;

            return si.GetOuterXml();
        }
        #endregion

        #endregion
    }
}
