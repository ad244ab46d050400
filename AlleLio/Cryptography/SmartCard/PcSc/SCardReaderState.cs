namespace AlleLio.Cryptography.SmartCard.PcSc
{
    /// <summary>
    /// Zustand einer Verbindung nach SCardStatus, in der Zählung von Windows.
    /// </summary>
    public enum SCardReaderState : uint
    {
        Unknown = 0,
        Absent = 1,
        Present = 2,
        Swallowed = 3,
        Powered = 4,
        Negotiable = 5,
        Specific = 6
    }
}
