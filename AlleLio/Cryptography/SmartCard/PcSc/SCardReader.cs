namespace AlleLio.Cryptography.SmartCard.PcSc {
    using System;
    using System.Text;

    /// <summary>
    /// Represents a connection to a PC/SC smartcard reader.
    /// </summary>
    [Serializable]
    public class SCardReader : IDisposable {
        #region Data parts

        /// <summary>
        /// The <see cref="SmallSCardResourceManager"/> instance which is used while reader is used.
        /// </summary>
        private SmallSCardResourceManager i_ResourceManager;

        /// <summary>
        /// Here we store the name of the reader which is used for this instance.
        /// </summary>
        private string i_ReaderName = string.Empty;

        // <summary>
        // This field contains the access mode used to connect to the smartcard.
        // </summary>
        private SCardAccessMode i_AccessMode = SCardAccessMode.Exclusive;

        //// <summary>
        // Here we store the protocol which is currently used.
        // </summary>
        private SCardProtocolIdentifiers i_CurrentProtocol = SCardProtocolIdentifiers.T1;

        /// <summary>
        /// Contains the context pointer which is used for the transactions with the smartcard.
        /// </summary>
        private IntPtr i_Context = IntPtr.Zero;

        /// <summary>
        /// Error code returned by last operation.
        /// </summary>
        private uint i_LastError;

        //// <summary>
        // Timeout for transmit operation.
        // </summary>
        private int i_TimeoutMilliseconds = 10000;

        #endregion // Data parts

        /// <summary>
        /// The resource manager must already hold an established context. Connecting is a separate
        /// step.
        /// </summary>
        public SCardReader(SmallSCardResourceManager resourceManager) {
            if (resourceManager == null) {
                throw new ArgumentNullException("resourceManager");
            }
            else if (resourceManager.Context == IntPtr.Zero) {
                throw new Exception("Context of ResourceManager not established!");
            }

            this.i_ResourceManager = resourceManager;
        }

        /// <summary>
        /// Here we expose the resource manager used by this reader instance.
        /// </summary>
        public SmallSCardResourceManager ResourceManager {
            get {
                return i_ResourceManager;
            }
        }

        /// <summary>
        /// Returns true, if the reader is connected in a smartcard.
        /// </summary>
        public bool IsConnected {
            get {
                //
                // No context available.
                if (i_Context == IntPtr.Zero) {
                    return false;
                }
                else {
                    //
                    // Return status state of connection.
                    SCardProtocolIdentifiers TheProtocol;
                    byte[] TheATR;

                    // Only the Specific state, where the card is ready for a protocol, counts as
                    // connected.
                    return this.Status(out TheProtocol, out TheATR) == SCardReaderState.Specific;
                }
            }
        }

        /// <summary>
        /// Here we expose the last error code this reader recognized.
        /// </summary>
        public uint ErrorCode {
            get {
                return i_LastError;
            }
        }

        /// <summary>
        /// Here we expose the name of the reader this instance was instantiated against.
        /// </summary>
        public string ReaderName {
            get {
                return i_ReaderName;
            }
        }

        /// <summary>
        /// Here we expose the protocol which is currently used.
        /// </summary>
        public SCardProtocolIdentifiers CurrentProtocol {
            get {
                return i_CurrentProtocol;
            }
        }

        /// <summary>
        /// Here we expose the transactions access mode which is used.
        /// </summary>
        public SCardAccessMode CurrentAccessMode {
            get {
                return i_AccessMode;
            }
        }

        /// <summary>
        /// Connect the smartcard reader to a known reader using a defined protocol.
        /// </summary>
        /// <param name="readerName">The name of reader to use.</param>
        /// <param name="accessMode">The access mode to use.</param>
        /// <param name="protocolIdentifier">The protocol to use with the connection.</param>
        /// <param name="errorCode">The error code returned by the operation.</param>
        /// <returns>Returns true, if connection was successfully established. When all parameters were valid, this method returns false if a reader with name <paramref name="readerName"/> cannot be found.</returns>
        public bool Connect(string readerName, SCardAccessMode accessMode, SCardProtocolIdentifiers protocolIdentifier, out uint errorCode) {
            if (readerName == null) {
                throw new ArgumentNullException("readerName");
            }

            this.i_ReaderName = readerName;
            this.i_AccessMode = accessMode;
            this.i_CurrentProtocol = protocolIdentifier;

            uint TheProtocol;

            // SCardConnect writes the card handle into i_Context, so an earlier handle is
            // released first.
            this.Disconnect(SCardDisposition.LeaveCard);
            errorCode = WinSCard.SCardConnect(this.i_ResourceManager.Context, readerName, (uint)accessMode, (uint)protocolIdentifier, out this.i_Context, out TheProtocol);
            //
            // Connection was successfully establised.
            if (errorCode == 0 && this.i_Context != IntPtr.Zero) {
                this.i_ReaderName = readerName;
                this.i_CurrentProtocol = (SCardProtocolIdentifiers)TheProtocol;

                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Reset the smartcard.
        /// </summary>
        public void Reset() {
            // Uses the stored access mode and protocol through SCardReconnect with a reset
            // disposition. A false return is ignored.
            Reconnect(SCardDisposition.ResetCard);
        }

        /// <summary>
        /// Reconnect after a reset operation with the transaction paramaters.
        /// </summary>
        /// <param name="disposition">Disposition on existing connection while reconnect.</param>
        /// <returns></returns>
        public bool Reconnect(SCardDisposition disposition) {
            if (this.i_Context == IntPtr.Zero) {
                //
                // Reconnecting and reset requires to call Connect() first.
                throw new ApplicationException("Smartcard not connected. Reconnection not available.");
            }
            else {
                //
                // Reconnect using old connection parameters.
                uint TheProtocol;

                if (WinSCard.SCardReconnect(this.i_Context, (uint)this.i_AccessMode, (uint)this.i_CurrentProtocol, (uint)disposition, out TheProtocol) == 0) {
                    return true;
                }
                else {
                    return false;
                }
            }
        }

        /// <summary>
        /// Reconnect after a reset operation with the transaction paramaters.
        /// </summary>
        /// <returns></returns>
        public bool Reconnect() {
            // Opens a new connection rather than calling SCardReconnect. It needs a reader name
            // from an earlier Connect call.
            return Connect(this.i_ReaderName, this.i_AccessMode, this.i_CurrentProtocol, out this.i_LastError);
        }

        /// <summary>
        /// Connect the smartcard reader to a known reader using a defined protocol.
        /// </summary>
        /// <param name="readerName">The name of reader to use.</param>
        /// <param name="accessMode">The access mode to use.</param>
        /// <param name="protocolIdentifier">The protocol to use with the connection.</param>
        /// <returns>Returns true, if connection was successfully established. When all parameters were valid, this method returns false if a reader with name <paramref name="readerName"/> cannot be found.</returns>
        public bool Connect(string readerName, SCardAccessMode accessMode, SCardProtocolIdentifiers protocolIdentifier) {
            return this.Connect(readerName, accessMode, protocolIdentifier, out this.i_LastError);
        }

        /// <summary>
        /// Disconnect the reader from the currently connected smartcard.
        /// </summary>
        /// <param name="disposition">Disposition on existing connection while disconnect.</param>
        public void Disconnect(SCardDisposition disposition) {
            //
            // Disconnect from any smartcard.
            if (i_Context != IntPtr.Zero) {
                i_LastError = WinSCard.SCardDisconnect(i_Context, (uint)disposition);
            }

            // The handle is cleared even when SCardDisconnect fails, so the instance always
            // reports itself as disconnected afterwards.
            i_Context = IntPtr.Zero;
        }

        /// <summary>
        /// Start a transaction with the reader. A reader must be connected using the Connect() method before calling this method.
        /// </summary>
        public void BeginTransaction() {
            if (i_Context == IntPtr.Zero) {
                throw new Exception("No smart card reader is connected.");
            }

            i_LastError = WinSCard.SCardBeginTransaction(this.i_Context);

            //
            // The transaction trial failed because of an error.
            //
            if (i_LastError != 0) {
                throw new Exception("BeginTransaction failed!");
            }
        }

        /// <summary>
        /// Ends a transaction started with BeginTransaction. The disposition tells the card what to
        /// do after the transaction.
        /// </summary>
        public void EndTransaction(SCardDisposition disposition) {
            if (this.i_Context == IntPtr.Zero) {
                throw new Exception("No smart card reader is connected.");
            }

            this.i_LastError = WinSCard.SCardEndTransaction(this.i_Context, (uint)disposition);

            //
            // The transaction trial failed because of an error.
            //
            if (this.i_LastError != 0) {
                throw new Exception("EndTransaction failed!");
            }
        }

        /// <summary>
        /// Transmit a byte buffer over the established connection to the smartcard.
        /// </summary>
        /// <param name="command">The command to transmit to the smartcard.</param>
        /// <param name="result">The result out.</param>
        public void Transmit(byte[] command, out byte[] result) {
            TransmitDelegate TheTransmit = new TransmitDelegate(this.TransmitWithoutTimeout);

            //
            // Call asynchron method with timeout while waiting for result.
            IAsyncResult TheResult = TheTransmit.BeginInvoke(command, null, null);

            //
            // Wait for returning state.
            TheResult.AsyncWaitHandle.WaitOne(i_TimeoutMilliseconds, true);

            //
            // Return the result if completed.
            if (TheResult.IsCompleted) {
                result = TheTransmit.EndInvoke(TheResult);
            }
            else {
                throw new TimeoutException("Der Kartenleser " + i_ReaderName + " reagiert nicht.");
            }
        }

        /// <summary>
        /// Transmit a byte buffer over the established connection to the smartcard.
        /// </summary>
        /// <param name="command">The command to transmit to the smartcard.</param>
        /// <returns>The byte buffer which was returned by the card.</returns>
        public byte[] TransmitWithoutTimeout(byte[] command) {
            if (this.i_Context == IntPtr.Zero) {
                throw new Exception("No smart card reader is connected.");
            }

            uint TheReceivedLength;
            // 514 bytes, which is 0x202, is enough for 512 bytes of data plus 2 status bytes.
            byte[] TheReceived = new byte[514];

            WinSCard.SCARD_IO_REQUEST SendPci = new WinSCard.SCARD_IO_REQUEST();
            
            SendPci.dwProtocol = (uint)(this.i_CurrentProtocol);

            WinSCard.SCARD_IO_REQUEST RecvPci = new WinSCard.SCARD_IO_REQUEST();

            RecvPci.dwProtocol = (uint)this.i_CurrentProtocol;

            TheReceivedLength = 0x202;

            this.i_LastError = WinSCard.SCardTransmit(this.i_Context, SendPci, command, (uint) command.Length, RecvPci, TheReceived, ref TheReceivedLength);

            if (i_LastError != 0) {
                // Non-zero PC/SC return codes throw. Card status words such as 6A 82 arrive as
                // normal data and are left to the caller.
                throw new Exception("Transmit failed! Error: 0x" + Convert.ToString(this.i_LastError, 16).PadLeft(16, '0'));
            }

            byte[] Result = new byte[TheReceivedLength];

            Array.Copy(TheReceived, 0, Result, 0, TheReceivedLength);

            return Result;
        }

        /// <summary>
        /// Liefert die ATR des verbundenen Kartenlesers.
        /// </summary>
        /// <returns>Speicher für die ATR-Antwort</returns>
        public byte[] GetAtr() {
            //
            // We need an initialized resource manager to do that task.
            if (this.i_ResourceManager.Context != IntPtr.Zero) {
                //
                // Verify if the resource manager has a valid context.
                if (this.i_ResourceManager.IsValidContext()) {
                    SCStateInfo[] TheStateInfo = new SCStateInfo[1];

                    TheStateInfo[0].ReaderName = this.i_ReaderName;
                    TheStateInfo[0].CurrentState = SCStates.Unaware;

                    // A timeout of 0 with the Unaware state asks for the current state at once
                    // without blocking.
                    this.i_ResourceManager.GetStatusChange(0, TheStateInfo);

                    if (TheStateInfo[0].Atr.Length != 0) {
                        return TheStateInfo[0].Atr;
                    }
                }
            }

            //
            // Returns an empty array by default.
            return new byte[0];
        }

        /// <summary>
        /// Returns the status of the connected reader.
        /// </summary>
        /// <param name="protocol">The protocol which is in used once connected.</param>
        /// <param name="atr">The Answer to reset.</param>
        /// <returns>The reader state.</returns>
        public SCardReaderState Status(out SCardProtocolIdentifiers protocol, out byte[] atr) {
            if (i_Context == IntPtr.Zero) {
                throw new Exception("No smart card reader is connected.");
            }

            uint TheState = 0;
            // The ATR buffer is limited to 32 bytes, and the reader name length is taken from the
            // StringBuilder capacity.
            uint TheProtocol = 0, TheReaderNameLength = 0, TheAtrLength = (uint)32;
            byte[] TheAtr = new byte[(int)TheAtrLength];
            //
            // Reader name returned by GetStatus.
            StringBuilder iReaderName = new StringBuilder(i_ReaderName, i_ReaderName.Length + 2);

            //
            // Using a loop-capacity parameter here to remember the amount of chars
            // which are reserved for the result value.
            uint iReaderNameCapacity = (uint)iReaderName.Capacity;

            //
            // Get the status of the current reader.
            WinSCard.SCardStatus(this.i_Context, iReaderName, ref iReaderNameCapacity, out TheState, out TheProtocol, TheAtr, ref TheAtrLength);
            
            //
            // Filling the return values.
            protocol = (SCardProtocolIdentifiers) TheProtocol;
            atr = new byte[(int)TheAtrLength];

            Array.Copy(TheAtr, 0, atr, 0, TheAtrLength);

            return (SCardReaderState) TheState;
        }

        /// <summary>
        /// Here we expose the name of this instance as its string representation.
        /// </summary>
        public override string ToString() {
            return this.ReaderName;
        }

        #region IDisposable Member

        /// <summary>
        /// Implementation of IPC/SC disposure.
        /// </summary>
        public void Dispose() {
            //
            // Disconnect from smartcard.
            if (this.i_Context != IntPtr.Zero) {
                // Disposing unpowers the card, unlike the LeaveCard disconnects used elsewhere.
                this.Disconnect(SCardDisposition.UnpowerCard);
            }
        }

        #endregion

        /// <summary>
        /// Delegate used to call the transmit operation asynchronously.
        /// </summary>
        private delegate byte[] TransmitDelegate(byte[] command);
     }   
}
