#region Using

using System;
using System.Diagnostics;

using AlleLio.Cryptography;
using AlleLio.Processing;
using AlleLio.Processing.Configs;

#endregion

namespace AlleLio.XiMessenger
{
    /// <summary>
    /// Zentrale Dienste.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.Guid("1f18f8f7-bf55-401c-bd01-25e03388c4e6")] 
    public class XiServicesClient : IXiServicesClient
    {
        #region Privat

        /// <summary>
        /// These three fields back the call overloads that take no url or credentials. Each
        /// overload re-checks them on every call rather than once at setup.
        /// </summary>
        private string          i_AuthenticationId;
        private string          i_ServiceUrl;
        private Certificate     i_AuthenticationCert;

        /// <summary>
        /// This is in milliseconds: 100000 is 100 seconds. Only the synchronous authenticated send
        /// copies it into its filter config; the Begin paths do not.
        /// </summary>
        private int timeout = 100000;

        #endregion

        #region Ctor

        /// <summary>
        /// Initialisiert die Instanz der Klasse <see cref="XiServicesClient"/>.
        /// </summary>
        public XiServicesClient()
        {
        }

        /// <summary>
        /// Initialisiert die Instanz der Klasse <see cref="XiServicesClient"/>.
        /// </summary>
        /// <param name="serviceUrl">XiMessenger-Url.</param>
        public XiServicesClient(String serviceUrl)
        {
            // The URL is stored without checks. An empty value is only caught when a url-less
            // overload runs CheckServiceUrl.
            this.i_ServiceUrl = serviceUrl;
        }

        #endregion

        #region Properties

        /// <summary>
        /// XiMessenger-Url.
        /// </summary>
        public string ServiceUrl
        {
            get
            {
                return this.i_ServiceUrl;
            }
            set
            {
                this.i_ServiceUrl = value;
            }
        }

        /// <summary>
        /// Authentifikationsid.
        /// </summary>
        public string AuthenticationId
        {
            get
            {
                return this.i_AuthenticationId;
            }
            set
            {
                this.i_AuthenticationId = value;
            }
        }

        /// <summary>
        /// Authentifikationszertifikat.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        public Certificate AuthenticationCertificate
        {
            get
            {
                return this.i_AuthenticationCert;
            }
            set
            {
                this.i_AuthenticationCert = value;
            }
        }

        #endregion

        #region Funktionen

        /// <summary>
        /// Setzt die Authentifizierungsinformation des Dienstes vom Aufrufer.
        /// </summary>
        /// <param name="id">Authentifikationsid (Index des Zertifikates).</param>
        /// <param name="certificateFileName">Dateiname des Zertifikates.</param>
        /// <remarks>
        /// Für die Authentifizierung muss das public Key des Zertifikates beim <see cref="AlleLio.Messenger.XiMessenger.ClientPublicKeyCollection"/> hinterlegt sein.
        /// </remarks>
        public void SetAuthenticationInfo(string id, String certificateFileName)
        {
            i_AuthenticationId = id;
            // The certificate file is loaded here, so file errors surface now and not at send
            // time. The id is assigned first, so if loading throws, the new id stays paired with
            // the previous certificate.
            i_AuthenticationCert = new Certificate(certificateFileName);
        }

        /// <summary>
        /// Setzt die Service Url, Authentifizierung des Dienstes vom Aufrufer.
        /// </summary>
        /// <param name="url">XiMessenger-Url.</param>
        /// <param name="id">Authentifikationsid (Index des Zertifikates).</param>
        /// <param name="certificate">Zertifikat.</param>
        /// <remarks>
        /// Für die Authentifizierung muss das public Key des Zertifikates beim <see cref="AlleLio.Messenger.XiMessenger.ClientPublicKeyCollection"/> hinterlegt sein.
        /// </remarks>
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        public void SetServiceInfo(string url, string id, Certificate certificate)
        {
            // No check happens here. Null values pass through and are rejected only by the Check
            // functions when a call is made.
            this.ServiceUrl = url;
            this.AuthenticationId = id;
            this.AuthenticationCertificate = certificate;
        }


