namespace AlleLio.Cryptography.SmartCard.PcSc {
    using System;
    using System.Runtime.Remoting;
    /// <summary>
    /// Summary of ProcessId.
    /// </summary>
    public class ProcessId : MarshalByRefObject {
        /// <summary>
        /// New instance for usage in remoting to get process id on server machine.
        /// </summary>
        public ProcessId() {
        }

        /// <summary>
        /// Current process id.
        /// </summary>
        public string Id {
            get {
                // Executed in the process hosting the object, so a remote caller gets the server's
                // process id.
                return RemotingConfiguration.ProcessId;
            }
        }
    }
}
