namespace AlleLio.Cryptography.SmartCard.PcSc
{
    /// <summary>
    /// Zugriffsart einer Verbindung zur Karte (SCARD_SHARE_*).
    /// </summary>
    public enum SCardAccessMode : uint
    {
        Exclusive = 1,
        Shared = 2,
        Direct = 3
    }
}