        /// <summary>
        /// Lädt die Authentifizierungsinformation des Dienstes vom Aufrufer.
        /// </summary>
        public void LoadAuthenticationInfo()
        {
            // The path is joined with a literal backslash, so it assumes a Windows path layout.
            string path = AppManager.GetCustomAllUsersApplicationDataPath("AlleLio", "Pdf Faktura");
            LoadAuthenticationInfo(path + @"\app.config");
        }

        /// <summary>
        /// Lädt die Authentifizierungsinformation des Dienstes vom Aufrufer.
        /// </summary>
        /// <param name="fileName">Schemadatei mit der Authentifizierungsinformation.</param>
        public void LoadAuthenticationInfo(string fileName)
        {
            throw new ApplicationException("Die Konfigurationsdatei enthält keine gültige Authentifikationsinformation.");
        }

        #endregion

        #region Prüfungsfunktionen

        /// <summary>
        /// Serve Url Prüfungsfunktion.
        /// </summary>
        protected void CheckServiceUrl()
        {
            // Null and empty are both rejected. A whitespace-only URL passes this check.
            if ((this.i_ServiceUrl == null) || (this.i_ServiceUrl.Length == 0))
            {
                throw new ApplicationException("Die Service URL ist nicht festgelegt worden. Setzen Sie die Eigenschaft ServiceUrl!");
            }
        }

        /// <summary>
        /// Authentification Prüfungsfunktion.
        /// </summary>
        protected void CheckAuthenticationInfo()
        {
            // The id is checked before the certificate, so when both are missing the error names
            // the id.
            if ((this.i_AuthenticationId == null) || (this.i_AuthenticationId.Length == 0))
            {
                throw new ApplicationException("Die ID zur Authentifizierung ist nicht festgelegt worden. Verwenden Sie SetServiceInfo(..)!");
            }
            if (this.i_AuthenticationCert == null)
            {
                throw new ApplicationException("Das Zertifikat zur Authentifizierung ist nicht festgelegt worden. Verwenden Sie SetServiceInfo(..)!");
            }
        }

        /// <summary>
        /// Service Url und Authentification Prüfungsfunktion.
        /// </summary>
        protected void CheckServiceInfo()
        {
            // The URL is checked first, so a missing URL is reported before missing credentials.
            CheckServiceUrl();
            CheckAuthenticationInfo();
        }

        #endregion

        #region Message anfordern

        /// <summary>
        /// Mit Hilfe dieser Eigenschaft kann man die Request Timeout einstellen.
        /// </summary>
        public int Timeout
        {
            get
            {
                return timeout;
            }
            set
            {
                // No range check is done. The value is handed unchanged to the filter config as
                // milliseconds.
                timeout = value;
            }
        }

        #endregion

        #region SimpleRequest

        /// <summary>
        /// Startet eine einfache Aufgabe.
        /// </summary>
        /// <param name="action">Aktionsname.</param>
        /// <param name="request">Parameter der Aktion.</param>
        /// <returns>Antwort.</returns>
        public string BeginSimpleRequest(string action, string request)
        {
            // This check is needed here because the four-argument overload it calls does not check
            // the URL.
            this.CheckServiceUrl();
            // A null batch means the request is not part of a batch.
            return this.BeginSimpleRequest(this.ServiceUrl, action, request, null);
        }

        /// <summary>
        /// Startet eine einfache Aufgabe in einem Batchprozess.
        /// </summary>
        /// <param name="action">Aktionsname.</param>
        /// <param name="request">Parameter der Aktion.</param>
        /// <param name="batchGuid">Identifikation des Batches.</param>
        /// <returns>Antwort.</returns>
        public string BeginSimpleRequest(string action, string request, Guid batchGuid)
        {
            this.CheckServiceUrl();
            // The Guid is boxed into the object batch parameter, so the filter receives a Guid,
            // not a batch manager.
            return this.BeginSimpleRequest(this.ServiceUrl, action, request, batchGuid);
        }

        /// <summary>
        /// Sendet eine einfache Aufgabe an den Dienst.
        /// </summary>
        /// <param name="action">Aktionsname.</param>
        /// <param name="request">Ausgangsdatei.</param>
        /// <returns>Antwort.</returns>
        public string SendSimpleRequest(string action, string request)
        {
            this.CheckServiceUrl();
            return this.SendSimpleRequest(this.ServiceUrl, action, request);
        }

