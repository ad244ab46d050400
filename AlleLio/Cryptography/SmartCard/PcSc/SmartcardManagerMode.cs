namespace AlleLio.Cryptography.SmartCard.PcSc
{
    /// <summary>
    /// Betriebsart des SmartcardManagers: ohne PC/SC oder mit Überwachung der PC/SC-Kartenleser.
    /// </summary>
    public enum SmartcardManagerMode
    {
        PcscDisabled = 0,
        PcscEnabled = 1
    }
}
