namespace AlleLio.Cryptography.SmartCard.Ctapi
{
    /// <summary>
    /// Die drei Funktionen eines CT-API-Treibers (CT_init, CT_data, CT_close); Rückgabe 0 ist OK.
    /// </summary>
    public interface ICtapiDriver
    {
        sbyte CtInit(ushort ctn, ushort pn);
        sbyte CtData(ushort ctn, ref byte dad, ref byte sad, ushort lenc, byte[] command, ref ushort lenr, byte[] response);
        sbyte CtClose(ushort ctn);
    }
}
