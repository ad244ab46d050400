/*
 * Signs through a PC/SC reader held in i_Reader, with an optional CTAPI path chosen by UsingCtapi.
 * Initialize checks that a reader and a certificate are assigned, may swap a disconnected reader
 * for one looked up from the certificate, and then defers to the base. CheckStatus sets
 * i_Initialized and clears the operation counters when no usable reader exists. The Reader getter
 * and Dispose both close CTAPI before releasing the reader.
 */
using System;
using System.Text;

namespace AlleLio.Cryptography.SmartCard.PcSc
{
    public abstract class XiPcscSigner : XiPcscCtapiSigner, IXiPcscSigner
    {
        /// <summary>
        /// Gibt an ob die CTAPI Schnittstelle die verwendete Schnittstelle zur Signaturkarte ist.
        /// </summary>
        public abstract bool UsingCtapi { get; }

        /// <summary>
        /// Closes the CTAPI interface
        /// </summary>
        public abstract void CloseCtapi();

        internal abstract bool VerifyPassword(string pin, double randomTestValue, long operationsLeft, TimeSpan timeLeft);

        public override SmartCardInterface UsedInterface
        {
            get { return SmartCardInterface.PCSC; }
        }

        public SCardReader Reader
        {
            get
            {
                // When CTAPI is in use and the card has been removed, the getter closes CTAPI,
                // disposes the reader and returns null, so callers must check for null.
                if (UsingCtapi && i_Reader != null && !i_CtapiReader.CardInserted)
                {
                    this.CloseCtapi();
                    i_Reader.Dispose();
                    i_Reader = null;
                }
                return i_Reader;
            }
        }

        internal void SetReader(SCardReader reader)
        {
            // PropertyChange runs before the reader field changes, and Reset runs after it.
            this.PropertyChange();
            i_Reader = reader;
            this.Reset();
        }

        /// <summary>
        /// Diese Methode muss vor der Benutzung dieser Klasse aufgerufen werden.
        /// </summary>
        public override void Initialize()
        {
            try
            {
                if (i_Reader == null)
                {
                    throw new Exception("Dem Signierer ist kein Kartenleser zugeordnet!");
                }
                if (this.Certificate == null)
                {
                    throw new Exception("Dem Signierer wurde kein Zertifikat zugeordnet!");
                }
                if (!i_Reader.IsConnected)
                {
                    // A disconnected reader is replaced by one looked up from the certificate,
                    // unless an initialized CTAPI reader is already present.
                    if (i_CtapiReader == null || !i_CtapiReader.Initialized)
                    {
                        i_Reader = SmartcardManager.GetReader(this.Certificate);
                    }
                }
                base.Initialize();
            }
            catch (Exception ex)
            {
                // Any failure, including the two checks above, is rethrown as one general
                // exception that keeps the original as its inner exception.
                throw new Exception("Initialisierung fehlgeschlagen.", ex);
            }
        }


        public override void CheckStatus()
        {
            // A disconnected reader is accepted only when UsingCtapi is true. Otherwise the signer
            // is marked uninitialized and both operation counters drop to zero.
            if (i_Reader == null || (!i_Reader.IsConnected && !UsingCtapi))
            {
                EventLogger.WriteInfo("Reading Seccos Card Status CheckStatus: SCardReader not existing or connected.");
                i_Initialized = false;
                i_OperationsLeft = 0L;
                i_OperationsUntil = 0L;
            }
            else
            {
                EventLogger.WriteInfo("Reading Seccos Card Status CheckStatus ok");
                i_Initialized = true;
            }
            EventLogger.WriteInfo("OperationsLeft: " + i_OperationsLeft.ToString());
        }


        public override bool VerifyPassword()
        {

            // Freischaltung anzeigen
            string text =
                "Es wurde eine Signaturkarten-Freischaltung beantragt. Dieses zu signierende Dokument ist lediglich ein Mittel "
                + "zur Freischaltung der Signaturkarte für mehrere Aktionen. Die Signatur dieses Dokumentes wird nicht aufbewahrt.";
            // The fixed notice is signed only to unlock the card, as its text states. True is
            // returned whenever SignBinary does not throw.
            byte[] data = System.Text.Encoding.UTF8.GetBytes(text);
            SignBinary(data, "Signaturanforderung ohne Dokumentsignatur");
            return true;
        }

        public override void Dispose()
        {
            // Each access to Reader re-runs the getter, which can itself dispose the reader and
            // return null once the CTAPI card is gone.
            if (Reader != null)
            {
                CloseCtapi();
                if (Reader.IsConnected)
                {
                    Reader.Disconnect(SCardDisposition.UnpowerCard);
                }
                Reader.Dispose();
                // SetReader(null) clears the field through the same PropertyChange and Reset
                // sequence used when assigning a reader.
                SetReader(null);
            }
            base.Dispose();
        }
    }
}
