/*
 * Runs a caller-supplied transmission on a pool thread and reports its progress to a dialog. Each
 * announced case gets a status line, and its result callback adds a result line, counts failures
 * and collects ELSTER info. Every dialog update is posted through OnDialog, so calls from worker
 * threads reach the dialog's own thread. When the transmission ends, Finish either closes the
 * dialog or marks it finished, and a caught exception can then be rethrown with
 * RethrowExexcutionException.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using Lannetra.Components.Elster.Transmission.Dialog.View;
using Lannetra.Components.Elster.TransmissionInterfaces;

namespace Lannetra.Components.Elster.Transmission.Dialog
{
    /// <summary>
    /// Runs a transmission in the background and shows its cases and results in the dialog. When
    /// the run is over the user closes the dialog; an ELStAM run without failures closes it itself.
    /// </summary>
    public class TransmissionDialogController
    {
        private readonly TransmissionDialog _dialog;
        private readonly int _numberOfTransmissions;
        private readonly string _dataPath;
        private readonly string _appId;
        private readonly bool _isElstamTransmission;
        private readonly StringBuilder _elsterInfo = new StringBuilder();
        private Exception _executionException;
        /// <summary>
        /// Counts the HandleTransmissionInfo calls; PerformAsync does not reset it.
        /// </summary>
        private int _transmissions;
        /// <summary>
        /// Counts the exception of the transmission and every unsuccessful result; at zero, an
        /// ELStAM run closes the dialog itself.
        /// </summary>
        private int _failures;

        public TransmissionDialogController(TransmissionDialog dialog, int numberOfTransmissions, string dataPath, string appId, bool isElstamTransmission)
        {
            _dialog = dialog;
            _numberOfTransmissions = numberOfTransmissions;
            _dataPath = dataPath;
            _appId = appId;
            _isElstamTransmission = isElstamTransmission;
        }

        public string ElsterInfo => _elsterInfo.ToString();

        /// <summary>
        /// Starts the transmission; the task ends with it. An exception of the transmission is kept
        /// for RethrowExexcutionException.
        /// </summary>
        public Task PerformAsync(Action transmit)
        {
            _executionException = null;
            _failures = 0;
            OnDialog(() => _dialog.ShowStatus("Die Steuerdaten werden übermittelt …"));

            // Finish is posted after transmit returns or throws, so the task completes normally
            // even when the transmission fails.
            return Task.Run(() =>
                {
                    try
                    {
                        transmit();
                    }
                    catch (Exception e)
                    {
                        _executionException = e;
                        _failures++;
                        OnDialog(() => _dialog.AddLine("Fehler: " + e.Message));
                    }

                    OnDialog(Finish);
                });
        }

        public void RethrowExexcutionException()
        {
            if (_executionException != null)
            {
                // ExceptionDispatchInfo keeps the original stack trace, which a plain throw would
                // replace.
                ExceptionDispatchInfo.Capture(_executionException).Throw();
            }
        }

        public void HandleTransmissionInfo(ITransmissionInfo transmissionInfo)
        {
            _transmissions++;
            // The number is copied to a local so the posted status shows the count at this call,
            // not a later one.
            var number = _transmissions;
            // Math.Max keeps the total from falling below the count: with 3 announced, the fourth
            // case shows "4 von 4".
            OnDialog(() => _dialog.ShowStatus($"Übermittlung {number} von {Math.Max(_numberOfTransmissions, number)}: {transmissionInfo.Description}"));

            // The counters and the ELSTER info are updated on the thread that raises the callback;
            // only the dialog calls are posted.
            transmissionInfo.ResultCallback += result =>
                {
                    if (!result.WasSuccessful)
                    {
                        _failures++;
                    }

                    if (!string.IsNullOrEmpty(result.ElsterInfo))
                    {
                        _elsterInfo.AppendLine(result.ElsterInfo);
                    }

                    // When the result is not an ITransmissionFailure, the error code after
                    // "Fehler" is empty.
                    var line = result.WasSuccessful
                                   ? result.Message
                                   : $"{transmissionInfo.Description}: Fehler {(result as ITransmissionFailure)?.ErrorCode}\r\n{result.Message}";
                    OnDialog(() =>
                        {
                            _dialog.AddLine(line);
                            _dialog.StepProgress();
                        });
                };
        }

        public void CloseTransmissionDialog()
        {
            OnDialog(_dialog.Close);
        }

        private void Finish()
        {
            // Finish runs on the dialog's thread, so it calls the dialog directly.
            if (_isElstamTransmission && _failures == 0)
            {
                _dialog.Close();
                return;
            }

            _dialog.SetFinished(_failures == 0
                                    ? "Die Übermittlung ist abgeschlossen."
                                    : "Die Übermittlung ist abgeschlossen. Nicht alle Steuerdaten wurden übermittelt.");
        }

        /// <summary>
        /// Runs the action on the dialog's thread, unless the dialog is not (or no longer) open.
        /// </summary>
        private void OnDialog(Action action)
        {
            // BeginInvoke needs a window handle; without one, the update is dropped.
            if (_dialog.IsDisposed || !_dialog.IsHandleCreated)
            {
                return;
            }

            // The dialog can close between the check and the call, which makes BeginInvoke throw
            // InvalidOperationException.
            try
            {
                _dialog.BeginInvoke(action);
            }
            catch (InvalidOperationException)
            {
                // closed meanwhile
            }
        }
    }
}
