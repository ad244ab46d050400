using System;
using AlleLio.Cryptography.SmartCard.Ctapi;

namespace AlleLio.Cryptography.SmartCard.PcSc
{
    /// <summary>
    /// Stand-in: der Signierer für Karten mit dem Betriebssystem NetKey3 an CT-API. Seine
    /// Kartenkommandos sind nicht vorhanden; jeder Aufruf wirft NotSupportedException.
    /// </summary>
    public class XiCtapiNetKey3Provider : XiCtapiSigner
    {
        public XiCtapiNetKey3Provider(CtapiReader reader)
        {
            throw XiPcscNetKey3Provider.NotSupported();
        }

        public override int PossibleFaultsCount { get { throw XiPcscNetKey3Provider.NotSupported(); } }
        internal override bool VerifyPassword(double randomTestValue, long operationsLeft, TimeSpan timeLeft) { throw XiPcscNetKey3Provider.NotSupported(); }
        internal override Certificate ReadCertificate() { throw XiPcscNetKey3Provider.NotSupported(); }
        internal override byte[] SignHash(byte[] hash, string hashMethod) { throw XiPcscNetKey3Provider.NotSupported(); }
    }
}
