/*
 * Shows the transmission dialog and runs a transmit action through its
 * TransmissionDialogController once the dialog is shown. ShowDialog blocks the caller for the
 * dialog's lifetime. ShowDialogNonBlocking runs the dialog on a separate STA thread and returns
 * when the transmit task has finished, leaving the dialog open until BlockUntilDialogIsClosed
 * waits for it. _controller is recreated with each new dialog and carries transmission infos, the
 * close request and the ELSTER info text. After each run the controller's
 * RethrowExexcutionException is called on the caller's thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Lannetra.Components.Elster.Transmission.Dialog;
using Lannetra.Components.Elster.Transmission.Dialog.View;
using Lannetra.Components.Elster.TransmissionInterfaces;
using VALVAVEL.Core.Diagnostics.LoggingV4;

namespace Lannetra.Components.ElsterController
{
    internal class TransmissionDialogWrapper : IDisposable
    {
        /// <summary>
        /// Null until a dialog is created, and later replaced by the newest dialog's controller;
        /// HandleTransmissionInfo and CloseTransmissionDialog need it to be non-null.
        /// </summary>
        private TransmissionDialogController _controller;
        private readonly string _dataPath;
        private readonly string _appId;
        private readonly int _numOfTransmissions;
        private readonly bool _isElstamTransmission;
        private Task _transmissionDialogTask;
        private bool _disposed;

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public TransmissionDialogWrapper(string dataPath, string appId,
                                         int numberOfTransmissions, bool isElstamTransmission)
        {
            Log.Debug("TransmissionDialogWrapper dataPath: {0}", dataPath);
            Log.Debug("isElstamTransmission: {0}", isElstamTransmission);

            _dataPath = dataPath;
            _appId = appId;
            _numOfTransmissions = numberOfTransmissions;
            _isElstamTransmission = isElstamTransmission;
        }

        public void ShowDialog(Action transmit)
        {
            var dialog = CreateAndInitializeDialog();

            // Transmission starts only once the dialog is on screen, so the controller has a
            // visible dialog to update.
            void OnDialogShown(object s, EventArgs e) =>
                _controller.PerformAsync(transmit);

            dialog.Shown += OnDialogShown;

            dialog.ShowDialog();

            // ShowElsterInfo runs only when this call returns normally.
            _controller.RethrowExexcutionException();

            ShowElsterInfo();
        }

        /// <summary>
        /// Zeigt den Transmission-Dialog ohne zu blockieren an.
        /// </summary>
        public void ShowDialogNonBlocking(Action transmit)
        {
            // The first call creates the dialog on an STA thread; later calls reuse the open
            // dialog's controller and just run transmit again.
            if (_controller == null)
            {
                // Signalled in the Shown handler after transmissionTask is assigned, so the
                // calling thread reads the task only once it exists.
                AutoResetEvent transmissionTaskInitialized = new AutoResetEvent(false);
                Task transmissionTask = null;

                _transmissionDialogTask = StartStaTask(() =>
                    {
                        var dialog = CreateAndInitializeDialog();

                        void OnDialogShown(object s, EventArgs e)
                        {
                            transmissionTask = _controller.PerformAsync(transmit);
                            transmissionTaskInitialized.Set();
                        }

                        dialog.Shown += OnDialogShown;
                        dialog.ShowDialog();
                    });

                // A dialog thread that fails before Shown ends its task instead of setting the event.
                WaitHandle.WaitAny(new[] { transmissionTaskInitialized, ((IAsyncResult)_transmissionDialogTask).AsyncWaitHandle });
                // If the dialog thread failed, GetResult rethrows its exception here on the
                // calling thread.
                if (_transmissionDialogTask.IsFaulted)
                    _transmissionDialogTask.GetAwaiter().GetResult();
                // If the dialog thread ended without raising Shown, transmissionTask stays null
                // and nothing is awaited.
                transmissionTask?.Wait();
            }
            else
            {
                var transmissionTask = _controller.PerformAsync(transmit);
                transmissionTask?.Wait();
            }

            _controller.RethrowExexcutionException();
        }

        /// <summary>
        /// Blockiert den ausführenden Thread so lange bis der zuvor non-blocking angezeigte dialog vom Benutzer geschlossen wurde.
        /// Hat keinen Effekt, falls kein non-bloke dialog angezeigt wird.
        /// </summary>
        public void BlockUntilDialogIsClosed()
        {
            // Only the non-blocking path sets this task; ShowDialog has already shown the info
            // itself.
            if (_transmissionDialogTask != null)
            {
                _transmissionDialogTask.Wait();
                ShowElsterInfo();
            }
        }

        private Form CreateAndInitializeDialog()
        {
            var transmissionDialog = new TransmissionDialog();
            transmissionDialog.SetNumberOfTransmissions(_numOfTransmissions);

            // Each new dialog gets its own controller, and the previous reference is dropped.
            _controller = new TransmissionDialogController(transmissionDialog, _numOfTransmissions, _dataPath, _appId, _isElstamTransmission);
            return transmissionDialog;
        }

        public void HandleTransmissionInfo(ITransmissionInfo transmissionInfo)
        {
            _controller.HandleTransmissionInfo(transmissionInfo);
        }

        public void CloseTransmissionDialog()
        {
            _controller.CloseTransmissionDialog();
        }

        private void ShowElsterInfo()
        {
            var elsterInfo = _controller.ElsterInfo;
            if (!string.IsNullOrEmpty(elsterInfo))
            {
                ElsterInfoDialog.Show(elsterInfo);
            }
        }

        private static Task StartStaTask(Action func)
        {
            // The TaskCompletionSource lets a plain thread report completion or failure as a Task;
            // STA is set because Windows Forms dialogs need a single-threaded apartment.
            var tcs = new TaskCompletionSource<object>();
            var thread = new Thread(() =>
            {
                try
                {
                    func();
                    tcs.SetResult(null);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return tcs.Task;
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

            // Without a controller nothing is closed, and _disposed stays false.
            if (_controller == null)
            {
                return;
            }

            if (disposing)
            {
                // Closes the dialog through the controller; the STA dialog task is not awaited
                // here.
                _controller.CloseTransmissionDialog();
                _controller = null;
            }

            _disposed = true;
        }
    }
}
