namespace AlleLio.Cryptography.SmartCard.PcSc
{
    /// <summary>
    /// Die Menge der angemeldeten Signierer hat sich geändert.
    /// </summary>
    public delegate void SignersChangedEvent();
}
