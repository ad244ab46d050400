using System;

namespace Lannetra.Components.EricWrapper.NativeBindings.EricTypes
{
    /// <summary>
    /// Processing flags of EricBearbeiteVorgang (eric_bearbeitung_flag_t).
    /// </summary>
    [Flags]
    public enum EricBearbeitung : uint
    {
        Validiere = 1 << 1,
        Sende = 1 << 2,
        Drucke = 1 << 5,
        PruefeHinweise = 1 << 7
    }
}
