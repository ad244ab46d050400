/*
 * Picks the active certificate from configuration once, at construction. It is either a software
 * certificate given by a key store file path, or a stick certificate whose driver is looked up in
 * the certificate register. It then answers whether that certificate is reachable and whether its
 * PIN is valid. A PIN is checked by running EricProvider.UpdateCredentials on the certificate and
 * then reading its PinIsValid flag. When no valid PIN is known, IsAuthentified shows a PIN dialog
 * that uses the same check, and can write the PIN back to configuration. Certificate is only
 * assigned in the constructor, so a changed configuration needs a new instance.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Lannetra.Components.Elster.DataProvider;
using Lannetra.Components.Elster.DataServer;
using Lannetra.Components.Elster.Transmission.Provider;
using Lannetra.Components.Elster.TransmissionInterfaces;
using Lannetra.Components.ElsterInternals;
using Lannetra.Components.ElsterUiLibrary;
using Lannetra.Components.ElsterUtilities;
using VALVAVEL.Core.Diagnostics.LoggingV4;

namespace Lannetra.Components.ElsterController
{
    internal class Authenticator : IAuthenticator
    {
        private readonly IConfigDataProvider _config;
        private readonly CertificateRegister _certificateRegister;

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Each call builds a fresh CertificateRegister; the internal constructor accepts a
        /// register passed in directly.
        /// </summary>
        public static Authenticator Create(IConfigDataProvider config) =>
            new Authenticator(config, CertificateRegister.Create());

        internal Authenticator(IConfigDataProvider config, CertificateRegister certificateRegister)
        {
            _config = config;
            _certificateRegister = certificateRegister;
            // Certificate can be null here: no software file path is configured, or the configured
            // stick id has no driver in the register. StorePin, CorrectPinGiven and PinIsValid
            // dereference it, so they need a non-null certificate.
            Certificate = GetActiveCertificate();
        }

        public ICertificate Certificate { get; private set; }

        public void StorePin(IDataServer dataServer)
        {
            // A null result leaves the configuration untouched, so an unset PIN never clears a
            // stored one; RemovePin does that.
            var tmpPin = StringUtil.SecureStringToString(Certificate.Pin);
            
            if (tmpPin != null)
            {
                _config.Pin = tmpPin;
                _config.Save(dataServer);
            }
        }

        public void RemovePin(IDataServer dataServer)
        {
            // The cleared PIN is written through the data server at once, not deferred.
            _config.Pin = null;
            _config.Save(dataServer);
        }

        /// <summary>
        /// A software certificate counts as reachable when its key store file exists. Every other
        /// case takes the stick path. A null certificate or a non-stick type becomes null after the
        /// as-cast, and EstablishLinkForStickCertificate reports that as false.
        /// </summary>
        public bool CanEstablishLink => Certificate is SoftwareCertificate
            ? EstablishLinkForSoftwareCertificate(Certificate)
            : EstablishLinkForStickCertificate(Certificate as StickCertificate);

        public bool PinIsStored => _config.PinIsStored;

        public bool CorrectPinGiven
        {
            get
            {
                // A PIN already confirmed on the certificate returns true with no provider call. A
                // missing PIN returns false, also without calling the provider.
                if (Certificate.PinIsValid)
                {
                    return true;
                }
                
                return Certificate.Pin != null && PinIsValid();
            }
        }

        public bool PinIsValid(string pin)
        {
            // The PIN is assigned before validation, so it stays on the certificate even when the
            // result is false. This overload is the handler attached to the PIN dialog.
            Certificate.SetPin(pin);
            return PinIsValid();
        }

        public bool IsAuthentified(IDataServer dataServer)
        {
            // A valid PIN skips the dialog. Cancel returns false, and OK returns true. When the
            // user chose to save, StorePin stores the PIN the certificate holds, which the
            // dialog's IsPinValid handler assigns.
            if (CorrectPinGiven)
            {
                return true;
            }

            var result = RetrievePin();

            if (!result.Item1)
            {
                return false;
            }

            var savePin = result.Item3;

            if (savePin)
            {
                StorePin(dataServer);
            }

            return true;
        }

        private ICertificate GetActiveCertificate()
        {
            // Any certificate type other than the two handled ones throws, and the exception
            // leaves the constructor and Create.
            switch (_config.ActiveCertificateType)
            {
                case CertificateType.ElsterBasisZertifikat:
                    return GetActiveSoftwareCertificate();
                case CertificateType.ElsterSpezialZertifikat:
                    return GetActiveStickCertificate();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private ICertificate GetActiveStickCertificate()
        {
            var stickCertificateId = _config.StickCertificate;

            // A stick id missing from the register gives a null or empty driver, and then no
            // certificate at all.
            var driver = GetStickCertificateDriver(stickCertificateId);

            return string.IsNullOrEmpty(driver)
                ? null
                : new StickCertificate(stickCertificateId,
                                       driver,
                                       _config.GetActiveCertificateProperties(),
                                       GetPin(_config));
        }

        private ICertificate GetActiveSoftwareCertificate()
        {
            var filePath = GetActiveSoftwareCertificateFilePath(_config);

            return string.IsNullOrEmpty(filePath)
                ? null
                : new SoftwareCertificate(filePath,
                                          _config.GetActiveCertificateProperties(),
                                          GetPin(_config));
        }

        private static string GetActiveSoftwareCertificateFilePath(IConfigDataProvider config)
        {
            // Only the first configured software certificate is used; with no entry the path is
            // null and no certificate is created.
            return config.FirstSoftwareCertificate?.Value;
        }

        private string GetStickCertificateDriver(string stickCertificateId)
        {
            // SingleOrDefault throws InvalidOperationException if two register entries share the
            // id; no match gives null, and so a null driver.
            var stickCertificate =
                _certificateRegister.StickCertificates.SingleOrDefault(s => s.Item1 == stickCertificateId);

            return stickCertificate?.Item2;
        }

        private static bool EstablishLinkForSoftwareCertificate(ICertificate certificate)
        {
            // Only the file's existence is tested, not its content or the PIN.
            if (File.Exists(certificate.KeyStore))
            {
                return true;
            }

            Log.Debug(CultureInfo.InvariantCulture,
                      "Cannot establish link to {0}",
                      certificate.KeyStore);

            return false;
        }

        private static bool EstablishLinkForStickCertificate(StickCertificate stickCertificate)
        {
            var ericProvider = new EricProvider();
            // A null stick skips the provider call, and the log then shows empty placeholders.
            if (stickCertificate != null && ericProvider.CanEstablishLink(stickCertificate))
            {
                return true;
            }

            Log.Debug(CultureInfo.InvariantCulture,
                      "Cannot establish link to {0} ({1})",
                      stickCertificate?.KeyStore,
                      stickCertificate?.Name);

            return false;
        }

        private static string GetPin(IConfigDataProvider config)
        {
            // The PIN is used only when configuration marks it as stored, even if a Pin value is
            // present.
            return config.PinIsStored
                       ? config.Pin
                       : null;
        }

        private bool PinIsValid()
        {
            // The result is the certificate's PinIsValid as it stands after UpdateCredentials has
            // run with the current PIN.
            new EricProvider().UpdateCredentials(Certificate);
            return Certificate.PinIsValid;
        }

        private Tuple<bool, string, bool> RetrievePin()
        {
            // Results are copied into the tuple before the using block disposes the dialog. Any
            // result other than OK yields (false, null, false).
            using (var pinDialog = CreatePinDialog())
            {
                pinDialog.IsPinValid += PinIsValid;
                pinDialog.ShowDialog();

                return pinDialog.DialogResult == System.Windows.Forms.DialogResult.OK
                           ? new Tuple<bool, string, bool>(true,
                                                           pinDialog.Pin,
                                                           pinDialog.SavePin)
                           : new Tuple<bool, string, bool>(false, null, false);
            }
        }

        private PinDialog CreatePinDialog()
        {
            var stickCertificate = Certificate as StickCertificate;

            return new PinDialog
                       {
                           CertificateName = stickCertificate?.Name ?? Path.GetFileName(Certificate.KeyStore),
                           CertificateType = GetCertificateTypeName()
                       };
        }

        private string GetCertificateTypeName()
        {
            // Every certificate that is not a stick is labelled as a software certificate.
            return !(Certificate is StickCertificate)
                       ? "ELSTER-Basis (Software-Zertifikat)"
                       : "ELSTER-Spezial (Sicherheitsstick)";
        }
    }
}
