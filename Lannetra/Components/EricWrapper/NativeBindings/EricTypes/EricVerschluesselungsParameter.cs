using System;
using System.Runtime.InteropServices;

namespace Lannetra.Components.EricWrapper.NativeBindings.EricTypes
{
    /// <summary>
    /// Certificate and PIN for sending and for the certificate functions
    /// (eric_verschluesselungs_parameter_t, version 3).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class EricVerschluesselungsParameter
    {
        public uint Version = 3;
        public IntPtr ZertifikatHandle;
        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public string Pin;
    }
}
