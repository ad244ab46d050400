/*
 * Sequential managed mirror of the native print-parameter struct; field order and types must stay
 * as they are, because the layout is marshalled field by field to ericapi.dll.
 */
using System.Runtime.InteropServices;

namespace Lannetra.Components.EricWrapper.NativeBindings.EricTypes
{
    /// <summary>
    /// Print parameters of EricBearbeiteVorgang (eric_druck_parameter_t, version 2).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class EricDruckParameter
    {
        public uint Version = 2;
        public uint Vorschau;
        public uint ErsteSeite;
        public uint DuplexDruck;
        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public string PdfName;
        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public string FussText;
    }
}
