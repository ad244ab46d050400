namespace AlleLio.Cryptography.SmartCard.PcSc
{
    /// <summary>
    /// Eine Karte wurde erkannt und ihr Signierer angemeldet.
    /// </summary>
    public delegate void NewSignerDelegate(XiPcscSigner signer);
}
