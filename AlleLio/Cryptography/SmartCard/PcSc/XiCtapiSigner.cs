/*
 * Signs through a CTAPI card terminal held in the inherited i_CtapiReader. Initialize relies on
 * CheckStatus to set i_Initialized from whether a card is inserted, and Dispose resets and closes
 * the terminal.
 */
using System;

namespace AlleLio.Cryptography.SmartCard.PcSc
{
    public abstract class XiCtapiSigner : XiPcscCtapiSigner
    {
        public override SmartCardInterface UsedInterface => SmartCardInterface.CTAPI;


        /// <summary>
        /// Diese Methode muss vor der Benutzung dieser Klasse aufgerufen werden.
        /// </summary>
        public override void Initialize()
        {
            CheckStatus();
            // CheckStatus has just refreshed the flag, so this throws whenever the terminal is
            // missing or reports no card.
            if (!i_Initialized)
            {
                throw new Exception("Die Signaturkarte befindet sich nicht im Kartenleser.");
            }
        }


        public override void CheckStatus()
        {
            if (i_CtapiReader != null && i_CtapiReader.CardInserted)
            {
                i_Initialized = true;
            }
            else
            {
                i_Initialized = false;
            }
        }

        public override void Dispose()
        {
            if (i_CtapiReader != null)
            {
                // The terminal is reset before it is closed. Nulling the field afterwards turns a
                // second Dispose into a no-op and makes CheckStatus report uninitialized.
                i_CtapiReader.ResetCT();
                i_CtapiReader.Close();
                i_CtapiReader = null;
            }
        }

        /// <summary>
        /// Bei CTAPI ungenutzt
        /// </summary>
        /// <returns></returns>
        public override bool VerifyPassword()
        {
            return false;
        }
    }
}
