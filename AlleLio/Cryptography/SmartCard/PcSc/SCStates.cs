namespace AlleLio.Cryptography.SmartCard.PcSc
{
    /// <summary>
    /// Zustandsbits eines Kartenlesers (SCARD_STATE_*, gleich bei winscard und pcsclite). Im
    /// oberen Wort steht ein Zähler der Kartenereignisse.
    /// </summary>
    [System.Flags]
    public enum SCStates : uint
    {
        Unaware = 0x0000,
        Ignore = 0x0001,
        Changed = 0x0002,
        Unknown = 0x0004,
        Unavailable = 0x0008,
        Empty = 0x0010,
        Present = 0x0020,
        AtrMatch = 0x0040,
        Exclusive = 0x0080,
        InUse = 0x0100,
        Mute = 0x0200,
        Unpowered = 0x0400
    }
}
