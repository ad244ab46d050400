using System;
using System.Runtime.InteropServices;

namespace Lannetra.Components.EricWrapper.NativeBindings.EricTypes
{
    /// <summary>
    /// Progress of a processing step (EricFortschrittCallback): step id, position and maximum.
    /// </summary>
    public delegate void EricProgressCallback(uint id, uint pos, uint max, IntPtr benutzerdaten);

    /// <summary>
    /// A PDF produced while processing a case (EricPdfCallback). A result other than 0 reports
    /// an error to the library.
    /// </summary>
    public delegate int EricPdfCallback([MarshalAs(UnmanagedType.LPUTF8Str)] string pdfBezeichner, IntPtr pdfDaten, uint pdfGroesse, IntPtr benutzerdaten);

    /// <summary>
    /// A log entry, handed to the managed caller together with the data object it registered.
    /// </summary>
    public delegate void EricLogCallback(string kategorie, EricLogLevel level, string nachricht, object data);

    /// <summary>
    /// The native form of the log callback (EricLogCallback in eric_types.h).
    /// </summary>
    public delegate void EricLogCallbackHelper([MarshalAs(UnmanagedType.LPUTF8Str)] string kategorie, EricLogLevel level, [MarshalAs(UnmanagedType.LPUTF8Str)] string nachricht, IntPtr benutzerdaten);
}
