using System;
using Lannetra.Components.ElsterInternals;
using Lannetra.Components.EricWrapper.NativeBindings;
using Lannetra.Components.EricWrapper.NativeBindings.EricTypes;

namespace Lannetra.Components.Elster.Transmission.Provider
{
    /// <summary>
    /// ERiC from Options.EricPath, initialised for the time of one use and ended on Dispose.
    /// </summary>
    internal sealed class EricInstance : IDisposable
    {
        public EricInstance(string logPath)
        {
            Bindings = new EricNativeBindings(Options.EricPath);
            var rc = Bindings.EricInitialisiere(null, logPath);
            if (rc != EricFehlerCode.ERIC_OK)
            {
                throw new InvalidOperationException("ERiC konnte nicht initialisiert werden: " + (int)rc);
            }
        }

        public EricNativeBindings Bindings { get; }

        public void Dispose()
        {
            Bindings.EricBeende();
        }
    }
}
