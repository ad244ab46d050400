#region Using

using System;

using AlleLio.Cryptography;
using AlleLio.Processing.Schemas;

using Action = AlleLio.Processing.Schemas.Action;

#endregion

namespace AlleLio.XiMessenger
{
    /// <summary>
    /// Konfiguration XiEngine.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class XiEngineConfigClient : XiServicesClient
    {
        #region Ctor

        /// <summary>
        /// Initialisiert die Instanz der Klasse <see cref="XiEngineConfigClient"/>.
        /// </summary>
        public XiEngineConfigClient()
        {
        }

        /// <summary>
        /// Initialisiert die Instanz der Klasse <see cref="XiEngineConfigClient"/>.
        /// </summary>
        /// <param name="serviceUrl">XiEngine-Url.</param>
        public XiEngineConfigClient(String serviceUrl)
            : base(serviceUrl)
        {
        }

        #endregion

        #region Funktionen

        /// <summary>
        /// Liest die Aktion.
        /// </summary>
        /// <param name="actionName">Name der Aktion.</param>
        /// <returns>Die Aktion oder Null, wenn sie nicht existiert.</returns>
        public Action GetAction(string actionName)
        {
            // The stored URL and credentials must be set. Otherwise this throws before any request
            // is sent.
            this.CheckServiceInfo();
            return this.GetAction(this.ServiceUrl, this.AuthenticationId, this.AuthenticationCertificate, actionName);
        }

        /// <summary>
        /// Liest die Aktion.
        /// </summary>
        /// <param name="url">XiEngine-Url.</param>
        /// <param name="id">Authentifikationsid (Index des Zertifikates).</param>
        /// <param name="authenticationCert">Authentifikationszertifikat.</param>
        /// <param name="actionName">Name der Aktion.</param>
        /// <returns>Die Aktion oder Null, wenn sie nicht existiert.</returns>
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        public Action GetAction(string url, string id, Certificate authenticationCert, string actionName)
        {
                // The engine action name is a fixed literal, and the action name is sent as the
                // raw request body.
                string r = this.SendAuthenticatedRequest(url, id, authenticationCert, "AlleLio_GetAction", actionName);

            // A null or empty response is read as "no such action" and returns null instead of
            // parsing.
            if ((r == null) || (r.Length == 0)) return null;
            return Action.Create(r);
        }

        /// <summary>
        /// Liest die Namen der konfigurierten Aktionen.
        /// </summary>
        /// <returns>Liste mit Aktionsnamen.</returns>
        public String[] GetActionList()
        {
            this.CheckServiceInfo();
            return this.GetActionList(this.ServiceUrl, this.AuthenticationId, this.AuthenticationCertificate);
        }

        /// <summary>
        /// Liest die Namen der konfigurierten Aktionen.
        /// </summary>
        /// <param name="url">XiEngine-Url.</param>
        /// <param name="id">Authentifikationsid (Index des Zertifikates).</param>
        /// <param name="authenticationCert">Authentifikationszertifikat.</param>
        /// <returns>Liste mit Aktionsnamen.</returns>
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        public String[] GetActionList(string url, string id, Certificate authenticationCert)
        {
            // The list request carries an empty body. The response is parsed and only the names
            // array is returned.
            return ActionNameList.Create(this.SendAuthenticatedRequest(url, id, authenticationCert, "AlleLio_GetActionList", String.Empty)).ActionNames;
        }

        /// <summary>
        /// Löscht die Aktion.
        /// </summary>
        /// <param name="actionName">Name der Aktion.</param>
        public void RemoveAction(string actionName)
        {
            // This forwards the stored values without running CheckServiceInfo first.
            this.RemoveAction(this.ServiceUrl, this.AuthenticationId, this.AuthenticationCertificate, actionName);
        }

        /// <summary>
        /// Löscht die Aktion.
        /// </summary>
        /// <param name="url">XiEngine-Url.</param>
        /// <param name="id">Authentifikationsid (Index des Zertifikates).</param>
        /// <param name="authenticationCert">Authentifikationszertifikat.</param>
        /// <param name="actionName">Name der Aktion.</param>
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        public void RemoveAction(string url, string id, Certificate authenticationCert, string actionName)
        {
            // The response is discarded, so only an exception from the filter signals failure.
            this.SendAuthenticatedRequest(url, id, authenticationCert, "AlleLio_RemoveAction", actionName);
        }

        /// <summary>
        /// Setzt die Aktion.
        /// </summary>
        /// <param name="action">Die neue Aktion.</param>
        public void SetAction(Action action)
        {
            // The stored URL and credentials must be set before the action is serialized and sent.
            this.CheckServiceInfo();
            this.SetAction(this.ServiceUrl, this.AuthenticationId, this.AuthenticationCertificate, action);
        }

        /// <summary>
        /// Setzt die Aktion.
        /// </summary>
        /// <param name="url">XiEngine-Url.</param>
        /// <param name="id">Authentifikationsid (Index des Zertifikates).</param>
        /// <param name="authenticationCert">Authentifikationszertifikat.</param>
        /// <param name="action">Die neue Aktion.</param>
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        public void SetAction(string url, string id, Certificate authenticationCert, Action action)
        {
            // The action must not be null, since its outer XML is read without a check and becomes
            // the request body.
            this.SendAuthenticatedRequest(url, id, authenticationCert, "AlleLio_SetAction", action.GetOuterXml());
        }

        #endregion
    }
}