        /// <summary>
        /// Sendet eine einfache Aufgabe in einem Batchprozess an den Dienst.
        /// </summary>
        /// <param name="action">Aktionsname.</param>
        /// <param name="request">Ausgangsdatei.</param>
        /// <param name="batchGuid">Identifikation des Batches.</param>
        /// <returns>Antwort.</returns>
        public string SendSimpleRequest(string action, string request, Guid batchGuid)
        {
            this.CheckServiceUrl();
            return this.SendSimpleRequest(this.ServiceUrl, action, request, batchGuid);
        }

        /// <summary>
        /// Startet eine einfache Aufgabe.
        /// </summary>
        /// <param name="url">Url des Dienstes.</param>
        /// <param name="action">Aktionsname.</param>
        /// <param name="request">Parameter der Aktion.</param>
        /// <returns>Batchmanager oder eine Ausgangsdatei.</returns>
        public string BeginSimpleRequest(string url, string action, string request)
        {
            // This forwards with a null batch. The URL is passed through unchecked.
            return BeginSimpleRequest(url, action, request, null);
        }

        /// <summary>
        /// Sendet eine einfache Aufgabe an den Dienst.
        /// </summary>
        /// <param name="url">Url des Dienstes.</param>
        /// <param name="action">Aktionsname.</param>
        /// <param name="request">Ausgangsdatei.</param>
        /// <returns>Eingangsdatei.</returns>
        public String SendSimpleRequest(string url, string action, string request)
        {
            // This forwards with a null batch. The URL is passed through unchecked.
            return SendSimpleRequest(url, action, request, null);
        }

        /// <summary>
        /// Startet eine einfache Aufgabe.
        /// </summary>
        /// <param name="url">Url des Dienstes.</param>
        /// <param name="action">Aktionsname.</param>
        /// <param name="request">Parameter der Aktion.</param>
        /// <param name="batch">Der aktuelle Batchmanager oder Null.</param>
        /// <returns>Batchmanager oder eine Ausgangsdatei.</returns>
        public String BeginSimpleRequest(string url, string action, string request, object batch)
        {
            // A new config and filter are created on every call, so no filter state is shared
            // between requests.
            BeginSimpleRequestFilterConfig config = new BeginSimpleRequestFilterConfig();
            // The as cast yields null if the config builds another filter type, and Process then
            // throws NullReferenceException.
            BeginSimpleRequestFilter f = config.CreateFilter() as BeginSimpleRequestFilter;

            return f.Process(url, action, request, batch);
        }

        /// <summary>
        /// Sendet eine einfache Aufgabe an den Dienst.
        /// </summary>
        /// <param name="url">Url des Dienstes.</param>
        /// <param name="action">Aktionsname.</param>
        /// <param name="request">Ausgangsdatei.</param>
        /// <param name="batch">Der aktuelle Batchmanager oder Null.</param>
        /// <returns>Eingangsdatei.</returns>
        public String SendSimpleRequest(string url, string action, string request, object batch)
        {
            // A fresh filter is created per call. The Timeout property is not applied on this
            // unauthenticated path.
            RouteAsSimpleRequestFilterConfig config = new RouteAsSimpleRequestFilterConfig();
            RouteAsSimpleRequestFilter f = config.CreateFilter() as RouteAsSimpleRequestFilter;

            return f.Process(url, action, request, batch);
        }

        /// <summary>
        /// Sendet eine einfache Aufgabe für ein Konto an den Dienst.
        /// </summary>
        /// <param name="url">Url des Dienstes.</param>
        /// <param name="action">Aktionsname.</param>
        /// <param name="request">Ausgangsdatei.</param>
        /// <param name="batch">Der aktuelle Batchmanager oder Null.</param>
        /// <param name="accountID">Identifikation des Kontos.</param>
        /// <returns>Eingangsdatei.</returns>
        public String SendSimpleRequest(string url, string action, string request, object batch, string accountID)
        {
            RouteAsSimpleRequestFilterConfig config = new RouteAsSimpleRequestFilterConfig();
            RouteAsSimpleRequestFilter f = config.CreateFilter() as RouteAsSimpleRequestFilter;

            // Only this overload passes an account id on to the filter.
            return f.Process(url, action, request, batch, accountID);
        }

