/*
 * Collects the outcome of checking one signature. Per-signer hash data, signer certificates and
 * hash errors live in an owned VerifyHashResult, whose change events are forwarded as this
 * object's own. ErrorList merges each signer's hash errors with the errors recorded on that
 * signer's certificate verification. ToHtml renders per signer the hash outcome, the document
 * check value, trust and OCSP details and all errors, HTML-encoding every inserted value, and
 * returns a placeholder text until the check is completed.
 */
using System;
using System.Collections;
using System.Net;
using AlleLio.Base;

using AlleLio.Cryptography.X509;

namespace AlleLio.Cryptography
{
    /// <summary>
    /// Enthält das Ergebnis der Prüfung einer Signatur.
    /// </summary>
    public class VerifySignatureResult : DynamicResult
    {
        private readonly Signature i_Signature;

        private readonly VerifyHashResult i_VerifyHashResult;
        
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="signature"></param>
        public VerifySignatureResult(Signature signature)
        {
            i_Signature = signature;
            i_VerifyHashResult = new VerifyHashResult();
            // Forwards every change of the hash result, so observers of this object also see
            // per-signer updates.
            i_VerifyHashResult.Changed += SetChanged;
        }

        /// <summary>
        /// Zugriff auf die Signatur
        /// </summary>
        public Signature Signature
        {
            get
            {
                return i_Signature;
            }
        }

        /// <summary>
        /// Alle Views auffrischen
        /// </summary>
        public override void UpdateView() { SetChanged(null); }

        /// <summary>
        /// Die Fehlerliste zurückgeben
        /// </summary>
        public ArrayList[] ErrorList
        {
            get
            {
                // Zero signers, including SetSignersCount never having been called, gives null
                // instead of an empty array.
                if (SignersCount == 0) return null;
                var ret = new ArrayList[SignersCount];

                for (var i = 0; i < SignersCount; i++)
                {
                    ret[i] = new ArrayList();

                    // Each returned list is new, so adding to it leaves the hash result and
                    // certificate results unchanged.
                    if (i_VerifyHashResult.ErrorList[i] != null)
                        ret[i].AddRange(i_VerifyHashResult.ErrorList[i]);

                    // A signer without a certificate contributes only its hash errors.
                    var cert = Signature.GetSignerCertificate(i);
                    if (cert != null)
                        ret[i].AddRange(cert.VerificationResult.Errors);
                }

                return ret;
            }
        }

        /// <summary>
        /// Eine Fehlerliste in einer einfachen ArrayList.
        /// </summary>
        public ArrayList Errors
        {
            get
            {
                return i_VerifyHashResult.Errors;
            }
        }

        /// <summary>
        /// Der Signer der SignedData Object - Signatur.
        /// </summary>
        public Certificate[] Signers
        {
            get
            {
                return i_VerifyHashResult.Signers;
            }
        }

        /// <summary>
        /// True wenn der eigene Hash mit dem übereinstimmt, der von der Signatur verschlüsselt wurde.
        /// </summary>
        public object[] HashEqual
        {
            get
            {
                return i_VerifyHashResult.HashEqual;
            }
        }

        /// <summary>
        /// Der errechnete Dokumentprüfwert
        /// </summary>
        public string[] HashValue
        {
            get
            {
                return i_VerifyHashResult.HashValue;
            }
        }

        /// <summary>
        /// Das Ergebnis der Dokumentauthentizierung
        /// </summary>
        public VerifyHashResult VerifyHashResult
        {
            get
            {
                return i_VerifyHashResult;
            }
        }

        /// <summary>
        /// Anzahl der auszuwertenden Signaturen
        /// </summary>
        public Int32 SignersCount
        {
            get
            {
                return i_VerifyHashResult.SignersCount;
            }
        }

        /// <summary>
        /// Authenticated Attributes
        /// </summary>
        public AuthenticatedAttributes[] AuthenticatedAttributes
        {
            get
            {
                return i_VerifyHashResult.AuthenticatedAttributes;
            }
        }


        /// <summary>
        /// Wandelt die Klasse nach Html
        /// </summary>
        /// <returns></returns>
        public string ToHtml()
        {
            // Before completion only the placeholder text is returned, so the per-signer arrays
            // are not read while incomplete.
            if (IsCompleted)
            {

                string ret = "<b>Prüfergebnis</b><br />";
                for (int i = 0; i < SignersCount; i++)
                {
                    ret += "Unterzeichner : " + HtmlText(Signers[i]) + "<br />";
                    // HashEqual holds objects; an entry never set stays null and is reported as a
                    // failed document check rather than as changed.
                    if (HashEqual[i] is bool)
                    {
                        if ((bool)HashEqual[i])
                        {
                            ret += "Das Dokument ist unverändert. <br />";
                        }
                        else
                        {
                            ret += "ACHTUNG:  Das Dokument wurde verändert!<br />";
                        }
                    }
                    else
                    {
                        ret += "ACHTUNG: Die Dokumentprüfung ist fehlgeschlagen. <br />";
                    }
                    // The check value is printed only if SetHashValue was called for this signer.
                    if (HashValue[i] != null)
                    {
                        ret += "Dokumentprüfwert: " + HtmlText(HashValue[i]) + " <br />";
                    }

                    Certificate certificate = Signature.GetSignerCertificate(i);
                    if (certificate != null)
                    {
                        // Trust is reported only once CertificateTrustable holds a bool; while it
                        // is still null neither trust line appears.
                        if (certificate.VerificationResult.CertificateTrustable is bool)
                        {
                            if ((bool)certificate.VerificationResult.CertificateTrustable)
                            {
                                ret += "Das Zertifikat des Unterzeichners ist vertrauenswürdig. <br />";
                                // OCSP details are shown only for a trusted certificate that has
                                // an OCSP certificate recorded.
                                Certificate ocspCert = certificate.VerificationResult.OcspCertificate;
                                if (ocspCert != null)
                                {
                                    ret += "Online - Zertifikatsprüfung durchgeführt bei " + HtmlText(Signers[i].HttpOcspUrl) + " <br />";
                                    ret += "Ergebnis: Das Zertifikat ist gültig.";
                                    ret += "OCSP Zertifikatsname: " + HtmlText(ocspCert);
                                }
                            }
                            else
                            {
                                ret += "ACHTUNG: Das Zertifikat des Unterzeichners ist nicht vertrauenswürdig! <br />";
                            }
                        }
                    }


                    // Hash errors and certificate errors of this signer, merged as described in
                    // ErrorList.
                    ArrayList errors = ErrorList[i];
                    foreach (string s in errors)
                    {
                        ret += "Fehler: " + HtmlText(s) + "<br />";
                    }
                }
                // Errors not tied to a signer are listed once after all signers.
                foreach (string s in Errors)
                {
                    ret += "Fehler: " + HtmlText(s) + "<br />";
                }
                return ret;
            }
            else
            {
                return "Prüfung noch nicht abgeschlossen.";
            }
        }

        /// <summary>
        /// Convert.ToString turns null into an empty string, and HtmlEncode escapes markup
        /// characters in names, URLs and messages before they enter the HTML.
        /// </summary>
        private static string HtmlText(object value)
        {
            return WebUtility.HtmlEncode(Convert.ToString(value));
        }
    }
}
