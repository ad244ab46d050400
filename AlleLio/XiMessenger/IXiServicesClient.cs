#region Using

using System;

#endregion

namespace AlleLio.XiMessenger
{
    /// <summary>
    /// Schnittstelle für den Zugriff auf die zentralen Dienste.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("93e1e5a1-710a-4a19-a481-1f7e7110ae9e")]
    public interface IXiServicesClient
    {
        /// <summary>
        /// XiMessenger-Url.
        /// </summary>
        string ServiceUrl
        {
            // Calls without a url argument read this value and throw if it is null or empty. The
            // setter itself does not check it.
            get;
            set;
        }

        /// <summary>
        /// Authentifikationsid.
        /// </summary>
        string AuthenticationId
        {
            // Authenticated calls without explicit credentials need this id and the certificate. A
            // null or empty id makes those calls throw.
            get;
            set;
        }

        /// <summary>
        /// Lädt die Authentifizierungsinformation des Dienstes vom Aufrufer.
        /// </summary>
        void LoadAuthenticationInfo();

        /// <summary>
        /// Lädt die Authentifizierungsinformation des Dienstes vom Aufrufer.
        /// </summary>
        /// <param name="fileName">Schemadatei mit der Authentifizierungsinformation.</param>
        void LoadAuthenticationInfo(string fileName);

        /// <summary>
        /// Setzt die Authentifizierungsinformation des Dienstes vom Aufrufer.
        /// </summary>
        /// <param name="id">Authentifikationsid (Index des Zertifikates).</param>
        /// <param name="certificateFileName">Dateiname des Zertifikates.</param>
        void SetAuthenticationInfo(string id, string certificateFileName);

        /// <summary>
        /// Sendet eine einfache Aufgabe an den Dienst.
        /// </summary>
        /// <param name="action">Aktionsname.</param>
        /// <param name="request">Ausgangsdatei.</param>
        /// <returns>Antwort.</returns>
        string SendSimpleRequest(string action, string request);

        /// <summary>
        /// Startet eine einfache Aufgabe.
        /// </summary>
        /// <param name="action">Aktionsname.</param>
        /// <param name="request">Parameter der Aktion.</param>
        /// <returns>Antwort.</returns>
        string BeginSimpleRequest(string action, string request);

        /// <summary>
        /// Sendet eine authentifizierte Aufgabe an den Dienst.
        /// </summary>
        /// <param name="action">Aktionsname.</param>
        /// <param name="request">Ausgangsdatei.</param>
        /// <returns>Antwort.</returns>
        string SendAuthenticatedRequest(string action, string request);

        /// <summary>
        /// Startet eine authentifizierte Aufgabe.
        /// </summary>
        /// <param name="action">Aktionsname.</param>
        /// <param name="request">Parameter der Aktion.</param>
        /// <returns>Antwort.</returns>
        string BeginAuthenticatedRequest(string action, string request);
    }
}
