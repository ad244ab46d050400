namespace AlleLio.Cryptography.SmartCard.PcSc
{
    /// <summary>
    /// Ein Signierer an einem PC/SC-Kartenleser, eventuell mit PIN-Pad über CT-API.
    /// </summary>
    public interface IXiPcscSigner : IXiPcscCtapiSigner
    {
        /// <summary>true, wenn die PIN am PIN-Pad (CT-API) eingegeben werden kann.</summary>
        bool IsCtapiReady { get; }
        /// <summary>Signiert ein PDF-Dokument; Position und Länge der Signatur im Dokument werden bei der PIN-Abfrage gezeigt.</summary>
        byte[] SignPdf(byte[] toSign, string documentName, TLVNode authenticatedAttributes, int signaturePosition, int signatureLength);
    }
}
