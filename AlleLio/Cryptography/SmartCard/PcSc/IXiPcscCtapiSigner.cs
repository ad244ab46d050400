using System;

namespace AlleLio.Cryptography.SmartCard.PcSc
{
    /// <summary>
    /// Ein Signierer auf einer Smartcard (PC/SC oder CT-API), dessen PIN freigeschaltet werden muss.
    /// </summary>
    public interface IXiPcscCtapiSigner : IXiSigner, IDisposable
    {
        /// <summary>Setzt die PIN-Freischaltung zurück.</summary>
        void Reset();
        /// <summary>Schaltet die Karte frei (PIN-Abfrage); true, wenn das gelungen ist.</summary>
        bool VerifyPassword();
        /// <summary>Die Anzahl der noch möglichen PIN-Fehlversuche laut Karte.</summary>
        int PossibleFaultsCount { get; }
        /// <summary>true, solange die Freischaltung gilt.</summary>
        bool Verified { get; }
    }
}
