namespace AlleLio.Cryptography.SmartCard
{
    using System;
    using Remote;
    using SignService;

    /// <summary>
    /// Diese Klasse ist für den Smartcardzugriff auf dem Client-PC zuständig.
    /// Alle Methoden leiten ihre Aufrufe an den SmartcardPort weiter.
    /// </summary>
    public class SmartcardClient
    {
        private static object s_SignMethodLock = new object();

        private static bool s_TcpClientRegistered = false;

        /// <summary>
        /// Markiert den TCP-Client als registriert.
        /// Wenn der Client bereits registriert war, bleibt der Aufruf ohne Wirkung.
        /// </summary>
        private static void RegisterTcpClient()
        {
            // Only a flag is set. Every public method calls this, so calls after the first have no
            // effect.
            if (s_TcpClientRegistered) return;

            s_TcpClientRegistered = true;
        }

        /// <summary>
        /// Diese Methode ruft lediglich den PIN-Dialog auf. Sie liefert keinen Rückgabewert.
        /// </summary>
        public void VerifyPin(Certificate certificate)
        {
            if (certificate == null) throw new ArgumentNullException(nameof(certificate));

            RegisterTcpClient();
            // Each call builds a new SmartcardPort, and only the certificate's binary form crosses
            // to the port.
            new SmartcardPort().VerifyPin(certificate.Binary);
        }

        /// <summary>
        /// Diese Metode liefert ein Verzeichnis des Smartcardstatus zurück.
        /// </summary>
        /// <param name="certificate">Zertifikat.</param>
        /// <returns>Statusinformationen.</returns>
        public SmartcardInfo[] VerifyPinAndGetStatus(Certificate certificate)
        {
            if (certificate == null) throw new ArgumentNullException(nameof(certificate));

            RegisterTcpClient();
            return new SmartcardPort().VerifyPinAndGetStatus(certificate.Binary);
        }

        /// <summary>
        /// Diese Metode setzt die Verbindung einer Smartcard zurück und liefert ein Verzeichnis des Smartcardstatus.
        /// </summary>
        /// <param name="certificate">Zertifikat.</param>
        /// <returns>Statusinformationen.</returns>
        public SmartcardInfo[] ResetAndGetStatus(Certificate certificate)
        {
            if (certificate == null) throw new ArgumentNullException(nameof(certificate));

            RegisterTcpClient();
            return new SmartcardPort().ResetAndGetStatus(certificate.Binary);
        }

        /// <summary>
        /// Diese Methode liefert ein Verzeichnis des Smartcardstatus zurück.
        /// </summary>
        /// <returns>Statusinformationen.</returns>
        public SmartcardInfo[] GetSmartcardStatus()
        {
            RegisterTcpClient();
            return new SmartcardPort().GetSmartcardsStatus();
        }

        /// <summary>
        /// Diese Methode schickt die Sign - Operation.
        /// </summary>
        /// <param name="type">Der Dokumenttyp.</param>
        /// <param name="toSign">Das Dokument.</param>
        /// <param name="fileName">File name.</param>
        /// <param name="certificate">Zertifikat.</param>
        /// <param name="attributeCertificates">Attribut-Zertifikat</param>
        /// <param name="signingFor">Mandant.</param>
        /// <param name="onlyInvoices">Nur - O/N.</param>
        /// <param name="typeSpecificParams">Übergabeparameter.</param>
        /// <returns>Signatur.</returns>
        public byte[] Sign(string type, byte[] toSign, string fileName, Certificate certificate, AsnSet attributeCertificates, string signingFor, bool onlyInvoices, AsnSequence typeSpecificParams)
        {
            byte[] binary = null;

            // The certificate is optional for signing only; without it a null binary goes to the
            // port, while the other methods throw on null.
            if (certificate != null)
            {
                binary = certificate.Binary;
            }

            RegisterTcpClient();
            
            // The document bytes reach the port only wrapped in a BinaryInversionRequest.
            BinaryInversionRequest binPort = new BinaryInversionRequest(toSign);
            SmartcardPort smcPort = new SmartcardPort();

            byte[] sign = smcPort.SignTypeSpecific(type, binPort, fileName, binary, attributeCertificates, signingFor, onlyInvoices, typeSpecificParams);
            return sign;
        }
    }
}
