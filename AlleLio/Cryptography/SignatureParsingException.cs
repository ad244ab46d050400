/*
 * Exception for signature parsing failures that keeps the underlying cause as its inner exception,
 * with a protected constructor for deserialization.
 */
using System;

namespace AlleLio.Cryptography
{
    [Serializable()]
    public class SignatureParsingException : System.Exception
    {
        protected SignatureParsingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

		public SignatureParsingException(string message, Exception ex) : base(message, ex)
        {
        }
	}
}
