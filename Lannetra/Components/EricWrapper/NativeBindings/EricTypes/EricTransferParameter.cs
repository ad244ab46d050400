using System.Runtime.InteropServices;

namespace Lannetra.Components.EricWrapper.NativeBindings.EricTypes
{
    /// <summary>
    /// The transfer handle of EricBearbeiteVorgang (EricTransferHandle*): passed in for
    /// data collection, filled in by the library.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class EricTransferParameter
    {
        public uint TransferHandle;
    }
}
