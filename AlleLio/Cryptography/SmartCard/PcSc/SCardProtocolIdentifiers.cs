/*
 * Names the PC/SC transmission protocols; T0 and T1 are separate bits.
 */
namespace AlleLio.Cryptography.SmartCard.PcSc
{
    /// <summary>
    /// Übertragungsprotokolle (SCARD_PROTOCOL_*).
    /// </summary>
    public enum SCardProtocolIdentifiers : uint
    {
        Undefined = 0,
        T0 = 1,
        T1 = 2
    }
}
