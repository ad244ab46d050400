namespace AlleLio.Cryptography.SmartCard.PcSc
{
    /// <summary>
    /// Was mit der Karte beim Trennen oder Neuverbinden geschieht (SCARD_*_CARD).
    /// </summary>
    public enum SCardDisposition : uint
    {
        LeaveCard = 0,
        ResetCard = 1,
        UnpowerCard = 2
    }
}