        #endregion

        #region AuthenticatedRequest

        /// <summary>
        /// Startet eine authentifizierte Aufgabe.
        /// </summary>
        /// <param name="action">Aktionsname.</param>
        /// <param name="request">Parameter der Aktion.</param>
        /// <returns>Antwort.</returns>
        public String BeginAuthenticatedRequest(string action, string request)
        {
            // Both the URL and the credentials must be set, because the stored values are used for
            // all three.
            this.CheckServiceInfo();
            return this.BeginAuthenticatedRequest(this.ServiceUrl, this.AuthenticationId, this.AuthenticationCertificate, action, request);
        }

        /// <summary>
        /// Startet eine authentifizierte Aufgabe im Batchprozess.
        /// </summary>
        /// <param name="action">Aktionsname.</param>
        /// <param name="request">Parameter der Aktion.</param>
        /// <param name="batchGuid">Identifikation des Batches.</param>
        /// <returns>Antwort.</returns>
        public String BeginAuthenticatedRequest(string action, string request, Guid batchGuid)
        {
            this.CheckServiceInfo();
            return this.BeginAuthenticatedRequest(this.ServiceUrl, this.AuthenticationId, this.AuthenticationCertificate, action, request, batchGuid);
        }

        /// <summary>
        /// Sendet eine authentifizierte Aufgabe an den Dienst.
        /// </summary>
        /// <param name="action">Aktionsname.</param>
        /// <param name="request">Ausgangsdatei.</param>
        /// <returns>Antwort.</returns>
        public String SendAuthenticatedRequest(string action, string request)
        {
            this.CheckServiceInfo();
            return this.SendAuthenticatedRequest(this.ServiceUrl, this.AuthenticationId, this.AuthenticationCertificate, action, request);
        }

        /// <summary>
        /// Sendet eine authentifizierte Aufgabe im Batchprozess an den Dienst.
        /// </summary>
        /// <param name="action">Aktionsname.</param>
        /// <param name="request">Ausgangsdatei.</param>
        /// <param name="batchGuid">Identifikation des Batches.</param>
        /// <returns>Antwort.</returns>
        public String SendAuthenticatedRequest(string action, string request, Guid batchGuid)
        {
            this.CheckServiceInfo();
            return this.SendAuthenticatedRequest(this.ServiceUrl, this.AuthenticationId, this.AuthenticationCertificate, action, request, batchGuid);
        }

        /// <summary>
        /// Startet eine authentifizierte Aufgabe.
        /// </summary>
        /// <param name="url">Url des Dienstes.</param>
        /// <param name="action">Aktionsname.</param>
        /// <param name="request">Parameter der Aktion.</param>
        /// <param name="batchGuid">Identifikation des Batches.</param>
        /// <returns>Antwort.</returns>
        public String BeginAuthenticatedRequest(string url, string action, string request, Guid batchGuid)
        {
            // Overloads that take a url check only the stored credentials. The URL argument itself
            // is not validated.
            this.CheckAuthenticationInfo();
            return this.BeginAuthenticatedRequest(url, this.AuthenticationId, this.AuthenticationCertificate, action, request, batchGuid);
        }

        /// <summary>
        /// Startet eine authentifizierte Aufgabe.
        /// </summary>
        /// <param name="url">Url des Dienstes.</param>
        /// <param name="action">Aktionsname.</param>
        /// <param name="request">Parameter der Aktion.</param>
        /// <returns>Antwort.</returns>
        public String BeginAuthenticatedRequest(string url, string action, string request)
        {
            this.CheckAuthenticationInfo();
            return this.BeginAuthenticatedRequest(url, this.AuthenticationId, this.AuthenticationCertificate, action, request);
        }

        /// <summary>
        /// Sendet eine authentifizierte Aufgabe im Batchprozess im Batchprozess an den Dienst.
        /// </summary>
        /// <param name="url">Url des Dienstes.</param>
        /// <param name="action">Aktionsname.</param>
        /// <param name="request">Ausgangsdatei.</param>
        /// <param name="batchGuid">Identifikation des Batches.</param>
        /// <returns>Eingangsdatei.</returns>
        public String SendAuthenticatedRequest(string url, string action, string request, Guid batchGuid)
        {
            this.CheckAuthenticationInfo();
            return this.SendAuthenticatedRequest(url, this.AuthenticationId, this.AuthenticationCertificate, action, request, batchGuid);
        }

