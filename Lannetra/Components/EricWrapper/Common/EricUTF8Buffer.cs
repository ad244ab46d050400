using System;
using System.Runtime.InteropServices;
using System.Text;

using Lannetra.Components.EricWrapper.NativeBindings;

namespace Lannetra.Components.EricWrapper.Common
{
    /// <summary>
    /// An ERiC return buffer (EricRueckgabepufferHandle). It is created and released through the
    /// bindings that fill it; its content is UTF-8 text of the length the library reports.
    /// </summary>
    public sealed class EricUTF8Buffer : IDisposable
    {
        private readonly IEricNativeBindings _bindings;

        public EricUTF8Buffer(IEricNativeBindings bindings)
        {
            _bindings = bindings;
            Handle = bindings.EricRueckgabepufferErzeugen();
        }

        public IntPtr Handle { get; private set; }

        /// <summary>
        /// The buffer's text, decoded from the bytes the library has written so far.
        /// </summary>
        public string Inhalt
        {
            get
            {
                var laenge = _bindings.EricRueckgabepufferLaenge(Handle);
                if (laenge <= 0)
                    return String.Empty;
                var bytes = new byte[laenge];
                Marshal.Copy(_bindings.EricRueckgabepufferInhalt(Handle), bytes, 0, laenge);
                return Encoding.UTF8.GetString(bytes);
            }
        }

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
            {
                _bindings.EricRueckgabepufferFreigeben(Handle);
                Handle = IntPtr.Zero;
            }
        }
    }
}
