/*
 * Rejects cards with the NetKey3 operating system on a PC/SC reader: the constructor always
 * throws, so no instance is ever created, and every overridden signer member throws the same
 * NotSupportedException as well.
 */
using System;

namespace AlleLio.Cryptography.SmartCard.PcSc
{
    /// <summary>
    /// Stand-in: der Signierer für Karten mit dem Betriebssystem NetKey3 an PC/SC. Seine
    /// Kartenkommandos sind nicht vorhanden; jeder Aufruf wirft NotSupportedException.
    /// </summary>
    public class XiPcscNetKey3Provider : XiPcscSigner
    {
        public XiPcscNetKey3Provider(SCardReader reader)
        {
            throw NotSupported();
        }

        /// <summary>
        /// Single source of the exception, so the constructor and all overrides report the same
        /// message; being internal, other signer code in the assembly can raise it too.
        /// </summary>
        internal static NotSupportedException NotSupported()
        {
            return new NotSupportedException("Karten mit dem Betriebssystem NetKey3 werden nicht unterstützt.");
        }

        public override bool UsingCtapi { get { throw NotSupported(); } }
        public override void CloseCtapi() { throw NotSupported(); }
        public override int PossibleFaultsCount { get { throw NotSupported(); } }
        internal override bool VerifyPassword(string pin, double randomTestValue, long operationsLeft, TimeSpan timeLeft) { throw NotSupported(); }
        internal override bool VerifyPassword(double randomTestValue, long operationsLeft, TimeSpan timeLeft) { throw NotSupported(); }
        internal override Certificate ReadCertificate() { throw NotSupported(); }
        internal override byte[] SignHash(byte[] hash, string hashMethod) { throw NotSupported(); }
    }
}
