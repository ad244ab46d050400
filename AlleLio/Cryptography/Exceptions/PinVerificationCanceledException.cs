/*
 * Exception signalling that the user aborted PIN entry; the parameterless and inner-exception
 * constructors chain down to the two-argument constructor with the fixed default message.
 */
using System;
using System.Runtime.Serialization;


namespace AlleLio.Cryptography.Exceptions
{
	/// <summary>
	/// Summary description for PinVerificationCanceledException.
	/// </summary>
	[Serializable]
	public class PinVerificationCanceledException : System.ApplicationException
	{
		#region constructors

		protected PinVerificationCanceledException (SerializationInfo info, StreamingContext context): base(info, context)
		{
		}

		/// <summary>
		/// this(null) binds to the single-argument Exception overload, so the result carries the
		/// default message and no inner exception.
		/// </summary>
		public PinVerificationCanceledException() : this(null) 
		{     
		}

		public PinVerificationCanceledException(Exception innerException) : this(GetDefaultMessage(), innerException)
		{    
		}

		public PinVerificationCanceledException(string message, Exception innerException) : base (message, innerException)
		{
		}
		#endregion

        public static string GetDefaultMessage()
        {
            return "Die Freischaltung wurde durch den Benutzer abgebrochen.";
        }
	}
}
