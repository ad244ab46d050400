namespace AlleLio.Cryptography.SmartCard.PcSc
{
    /// <summary>
    /// Geltungsbereich eines PC/SC-Kontextes (SCARD_SCOPE_*). Global gibt es nur bei pcsclite.
    /// </summary>
    public enum SCardContextScope : uint
    {
        User = 0,
        System = 2,
        Global = 3
    }
}
