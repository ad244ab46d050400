using Lannetra.Components.Elster.TransmissionInterfaces;
using Lannetra.Components.ElsterUtilities;
using Lannetra.Components.EricWrapper.NativeBindings.EricTypes;

namespace Lannetra.Components.Elster.Transmission.Provider
{
    /// <summary>
    /// Certificate checks through ERiC.
    /// </summary>
    public class EricProvider
    {
        /// <summary>
        /// True if ERiC can open the stick through its driver.
        /// </summary>
        public bool CanEstablishLink(StickCertificate stickCertificate)
        {
            using (var eric = new EricInstance(null))
            {
                if (eric.Bindings.EricGetHandleToCertificate(out var handle, out _, stickCertificate.KeyStore) != EricFehlerCode.ERIC_OK)
                {
                    return false;
                }

                eric.Bindings.EricCloseHandleToCertificate(handle);
                return true;
            }
        }

        /// <summary>
        /// Checks the certificate's PIN (of its signature key, key type 0) and sets PinIsValid.
        /// </summary>
        public void UpdateCredentials(ICertificate certificate)
        {
            using (var eric = new EricInstance(null))
            {
                var rc = eric.Bindings.EricPruefeZertifikatPin(certificate.KeyStore, StringUtil.SecureStringToString(certificate.Pin), 0);
                certificate.PinIsValid = rc == EricFehlerCode.ERIC_OK;
            }
        }
    }
}
