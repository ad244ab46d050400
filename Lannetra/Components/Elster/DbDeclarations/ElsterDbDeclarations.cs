namespace Lannetra.Components.Elster.DbDeclarations
{
    /// <summary>
    /// Keys and states of the ELSTER data server.
    /// </summary>
    public static class ElsterDbDeclarations
    {
        /// <summary>
        /// Tax type of a company list or send case.
        /// </summary>
        public enum TaxType
        {
            Lohn,
            Umsatzsteuer,
            ElsterRequestMaterial
        }

        /// <summary>
        /// State of a send case: waiting in the outbox, sent and awaiting material, sent, failed.
        /// </summary>
        public enum StatusIDs
        {
            Outbox,
            Processing,
            Sent,
            Error
        }

        public enum DataProviderActionType
        {
            GetElsterTaxData
        }

        public enum ElsterNamespaceVersion
        {
            V26
        }

        public enum ErrorCode
        {
            NoError,
            WriteError
        }
    }
}
