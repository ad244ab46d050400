using System;
using System.Net.Sockets;
using System.Security.Cryptography;

using AlleLio.Tix;
using AlleLio.Tix.Exceptions;

namespace AlleLio.Tix
{
    /// <summary>
    /// Request DTO carrying an account id and a Tix amount.
    /// </summary>
    [Serializable()]
    public class TixRequest
    {
        /// <summary>
        /// A double, so fractional amounts pass through unchanged.
        /// </summary>
        public double TixNumber = 0;
        public string AccountID;
        public long Ticks;
        public bool AlwaysWithdraw;

        public TixRequest()
        {
        }
    }

    /// <summary>
    /// Response DTO with a Tix amount and a descriptive comment/validation code
    /// so client code can convert to exceptions.
    /// </summary>
    [Serializable()]
    public class TixResponse
    {
        /// <summary>
        /// Stays OK, the first enum member, when it is never assigned.
        /// </summary>
        public ValidationResult Validation;
        public string Comment;
        public double Tix = 0;

        public TixResponse()
        {
        }
    }
}
