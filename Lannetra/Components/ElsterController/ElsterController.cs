/*
 * Sends pending send cases in three steps. First it authenticates once, choosing the certificate,
 * running the configuration tool when none is reachable and asking for the PIN. Then it opens the
 * transmission dialog and runs Transmit inside it. Transmit opens a data server, asks for proxy
 * credentials when needed and loads the send cases. It passes each transmission info to the dialog
 * and collects success and an error code through result callbacks. _authenticator and
 * _transmissionDialog are created on first use and reused by later calls on the same instance.
 * _transmissionCancelled and _errorCode carry the outcome back to the public methods, which turn
 * it into return codes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Lannetra.Components.Elster.DataProvider;
using Lannetra.Components.Elster.DataServer;
using Lannetra.Components.Elster.DbDeclarations;
using Lannetra.Components.Elster.Transmission;
using Lannetra.Components.Elster.Transmission.Provider;
using Lannetra.Components.ElsterFalconDataServer;
using Lannetra.Components.ElsterInternals;
using Lannetra.Components.ElsterUiLibrary;
using Lannetra.Components.ElsterUtilities;
using VALVAVEL.Core.Diagnostics.LoggingV4;

namespace Lannetra.Components.ElsterController
{
    public class ElsterController : IDisposable
    {
        /// <summary>
        /// Created on first use and kept, so its transmission count and ELSTAM flag come from the
        /// first call.
        /// </summary>
        private TransmissionDialogWrapper _transmissionDialog;
        /// <summary>
        /// Null until IsAuthentified succeeds; each failing path resets it to null so the next call
        /// authenticates again.
        /// </summary>
        private IAuthenticator _authenticator;
        private readonly string _dataPath;
        private readonly string _appId;
        /// <summary>
        /// Set on failed authentication, a cancelled proxy dialog or no send cases, and otherwise
        /// from the collected results after a run.
        /// </summary>
        private bool _transmissionCancelled;
        /// <summary>
        /// Cleared at the start of each Transmit; holds the latest failure code, or -1 when that
        /// code is not numeric.
        /// </summary>
        private int? _errorCode;
        private bool _disposed;

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public ElsterController(string appId, string dataPath)
        {
            _appId = appId;
            _dataPath = dataPath;
        }

        public void TransmitAllSendCasesFromOutbox()
        {
            Log.Info("Start transmission from outbox");
            // The outcome is kept only in _transmissionCancelled; this method returns nothing.
            StartTransmission(true);
        }

        public int TransmitAllSendCases()
        {
            Log.Info("Start direct transmission");
            StartTransmission(false);

            // Returns -1 when authentication failed or the run ended as cancelled or failed, and 0
            // otherwise.
            return _transmissionCancelled
                       ? -1
                       : 0;
        }

        public int TransmitElstam(string commaSeparatedList)
        {
            Log.Info("Start transmission for Elstam");
            // The ELSTAM path suppresses the stored-case message and passes the list on for the
            // temporary PIN handling.
            if (!IsAuthentified(true, commaSeparatedList))
            {
                return -1;
            }

            InitializeTransmission(true);

            _transmissionDialog.ShowDialogNonBlocking(
                () => Transmit(false));

            // On success the method returns 0 at once while the dialog may still be open on its
            // own thread; only the failure path waits for the user to close it.
            if (!_transmissionCancelled)
            {
                return 0;
            }

            _transmissionDialog.BlockUntilDialogIsClosed();

            // Shows a ten-step progress bar, advancing one step every 10 ms (about 100 ms in
            // total), then disposes it before the return code is computed.
            var progressBar = new ProgressBar();
            progressBar.Minimum = 0;
            progressBar.Maximum = 10;
            progressBar.Step = 1;
            progressBar.Show();

            for (var i = 0; i < 10; i++)
            {
                progressBar.PerformStep();
                Thread.Sleep(10);
            }

            progressBar.Dispose();

            return ElstamReturnCodeMagic();
        }

        private void StartTransmission(bool deliveredByOutbox)
        {
            // Failed authentication sets the cancel flag and skips the dialog entirely.
            if (!IsAuthentified(false))
            {
                _transmissionCancelled = true;
                return;
            }

            InitializeTransmission(false);

            // Blocks until the dialog closes; the wrapper starts Transmit once the dialog is
            // shown.
            _transmissionDialog.ShowDialog(
                () => Transmit(deliveredByOutbox));
        }

        private void InitializeTransmission(bool isElstamTransmission)
        {
            // An existing wrapper is reused unchanged, whatever isElstamTransmission this call
            // passes.
            if (_transmissionDialog != null)
            {
                return;
            }
            // GetNumberOfTransmission opens its own data server to count the send case GUIDs.
            _transmissionDialog = new TransmissionDialogWrapper(_dataPath,
                                                                _appId,
                                                                GetNumberOfTransmission(),
                                                                isElstamTransmission);
        }

        private void Transmit(bool deliveredByOutbox)
        {
            Log.Trace("Start async transmission");
            _errorCode = null;

            using (IDataServer dataServer = DataServerProvider.GetInitializedDataServer(_dataPath))
            {
                var repo = new SendCaseRepository(dataServer);
                // Any proxy credential prompt happens before a send case is loaded.
                GetProxyUserPassword(repo);

                if (repo.Proxy != null)
                {
                    // Both values null is what RetrieveProxyUserPassword returns when its dialog
                    // is not confirmed with OK, so it is treated as a cancel.
                    if (repo.Proxy.ProxyNeedsAuthentification && repo.Proxy.User == null &&
                        repo.Proxy.Password == null)
                    {
                        Log.Debug("Proxy authentication dialog has been cancelled by user");
                        MessageBox.Show(GetCancelMessage(),
                                        Properties.Resources.ElsterController_Transmit_Tallatix_ELSTER_Steuerdatenübertragung,
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Exclamation);

                        _transmissionCancelled = true;
                        _transmissionDialog.CloseTransmissionDialog();
                        return;
                    }
                }

                var controller = new TransmissionController(repo, _dataPath, deliveredByOutbox);
                controller.LoadSendCases();

                // With nothing to send the run counts as cancelled, which makes
                // TransmitAllSendCases return -1.
                if (!controller.HasSendCases)
                {
                    Log.Debug("No send cases given");
                    _transmissionCancelled = true;
                    _transmissionDialog.CloseTransmissionDialog();
                    return;
                }

                // Set before the loop so that an exception during enumeration leaves the run
                // counted as failed; only a finished loop replaces it.
                _transmissionCancelled = true;
                var everythingSucceeded = true;

                foreach (var transmissionInfo in controller.Transmit(_authenticator.Certificate))
                {
                    _transmissionDialog.HandleTransmissionInfo(transmissionInfo);
                    // Each reported result is ANDed into everythingSucceeded, so one failure makes
                    // it false for good, and each result may update _errorCode.
                    transmissionInfo.ResultCallback += result =>
                        {
                            everythingSucceeded &= result.WasSuccessful;
                            SetErrorCode(result);
                        };
                }

                // Reflects the callbacks that have run by this point.
                _transmissionCancelled = !everythingSucceeded;

                // Counts ELSTER request-material cases still in Processing; the GUID list output
                // is discarded.
                dataServer.GetGuidListWithStatusAndTaxType(ElsterDbDeclarations.StatusIDs.Processing,
                                                           ElsterDbDeclarations.TaxType.ElsterRequestMaterial,
                                                           string.Empty,
                                                           out _,
                                                           out var elsterRequestMaterialTransmissions);

                // The falcon database is cleared only when no request-material case is still
                // processing and its file exists under the Elster folder of the data path.
                if (elsterRequestMaterialTransmissions == 0
                    && File.Exists(Path.Combine(_dataPath, "Elster", FalconDataServer.GetDbName())))
                {
                    using (IFalconDataServer falconDataServer = FalconDataServerProvider.GetInitializedDataServer(_dataPath))
                    {
                        try
                        {
                            falconDataServer.Initialize();
                            falconDataServer.ClearDatabase();
                        }
                        catch (ArgumentException e)
                        {
                            // Only ArgumentException is logged and swallowed; any other exception
                            // leaves Transmit.
                            Log.Info("Clearing falcon database failed: {0}", e.Message);
                        }
                    }
                }
            }

            Log.Trace("Finished async transmission");
        }

        private void SetErrorCode(ITransmissionResult result)
        {
            // Only failures that implement ITransmissionFailure change the code, and a later
            // failure overwrites an earlier one. For example "123" gives 123, while "abc" gives
            // -1.
            if (result.WasSuccessful)
            {
                return;
            }

            var errorResult = result as ITransmissionFailure;

            if (errorResult == null)
            {
                return;
            }

            if (int.TryParse(errorResult.ErrorCode, out var errorCode))
            {
                _errorCode = errorCode;
            }
            else
            {
                _errorCode = -1;
            }

            Log.Debug("errorCode: {0}", _errorCode);
        }

        private string GetCancelMessage()
        {
            var message = Properties.Resources.ElsterController_Transmit_Proxy_Authy_Dialog_Cancelled;

            // ToLower uses the current culture. The appended German note names where the send case
            // was placed: one place for "lg", another for "bh" and "qb", and the outbox for any
            // other id.
            switch (_appId.ToLower())
            {
                case "lg":
                    message += "\r\nDer Steuerdatenfall wurde zu 'ELSTER offene Vorgänge' in der Antwortzentrale gelegt.";
                    break;
                case "bh":
                case "qb":
                    message += "\r\nDer Steuerdatenfall wurde zu 'Offene Vorgänge' in der ELSTER Zentrale gelegt.";
                    break;
                default:
                    message += "\r\nDer Steuerdatenfall wurde in den 'Ausgangskorb' der ELSTER Zentrale gelegt.";
                    break;
            }

            return message;
        }

        private bool IsAuthentified(bool suppressMessages, string commaSeparatedList = "")
        {
            // A cached authenticator returns at once, so the PIN and list handling below runs only
            // on the first successful call per instance.
            if (_authenticator != null)
            {
                return true;
            }

            using (var dataServer = DataServerProvider.GetInitializedDataServer(_dataPath))
            {
                // Created before the certificate check because InitializeCertificate reads it and
                // may replace it.
                _authenticator = Authenticator.Create(ConfigDataProvider.Create(dataServer));

                if (!InitializeCertificate(dataServer))
                {
                    Log.Debug("No certificate given");
                    _transmissionCancelled = true;
                    _authenticator = null;
                    return false;
                }

                // This may show the PIN dialog; the message about the stored send case is
                // suppressed on the ELSTAM path.
                if (!_authenticator.IsAuthentified(dataServer))
                {
                    if (!suppressMessages)
                    {
                        ShowStoredTaxCaseInformation(_appId);
                    }

                    Log.Debug("Not authentified");
                    _transmissionCancelled = true;
                    _authenticator = null;
                    return false;
                }

                // A permanently stored PIN skips the list handling.
                // Options.IsElstamPinSetTemporarily is reached through the Options type, so it
                // outlives this controller instance.
                if (_authenticator.PinIsStored && !Options.IsElstamPinSetTemporarily)
                {
                    return true;
                }

                if (!string.IsNullOrEmpty(commaSeparatedList))
                {
                    // The list string is used as the key for the "Data" field, and XElement.Parse
                    // throws if the value is not valid XML.
                    dataServer.GetField(commaSeparatedList, "Data", out var xmlString);

                    var xmlData = XElement.Parse(xmlString);

                    // A change-list pickup for a request ticket stores the current PIN and marks
                    // it as temporary. A later pickup for the employer tax number removes it and
                    // clears the mark. Both checks read the same XML, so a document matching both
                    // does both in one call.
                    if (SendCaseSpecifica.IsElstamAenderungsListenAbholungZumAnforderungsticket(xmlData))
                    {
                        _authenticator.StorePin(dataServer);
                        Options.IsElstamPinSetTemporarily = true;
                    }

                    if (Options.IsElstamPinSetTemporarily
                        && SendCaseSpecifica.IsElstamAenderungsListenAbholungZurArbeitgebersteuernummer(xmlData))
                    {
                        _authenticator.RemovePin(dataServer);
                        Options.IsElstamPinSetTemporarily = false;
                    }
                }
            }

            return true;
        }

        private bool InitializeCertificate(IDataServer dataServer)
        {
            // A reachable certificate returns true. An unreachable stick shows a message and
            // returns false. An unreachable software certificate needs OK to continue, and a
            // missing certificate goes straight to the configuration tool.
            if (_authenticator.Certificate != null)
            {
                if (_authenticator.CanEstablishLink)
                {
                    return true;
                }

                if (_authenticator.Certificate.GetType() == typeof(StickCertificate))
                {
                    ElsterTaskDialogs.ShowNoCertificateStickDialog();
                    return false;
                }
                if (ElsterTaskDialogs.ShowNoCertificateDialog() != DialogResult.OK)
                {
                    return false;
                }
            }

            // Any nonzero result from the configuration tool aborts.
            if (RunElsterConfig(_appId, _dataPath) != 0)
            {
                return false;
            }

            // Reloads configuration so the certificate chosen in the tool is used; this replaces
            // the authenticator created in IsAuthentified.
            _authenticator = Authenticator.Create(ConfigDataProvider.Create(dataServer));

            return _authenticator.Certificate != null && _authenticator.CanEstablishLink;
        }

        private static void GetProxyUserPassword(ISendCaseRepository repo)
        {
            if (repo.Proxy == null)
            {
                return;
            }
            
            if (!repo.Proxy.ProxyNeedsAuthentification)
            {
                return;
            }

            // On cancel both values become null, which Transmit detects and treats as a cancel.
            var result = RetrieveProxyUserPassword();

            repo.Proxy.User = result.Item1;
            repo.Proxy.Password = result.Item2;
        }

        private static Tuple<string, string> RetrieveProxyUserPassword()
        {
            using (var pinDialog = new ProxyDialog())
            {
                pinDialog.ShowDialog();

                return pinDialog.DialogResult == DialogResult.OK
                           ? new Tuple<string, string>(pinDialog.User,
                                                       pinDialog.Password)
                           : new Tuple<string, string>(null, null);
            }
        }

        private int GetNumberOfTransmission()
        {
            using (var dataServer = DataServerProvider.GetInitializedDataServer(_dataPath))
            {
                var config = ConfigDataProvider.Create(dataServer);
                return config.SendCaseGuids.Count();
            }
        }

        private static int RunElsterConfig(string appId, string dataPath)
        {
            Log.Trace("Entering RunElsterConfig form");
            Log.Debug("dataPath: {0}", dataPath);

            // The wait cursor is reset in finally even if the tool throws.
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                return Helper.RunElsterConfig(appId, dataPath);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        private int ElstamReturnCodeMagic()
        {
            // No recorded failure code gives -1.
            if (_errorCode == null)
            {
                return -1;
            }

            // These five codes map to -7, and any other code is returned unchanged; for example 42
            // gives 42.
            switch (_errorCode.Value)
            {
                case 610101278:
                case 610101271:
                case 610101276:
                case 610101283:
                case 610101284:
                    return -7;
                default:
                    return _errorCode.Value;
            }
        }

        private static void ShowStoredTaxCaseInformation(string appId)
        {
            string outboxText;
            switch (appId.ToLower())
            {
                case "lg":
                    outboxText = "in den “Offenen Vorgängen“ der Antwortzentrale";
                    break;
                case "bh":
                case "qb":
                    outboxText = "in den “Offenen Vorgängen“ der ELSTER Zentrale";
                    break;
                default:
                    outboxText = "im “Ausgangskorb“ der ELSTER Zentrale";
                    break;
            }

            var content = $"Die Daten wurden nicht versendet. Es wurde jedoch {outboxText} ein Sendevorgang angelegt. Dort können Sie erneut den Versand dieser Daten aufrufen.";

            // IntPtr.Zero passes no owner window to the dialog.
            ElsterTaskDialogs.ShowTaxCasePutToOutboxTaskDialog(IntPtr.Zero, content, "ELSTER");
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // .NET Dispose pattern to be CA1063 conform (see https://docs.microsoft.com/de-de/dotnet/standard/garbage-collection/implementing-dispose)
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            // Without a wrapper there is nothing to release, and _disposed stays false.
            if (_transmissionDialog == null)
            {
                return;
            }

            if (disposing)
            {
                // The wrapper is released only on the Dispose() path, not when disposing is false.
                _transmissionDialog.Dispose();
            }

            _disposed = true;
        }
    }
}
