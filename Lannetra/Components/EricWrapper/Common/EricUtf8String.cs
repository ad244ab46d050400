using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Lannetra.Components.EricWrapper.Common
{
    /// <summary>
    /// A NUL-terminated UTF-8 copy of a string in unmanaged memory, for ERiC parameters that take
    /// UTF-8 text. A null string gives a null pointer. The copy is freed on Dispose.
    /// </summary>
    public sealed class EricUtf8String : IDisposable
    {
        public EricUtf8String(string text)
        {
            if (text == null)
                return;
            var bytes = Encoding.UTF8.GetBytes(text);
            Utf8Ptr = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, Utf8Ptr, bytes.Length);
            Marshal.WriteByte(Utf8Ptr, bytes.Length, 0);
        }

        public IntPtr Utf8Ptr { get; private set; }

        public void Dispose()
        {
            if (Utf8Ptr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(Utf8Ptr);
                Utf8Ptr = IntPtr.Zero;
            }
        }
    }
}
