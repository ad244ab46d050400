using System;

using AlleLio.Tix;
using AlleLio.Tix.Exceptions;

namespace AlleLio.Tix
{
    public enum NetworkDataType
    {
        Simple,
        AccountID,
        TransportException,
        // A reply from the Tix server is a DataWithException package, so RESPONSE reads it as one.
        RESPONSE = TransportException
    }

    /// <summary>
    /// Represents an outcome for validation checks on a Tix transaction. The value is
    /// transported back to clients so they can map to typed exceptions where appropriate.
    /// </summary>
    public enum ValidationResult
    {
        /// <summary>
        /// The values are implicit, 0 to 8 in declaration order. Inserting or reordering members
        /// changes the number each name stands for.
        /// </summary>
        OK,
        NoAccount,
        NoMoney,
        Exception,
        Timeout,
        SocketException,
        SignatureInvalid,
        Other,
        FallbackDisabled
    }

    public enum WebResultCode
    {
        OK = 0,
        NoAccount = 1,
        Exception = 2,
        Signature = 3,
        DuplicateAccountID = 4,
        ArgumentError = 5,
        Error = 6,
        MinimumOrder = 7
    }
}
