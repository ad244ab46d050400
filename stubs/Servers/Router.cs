// Part of the stand-in in Server.cs: the XiServices router (SimpleRequest, BeginSimpleRequest,
// AuthenticatedRequest, BeginAuthenticatedRequest; string in, string out) with the actions the
// clients of 009 send: SendInvoice, Sign and the XiEngine configuration (AlleLio_GetAction,
// AlleLio_GetActionList, AlleLio_SetAction, AlleLio_RemoveAction).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using AlleLio.Cryptography;
using AlleLio.Cryptography.X509;
using AlleLio.Invoice;
using AlleLio.Mail.Smime;
using AlleLio.Processing;
using AlleLio.Processing.Schemas;
using AlleLio.SignService;

using Action = AlleLio.Processing.Schemas.Action;

namespace Servers
{
    public class Router
    {
        public const string Namespace = "http://allelio.com/webservices/";

        private readonly IDictionary<string, Certificate> clients;
        private readonly X509Certificate2 key;
        private readonly Dictionary<string, string> actions = new Dictionary<string, string>();

        public Router(IDictionary<string, Certificate> clients, X509Certificate2 key)
        {
            this.clients = clients;
            this.key = key;
        }

        /// <summary>
        /// Answers one router call. Errors of simple requests become a SOAP fault (the exception
        /// leaves here); errors of authenticated requests are answered as ExceptionXML.
        /// </summary>
        public string Handle(string operation, string request)
        {
            switch (operation)
            {
                case "SimpleRequest":
                case "BeginSimpleRequest":
                {
                    SimpleRequest simple = SimpleRequest.Create(request);
                    return this.Run(simple.Action, simple.Batch, simple.Request, operation == "BeginSimpleRequest", false);
                }
                case "AuthenticatedRequest":
                case "BeginAuthenticatedRequest":
                    try
                    {
                        AuthenticatedRequest authenticated = AuthenticatedRequest.Create(request);
                        this.CheckSignature(authenticated, request);
                        SignedRequest signed = authenticated.SignedRequest;
                        return this.Run(signed.Action, signed.Batch, signed.Request, operation == "BeginAuthenticatedRequest", true);
                    }
                    catch (Exception e)
                    {
                        ExceptionXML fault = new ExceptionXML();
                        fault.ExceptionObject = e;
                        return fault.GetOuterXml();
                    }
                default:
                    throw new InvalidOperationException("Unbekannte Operation: " + operation);
            }
        }

        /// <summary>
        /// The client signs the UTF-8 text from "&lt;SignedRequest" up to "&lt;Signature" with the key of
        /// the certificate stored under SignedRequest.Id; the hash comes from the signature's DigestInfo.
        /// </summary>
        private void CheckSignature(AuthenticatedRequest request, string text)
        {
            Certificate certificate;
            string id = request.SignedRequest == null ? null : request.SignedRequest.Id;
            if (id == null || !this.clients.TryGetValue(id, out certificate))
                throw new UnauthorizedAccessException("Zur ID '" + id + "' ist kein Zertifikat hinterlegt.");
            int start = text.IndexOf("<SignedRequest");
            int end = text.LastIndexOf("<Signature");
            bool valid = false;
            if (start >= 0 && end > start && request.Signature != null)
            {
                Signed signed = new Signed();
                signed.ToBeSigned = new AsnOctetString(Encoding.UTF8.GetBytes(text.Substring(start, end - start)));
                signed.EncryptedHash = new AsnBitString(request.Signature);
                try
                {
                    valid = signed.Verify(certificate);
                }
                catch (Exception)
                {
                    valid = false;
                }
            }
            if (!valid)
                throw new AlleLio.Tix.Exceptions.SignatureException("Die Signatur des Auftrags ist ungültig.");
        }

        private string Run(string action, string batch, string request, bool begin, bool authenticated)
        {
            switch (action)
            {
                case "SendInvoice":
                case "AlleLio_SendInvoice":
                    return this.AcceptInvoice(SendInvoice.Create(request), batch, begin);
                case "Sign":
                case "AlleLio_Sign":
                    return this.Sign(SignRequest.Create(request)).GetOuterXml();
            }
            if (!authenticated && action != null && action.StartsWith("AlleLio_"))
                throw new UnauthorizedAccessException("Die Aktion '" + action + "' gibt es nur als authentifizierten Auftrag.");
            lock (this.actions)
            {
                switch (action)
                {
                    case "AlleLio_GetActionList":
                        ActionNameList list = new ActionNameList();
                        list.ActionNames = this.actions.Keys.OrderBy(n => n).ToArray();
                        return list.GetOuterXml();
                    case "AlleLio_GetAction":
                        string xml;
                        return this.actions.TryGetValue(request, out xml) ? xml : "";
                    case "AlleLio_SetAction":
                        Action a = Action.Create(request);
                        if (string.IsNullOrEmpty(a.Name))
                            throw new ArgumentException("Die Aktion hat keinen Namen.");
                        this.actions[a.Name] = a.GetOuterXml();
                        return "";
                    case "AlleLio_RemoveAction":
                        if (!this.actions.Remove(request))
                            throw new ArgumentException("Die Aktion '" + request + "' gibt es nicht.");
                        return "";
                }
            }
            throw new NotSupportedException("Unbekannte Aktion: " + action);
        }

        private SignResponse Sign(SignRequest request)
        {
            SignResponse response = new SignResponse();
            try
            {
                if (this.key == null || !this.key.HasPrivateKey)
                    throw new InvalidOperationException("Der Signaturdienst hat keinen Schlüssel.");
                if (request.Certificate != null && new X509Certificate2(request.Certificate).Thumbprint != this.key.Thumbprint)
                    throw new InvalidOperationException("Zum angegebenen Zertifikat hat der Signaturdienst keinen Schlüssel.");
                if (request.DataToSign == null)
                    throw new ArgumentException("Es sind keine Daten zu signieren.");
                SignedCms cms = new SignedCms(new System.Security.Cryptography.Pkcs.ContentInfo(request.DataToSign), true);
                cms.ComputeSignature(new CmsSigner(this.key));
                response.Result = cms.Encode();
                response.Log = new string[] { request.SignatureType + "-Signatur von " + this.key.Subject };
            }
            catch (Exception e)
            {
                response.Fault = e.Message;
            }
            return response;
        }

        /// <summary>
        /// Takes the invoice: a job id for Begin and batch requests (the job is not run); otherwise the e-mail is made
        /// (MimePart) and encrypted for the recipient (Emime) as for sending, and the invoice comes
        /// back with the message ("All") or a report in ResponseContent. Nothing is mailed.
        /// </summary>
        private string AcceptInvoice(SendInvoice invoice, string batch, bool begin)
        {
            Guid job = Guid.NewGuid();
            if (begin)
                return job.ToString();
            if (batch != null)
            {
                invoice.ResponseContent = job.ToString();
                return invoice.GetOuterXml();
            }
            MimePart message = Emime.Encrypt(MimePart.Create(SendInvoice.Create(invoice.GetOuterXml())), invoice.EncryptionCertificate);
            if (invoice.RequestedContent == "All")
                invoice.ResponseContent = message.MimePartString;
            else
                invoice.ResponseContent = "Rechnung angenommen: Nachricht " + message.ContentType + ", " + message.MimePartString.Length + " Zeichen.";
            return invoice.GetOuterXml();
        }
    }
}
