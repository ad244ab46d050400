using System;
using System.Drawing;
using System.Collections;
using AlleLio.Base;

namespace AlleLio.Cryptography
{
    /// <summary>
    /// Ergebnis einer Zertifikatsprüfung
    /// </summary>
    public class VerifyCertificateResult : DynamicResult
    {
        private ArrayList i_Errors = new ArrayList();
        /// <summary>
        /// -1 means that no identifier was given, and notifications are then sent with a null
        /// target.
        /// </summary>
        private int i_Identifier = -1;
        private object i_CertificateTrustable;
        private OcspResponse i_OcspResponse;
        private Certificate i_OcspCertificate;
        private Certificate i_IssuerCertificate;
        private Certificate[] i_IssuerCertificates;
        protected Certificate i_Certificate;
        /// <summary>
        /// Both fields are null until set. The matching getters throw while they are unchecked.
        /// </summary>
        private object i_CertificateHashOkay;
        private object i_ValidityPeriodOkay;
        /// <summary>
        /// DateTime(0) is DateTime.MinValue and stands for no relevant date.
        /// </summary>
        private DateTime i_RelevantDate = new DateTime(0);
        private Boolean i_Reoccuring;

        /// <summary>
        /// Standard-Konstruktur
        /// </summary>
        /// <param name="certificate"></param>
        public VerifyCertificateResult(Certificate certificate)
        {
            i_Certificate = certificate;
        }

        /// <summary>
        /// Standard-Konstruktur
        /// </summary>
        /// <param name="certificate"></param>
        /// <param name="identifier"></param>
        public VerifyCertificateResult(Certificate certificate, Int32 identifier)
        {
            i_Certificate = certificate;
            i_Identifier = identifier;
        }

        /// <summary>
        /// Konstruktor für abgeleitete Klassen
        /// </summary>
        protected VerifyCertificateResult()
        {
        }

        private void SetChanged()
        {
            if (i_Identifier == -1)
                SetChanged(null);
            else
                SetChanged(i_Identifier);
        }

        private void IssuerChanged(object target)
        {
            SetChanged();
        }

        /// <summary>
        /// Das Relevanzdatum
        /// </summary>
        public DateTime RelevantDate
        {
            get
            {
                return i_RelevantDate;
            }
            set
            {
                i_RelevantDate = value;
            }
        }

        /// <summary>
        /// Läd die Daten und übernimmt sie.
        /// </summary>
        /// <param name="result"></param>
        public virtual void Load(VerifyCertificateResult result)
        {
            i_Certificate = result.Certificate;
            i_IssuerCertificate = result.IssuerCertificate;
            i_OcspCertificate = result.OcspCertificate;
            i_OcspResponse = result.OcspResponse;
            i_RelevantDate = result.RelevantDate;
            // The check fields are copied as they are, so unchecked ones stay unchecked.
            i_ValidityPeriodOkay = result.i_ValidityPeriodOkay;
            // The error list instance is shared, so later AddError calls on either result are
            // visible in both. Identifier, issuer list and Reoccuring are not copied.
            i_Errors = result.Errors;
            i_CertificateHashOkay = result.i_CertificateHashOkay;
            i_CertificateTrustable = result.CertificateTrustable;
        }

        /// <summary>
        /// Der Fehler, der aufgetreten ist.
        /// </summary>
        /// <param name="errorMessage"></param>
        public void AddError(string errorMessage)
        {
            i_Errors.Add(errorMessage);
            SetChanged();
        }

        /// <summary>
        /// Fügt mehrere Fehler zu den bestehenden Fehlern hinzu
        /// </summary>
        /// <param name="errors"></param>
        public void AddErrors(ArrayList errors)
        {
            i_Errors.AddRange(errors);
            SetChanged();
        }

        /// <summary>
        /// Setzt das Ergebnis der Prüfung auf Hashwert - Authentizität
        /// </summary>
        /// <param name="okay"></param>
        public void SetCertificateHashOkay(bool okay)
        {
            i_CertificateHashOkay = okay;
            SetChanged();
        }

        /// <summary>
        /// Setzt das Prüfergebnis ob der Gültigkeitszeitraum mit einem bestimmten Datum passt.
        /// </summary>
        /// <param name="okay"></param>
        public void SetValidityPeriodOkay(bool okay)
        {
            i_ValidityPeriodOkay = okay;
            SetChanged();
        }

        /// <summary>
        /// Das für die OCSP Prüfung verwendete Zertifikat
        /// </summary>
        /// <param name="certificate"></param>
        public void SetOcspCertificate(Certificate certificate)
        {
            i_OcspCertificate = certificate;
            SetChanged();
        }

        /// <summary>
        /// Die OCSP Antwort auf diese Prüfung.
        /// </summary>
        /// <param name="response"></param>
        public void SetOcspResponse(OcspResponse response)
        {
            i_OcspResponse = response;
            SetChanged();
        }

