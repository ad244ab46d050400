namespace AlleLio.Cryptography.SmartCard.PcSc
{
    /// <summary>
    /// Der Kartenleser eines Signierers wurde neu zugeordnet.
    /// </summary>
    public delegate void XiPcscSignerPropertyChanged();
}
