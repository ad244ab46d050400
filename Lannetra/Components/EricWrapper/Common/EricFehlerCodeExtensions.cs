using Lannetra.Components.EricWrapper.NativeBindings.EricTypes;

namespace Lannetra.Components.EricWrapper.Common
{
    public static class EricFehlerCodeExtensions
    {
        /// <summary>
        /// An ERiC result code as EricFehlerCode; the numbers are ERiC's own.
        /// </summary>
        public static EricFehlerCode ToEricFehlerCode(this int rc)
        {
            return (EricFehlerCode)rc;
        }
    }
}
