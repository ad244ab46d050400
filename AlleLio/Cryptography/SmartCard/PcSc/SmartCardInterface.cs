namespace AlleLio.Cryptography.SmartCard.PcSc
{
    /// <summary>
    /// Die Schnittstelle, über die ein Signierer die Karte anspricht.
    /// </summary>
    public enum SmartCardInterface
    {
        PCSC,
        CTAPI
    }
}
