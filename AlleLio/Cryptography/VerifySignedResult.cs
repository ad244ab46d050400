/*
 * Result of checking a SignedData signature. i_Trustable stays null until SetTrustable stores a
 * bool, and that null-or-bool state drives IsCompleted and Trustable. Replacing the signer
 * certificate or the signed object resets it to null, so completion must be reported again; errors
 * are collected as messages.
 */
using System;
using System.Collections;
using AlleLio.Base;
using AlleLio.Cryptography.X509;
using AlleLio.Defines.ASN1;
using AlleLio.Defines.ASN1.DER.ASN1Decoder;

namespace AlleLio.Cryptography
{
    /// <summary>
    /// Implementierung einer verifizierten Signatur des OID.SignedData
    /// </summary>
    public class VerifySignedResult : DynamicResult
    {
        /// <summary>
        /// Null means not yet decided; otherwise a boxed bool.
        /// </summary>
        private object i_Trustable;
        private Certificate i_SignerCertificate;
        private Signed i_Signed;
        private readonly ArrayList i_Errors = new ArrayList();

        /// <summary>
        /// Konstruktor für zu verifizierendes Signed
        /// </summary>
        /// <param name="signed"></param>
        /// <param name="certificate"></param>
        public VerifySignedResult(Signed signed, Certificate certificate)
        {
            i_Signed = signed;
            i_SignerCertificate = certificate;
        }

        /// <summary>
        /// The only setter that raises a change notification.
        /// </summary>
        internal void SetTrustable(bool trustable)
        {
            i_Trustable = trustable;
            SetChanged(null);
        }

        /// <summary>
        /// Resets the decision because it belonged to the previous certificate.
        /// </summary>
        internal void SetSignerCertificate(Certificate certificate)
        {
            i_Trustable = null;
            i_SignerCertificate = certificate;
        }

        internal void SetSigned(Signed signed)
        {
            i_Trustable = null;
            i_Signed = signed;
        }

        /// <summary>
        /// Stores the message text from EventLogger, not the exception.
        /// </summary>
        internal void AddError(Exception ex)
        {
            i_Errors.Add(EventLogger.GetErrorMessage(ex));
        }

        /// <summary>
        /// True wenn die Prüfung komplett und erfolgreich ist
        /// </summary>
        public bool Trustable
        {
            get
            {
                // The && keeps the cast from running while i_Trustable is null; an incomplete
                // check reads as false.
                return IsCompleted && (bool)i_Trustable;
            }
        }

        /// <summary>
        /// True wenn Prüfung komplett
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                return i_Trustable is bool;
            }
        }

        /// <summary>
        /// Fehlermeldungen
        /// </summary>
        public string[] Errors
        {
            get
            {
                // Returns a new array, so callers cannot change the stored list.
                return i_Errors.ToArray(typeof(string)) as string[];
            }
        }
    }
}