        /// <summary>
        /// Sendet eine authentifizierte Aufgabe an den Dienst.
        /// </summary>
        /// <param name="url">Url des Dienstes.</param>
        /// <param name="action">Aktionsname.</param>
        /// <param name="request">Ausgangsdatei.</param>
        /// <returns>Eingangsdatei.</returns>
        public String SendAuthenticatedRequest(string url, string action, string request)
        {
            this.CheckAuthenticationInfo();
            return this.SendAuthenticatedRequest(url, this.AuthenticationId, this.AuthenticationCertificate, action, request);
        }

        /// <summary>
        /// Startet eine authentifizierte Aufgabe.
        /// </summary>
        /// <param name="url">XiMessenger-Url.</param>
        /// <param name="id">Authentifikationsid (Index des Zertifikates).</param>
        /// <param name="authenticationCert">Authentifikationszertifikat.</param>
        /// <param name="action">Aktionsname als XiMessenger-Normalform.</param>
        /// <param name="request">Parameter der Aktion.</param>
        /// <returns>Antwort.</returns>
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        public String BeginAuthenticatedRequest(string url, string id, Certificate authenticationCert, string action, string request)
        {
            // This forwards with a null batch.
            return this.BeginAuthenticatedRequest(url, id, authenticationCert, action, request, null);
        }

        /// <summary>
        /// Sendet eine authentifizierte Aufgabe an den Dienst.
        /// </summary>
        /// <param name="url">XiMessenger-Url.</param>
        /// <param name="id">Authentifikationsid (Index des Zertifikates).</param>
        /// <param name="authenticationCert">Authentifikationszertifikat.</param>
        /// <param name="action">Aktionsname als XiMessenger-Normalform.</param>
        /// <param name="request">Ausgangsdatei.</param>
        /// <returns>Eingangsdatei.</returns>
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        public String SendAuthenticatedRequest(string url, string id, Certificate authenticationCert, string action, string request)
        {
            // This forwards with a null batch.
            return this.SendAuthenticatedRequest(url, id, authenticationCert, action, request, null);
        }

        /// <summary>
        /// Startet eine authentifizierte Aufgabe.
        /// </summary>
        /// <param name="url">XiMessenger-Url.</param>
        /// <param name="proxy">Adresse des Proxys.</param>
        /// <param name="id">Authentifikationsid (Index des Zertifikates).</param>
        /// <param name="authenticationCert">Authentifikationszertifikat.</param>
        /// <param name="action">Aktionsname als XiMessenger-Normalform.</param>
        /// <param name="request">Parameter der Aktion.</param>
        /// <returns>Antwort.</returns>
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        public String BeginAuthenticatedRequest(string url, string proxy, string id, Certificate authenticationCert, string action, string request)
        {
            // This forwards with a null batch.
            return this.BeginAuthenticatedRequest(url, proxy, id, authenticationCert, action, request, null);
        }

        /// <summary>
        /// Sendet eine authentifizierte Aufgabe an den Dienst.
        /// </summary>
        /// <param name="url">XiMessenger-Url.</param>
        /// <param name="proxy">Adresse des Proxys.</param>
        /// <param name="id">Authentifikationsid (Index des Zertifikates).</param>
        /// <param name="authenticationCert">Authentifikationszertifikat.</param>
        /// <param name="action">Aktionsname als XiMessenger-Normalform.</param>
        /// <param name="request">Ausgangsdatei.</param>
        /// <returns>Eingangsdatei.</returns>
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        public String SendAuthenticatedRequest(string url, string proxy, string id, Certificate authenticationCert, string action, string request)
        {
            // This forwards with a null batch.
            return this.SendAuthenticatedRequest(url, proxy, id, authenticationCert, action, request, null);
        }