        /// <summary>
        /// Ob das Zertifikat vertrauenswürdig ist.
        /// </summary>
        /// <param name="trustable"></param>
        public void SetCertificateTrustable(bool trustable)
        {
            i_CertificateTrustable = trustable;
            SetChanged();
        }

        /// <summary>
        /// Setzt das direkt übergeordnete Zertifikat.
        /// </summary>
        /// <param name="certificate"></param>
        public void SetIssuerCertificate(Certificate certificate)
        {
            i_IssuerCertificate = certificate;
            SetChanged();
        }

        /// <summary>
        /// Setzt die übergeordneten Zertifikate.
        /// </summary>
        /// <param name="certificates"></param>
        public void SetIssuerCertificates(Certificate[] certificates)
        {
            i_IssuerCertificates = certificates;
            SetChanged();
        }

        /// <summary>
        /// True wenn reoccuring
        /// </summary>
        public bool Reoccuring
        {
            get
            {
                return i_Reoccuring;
            }
            set
            {
                i_Reoccuring = value;
            }
        }

        /// <summary>
        /// The result of the issuer certificate verification.
        /// </summary>
        public VerifyCertificateResult IssuerResult
        {
            get
            {
                if (i_IssuerCertificate != null)
                    return i_IssuerCertificate.VerificationResult;
                return null;
            }
        }

        /// <summary>
        /// Der darzustellende Text des Prüfungsergebnisses.
        /// </summary>
        public string Text
        {
            get
            {
                // Null is treated as not trustable.
                if (CertificateTrustable != null && (bool)CertificateTrustable)
                    return "Das Zertifikat ist vertrauenswürdig.";
                string ret = string.Empty;
                foreach (string s in Errors)
                    ret += s + "\r\n";
                return ret;
            }
        }

        /// <summary>
        /// Die darzustellende Farbe des Prüfungsergebnisses.
        /// </summary>
        public Color TextColor
        {
            get
            {
                if (CertificateTrustable != null && (bool)CertificateTrustable)
                    return Color.Green;
                else
                    return Color.Red;
            }
        }

        /// <summary>
        /// Zeigt an, ob der Gültigkeitszeitraum überprüft worden ist.
        /// </summary>
        public bool ValidityPeriodChecked
        {
            get
            {
                return i_ValidityPeriodOkay != null;
            }
        }

        /// <summary>
        /// Zeigt an, ob der Gültigkeitszeitraum gut ist.
        /// </summary>
        public bool ValidityPeriodOkay
        {
            get
            {
                if (ValidityPeriodChecked)
                    return (bool)i_ValidityPeriodOkay;
                throw new Exception("Der Gültigkeitszeitraum wurde noch nicht überprüft.");
            }
        }

        /// <summary>
        /// Zeigt an, ob die Hashwert-Überprüfung fertig ist.
        /// </summary>
        public bool CertificateHashChecked
        {
            get
            {
                return i_CertificateHashOkay != null;
            }
        }

        /// <summary>
        /// Zeigt an, ob die Hashwert-Überprüfung fertig und Okay ist. 
        /// </summary>
        public bool CertificateHashOkay
        {
            get
            {
                if (CertificateHashChecked)
                    return (bool)i_CertificateHashOkay;
                throw new Exception("Das Zertifikat wurde noch nicht überprüft.");
            }
        }

        /// <summary>
        /// Die Fehlermeldung des Prüfungsergebnisses.
        /// </summary>
        public ArrayList Errors
        {
            get
            {
                return i_Errors;
            }
        }

        /// <summary>
        /// Zeigt an, ob das Zertifikat vertrauenswürdig ist, oder ob das nicht mehr gilt. 
        /// </summary>
        public object CertificateTrustable
        {
            get
            {
                return i_CertificateTrustable;
            }
        }

        /// <summary>
        /// Die OCSP Antwort für unser Zertifikat
        /// </summary>
        public OcspResponse OcspResponse
        {
            get
            {
                return i_OcspResponse;
            }
        }

        /// <summary>
        /// Das Zertifikat, welches die Antwort signiert hat.
        /// </summary>
        public Certificate OcspCertificate
        {
            get
            {
                return i_OcspCertificate;
            }
        }

        /// <summary>
        /// Das Ausstellerzertifikat, falls vorhanden.
        /// </summary>
        public Certificate IssuerCertificate
        {
            get
            {
                return i_IssuerCertificate;
            }
        }

        /// <summary>
        /// Die Ausstellerzertifikate, falls vorhanden.
        /// </summary>
        public Certificate[] IssuerCertificates
        {
            get
            {
                return i_IssuerCertificates;
            }
        }

        /// <summary>
        /// Zugriff auf das Zertifikat.
        /// </summary>
        public Certificate Certificate
        {
            get
            {
                return i_Certificate;
            }
        }
    }
}
