/*
 * Sequential managed mirror of the native certificate-parameter struct passed to
 * EricCreateKeyFunc; field order must match the native struct, and each string goes over as a
 * UTF-8 pointer.
 */
using System.Runtime.InteropServices;

namespace Lannetra.Components.EricWrapper.NativeBindings.EricTypes
{
    /// <summary>
    /// The owner of a key created with EricCreateKey (eric_zertifikat_parameter_t, version 1).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class EricZertifikatsParameter
    {
        /// <summary>
        /// Preset to 1 so that a newly created object already carries the struct version the native
        /// side expects.
        /// </summary>
        public uint Version = 1;
        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public string Name;
        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public string Land;
        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public string Ort;
        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public string Adresse;
        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public string EMail;
        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public string Organisation;
        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public string Abteilung;
        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public string Beschreibung;
    }
}