        /// <summary>
        /// Startet eine authentifizierte Aufgabe in einem Batchprozess.
        /// </summary>
        /// <param name="url">XiMessenger-Url.</param>
        /// <param name="id">Authentifikationsid (Index des Zertifikates).</param>
        /// <param name="authenticationCert">Authentifikationszertifikat.</param>
        /// <param name="action">Aktionsname als XiMessenger-Normalform.</param>
        /// <param name="request">Parameter der Aktion.</param>
        /// <param name="batch">Der aktuelle Batchmanager oder Null.</param>
        /// <returns>Antwort.</returns>
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        public String BeginAuthenticatedRequest(string url, string id, Certificate authenticationCert, string action, string request, object batch)
        {
            // A null proxy is passed, so the filter gets no proxy address.
            return this.BeginAuthenticatedRequest(url, null, id, authenticationCert, action, request, batch);
        }

        /// <summary>
        /// Sendet eine authentifizierte Aufgabe an den Dienst.
        /// </summary>
        /// <param name="url">XiMessenger-Url.</param>
        /// <param name="id">Authentifikationsid (Index des Zertifikates).</param>
        /// <param name="authenticationCert">Authentifikationszertifikat.</param>
        /// <param name="action">Aktionsname als XiMessenger-Normalform.</param>
        /// <param name="request">Ausgangsdatei.</param>
        /// <param name="batch">Der aktuelle Batchmanager oder Null.</param>
        /// <returns>Eingangsdatei.</returns>
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        public String SendAuthenticatedRequest(string url, string id, Certificate authenticationCert, string action, string request, object batch)
        {
            // A null proxy is passed, so the filter gets no proxy address.
            return this.SendAuthenticatedRequest(url, null, id, authenticationCert, action, request, batch);
        }

        /// <summary>
        /// Startet eine authentifizierte Aufgabe.
        /// </summary>
        /// <param name="url">XiMessenger-Url.</param>
        /// <param name="proxy">Adresse des Proxys.</param>
        /// <param name="id">Authentifikationsid (Index des Zertifikates).</param>
        /// <param name="authenticationCert">Authentifikationszertifikat.</param>
        /// <param name="action">Aktionsname als XiMessenger-Normalform.</param>
        /// <param name="request">Parameter der Aktion.</param>
        /// <param name="batch">Der aktuelle Batchmanager oder Null.</param>
        /// <returns>Antwort.</returns>
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        public String BeginAuthenticatedRequest(string url, string proxy, string id, Certificate authenticationCert, string action, string request, object batch)
        {
            // No timeout is set on this config, so background starts use the config's own default,
            // not Timeout.
            BeginAuthenticatedRequestFilterConfig config = new BeginAuthenticatedRequestFilterConfig();
            BeginAuthenticatedRequestFilter requestFilter = config.CreateFilter() as BeginAuthenticatedRequestFilter;

            return requestFilter.Process(url, proxy, id, authenticationCert, action, request, batch);
        }

        /// <summary>
        /// Sendet eine authentifizierte Aufgabe an den Dienst.
        /// </summary>
        /// <param name="url">XiMessenger-Url.</param>
        /// <param name="proxy">Adresse des Proxys.</param>
        /// <param name="id">Authentifikationsid (Index des Zertifikates).</param>
        /// <param name="authenticationCert">Authentifikationszertifikat.</param>
        /// <param name="action">Aktionsname als XiMessenger-Normalform.</param>
        /// <param name="request">Ausgangsdatei.</param>
        /// <param name="batch">Der aktuelle Batchmanager oder Null.</param>
        /// <returns>Eingangsdatei.</returns>
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        public String SendAuthenticatedRequest(string url, string proxy, string id, Certificate authenticationCert, string action, string request, object batch)
        {
            // Timeout is copied into the config before CreateFilter so that the created filter
            // uses it.
            RouteAsAuthenticatedRequestFilterConfig config = new RouteAsAuthenticatedRequestFilterConfig();

            // Timeout Einstellung:
            config.TimeoutMilliseconds = this.Timeout;

            RouteAsAuthenticatedRequestFilter requestFilter = config.CreateFilter() as RouteAsAuthenticatedRequestFilter;
            return requestFilter.Process(url, proxy, id, authenticationCert, action, request, batch);
        }


        #endregion
  }
}
