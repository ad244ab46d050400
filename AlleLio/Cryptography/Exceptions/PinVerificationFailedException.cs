using System;
using System.Runtime.Serialization;

namespace AlleLio.Cryptography.Exceptions
{
    /// <summary>
    /// <see cref="PinVerificationFailedException"/> is thrown, if the user cannot sign a file correctly.
    /// </summary>
    [Serializable]
    public class PinVerificationFailedException : ApplicationException
    {
        #region constructors

        /// <summary>
		/// Deserialization constructor.
		/// </summary>
        protected PinVerificationFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public PinVerificationFailedException()
            : this(GetDefaultMessage())
        {
        }

        /// <summary>
        /// Passes a null inner exception.
        /// </summary>
        public PinVerificationFailedException(String message)
            : this(message, null)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="innerException"></param>
        public PinVerificationFailedException(Exception innerException)
            : this(GetDefaultMessage(), innerException)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public PinVerificationFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        #endregion

        /// <summary>
        /// A static method to get the default message of this exception (german).
        /// </summary>
        /// <returns></returns>
        public static string GetDefaultMessage()
        {
            return "Die Freischaltung ist fehlgeschlagen.";
        }
    }
}
