/*
 * Declares a family of serializable exception types, each deriving directly from System.Exception
 * with the same three constructors, so callers can catch a failure mode by type rather than by
 * parsing message text. It also declares a helper that flattens an exception chain into one
 * string. ValidationExceptionFactory turns a TixResponse's ValidationResult into several of these
 * types and passes the response Comment as the message. Because every type derives straight from
 * Exception and not from a shared base, a handler that wants all of them must catch Exception
 * itself.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace AlleLio.Tix.Exceptions
{
	/// <summary>
	/// Inside AlleLio.Tix.Exceptions this name resolves to this class rather than
	/// System.TimeoutException, because members of the enclosing namespace are found before types
	/// brought in by using directives. ValidationExceptionFactory therefore creates this type for
	/// ValidationResult.Timeout, and a catch for System.TimeoutException will not see it.
	/// </summary>
	[Serializable()]
    public class TimeoutException : Exception
    {
		/// <summary>
		/// Deserialization constructor: runtime serialization calls it to rebuild the exception,
		/// and the base constructor restores Message and InnerException from info. The same pattern
		/// repeats in every class below; without it these [Serializable] types cannot be
		/// deserialized.
		/// </summary>
		public TimeoutException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context )
        {
        }

        /// <summary>
        /// ValidationExceptionFactory uses this constructor with TixResponse.Comment, which may be
        /// null, in which case Exception falls back to its default message text.
        /// </summary>
        public TimeoutException( string msg ) : base( msg )
        {
        }

        /// <summary>
        /// With no arguments, Message is the runtime's generic default text.
        /// </summary>
        public TimeoutException()
		{
		}
	}

    [Serializable()]
    public class CCClearanceException : Exception
    {
		public CCClearanceException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context )
        {
        }

        public CCClearanceException( string msg ) : base( msg )
        {
        }

        public CCClearanceException()
		{
		}
	}

	[Serializable()]
    public class MinimumOrderException : Exception
    {
		public MinimumOrderException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context )
        {
        }

        public MinimumOrderException( string msg ) : base( msg )
        {
        }

        public MinimumOrderException()
		{
		}
	}

    [Serializable()]
    public class DuplicateException : Exception
    {
		public DuplicateException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context )
        {
        }

        public DuplicateException( string msg ) : base( msg )
        {
        }

        public DuplicateException()
		{
		}
	}

	/// <summary>
	/// ValidationExceptionFactory maps ValidationResult.SignatureInvalid to this type.
	/// </summary>
	[Serializable()]
    public class SignatureException : Exception
    {
		public SignatureException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context )
        {
        }

        public SignatureException( string msg ) : base( msg )
        {
        }

        public SignatureException()
		{
		}
	}

    /// <summary>
    /// ValidationExceptionFactory returns this type for FallbackDisabled, SocketException and any
    /// unlisted code, the last with a fixed German message instead of the response Comment, so
    /// catching it covers several distinct causes.
    /// </summary>
    [Serializable()]
    public class SessionException : Exception
    {
		public SessionException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context )
        {
        }

        public SessionException( string msg ) : base( msg )
        {
        }

        public SessionException()
		{
		}
	}

    /// <summary>
    /// ValidationResult.NoAccount maps here; AccountCanceledException further down is a separate
    /// sibling type, not a subclass, so catching this does not catch that.
    /// </summary>
    [Serializable()]
    public class AccountException : Exception
    {
		public AccountException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context )
        {
        }

        public AccountException( string msg ) : base( msg )
        {
        }

        public AccountException()
		{
		}
	}

    [Serializable()]
    public class DatabaseException : Exception
    {
		public DatabaseException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context )
        {
        }

        public DatabaseException( string msg ) : base( msg )
        {
        }

        public DatabaseException()
		{
		}
	}

	[Serializable()]
    public class DataFormatException : Exception
    {
		public DataFormatException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context )
        {
        }

        public DataFormatException( string msg ) : base( msg )
        {
        }

        public DataFormatException()
		{
		}
	}

	/// <summary>
	/// ValidationExceptionFactory maps ValidationResult.NoMoney to this type.
	/// </summary>
	[Serializable()]
    public class OutOfTixException : Exception
    {
		public OutOfTixException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context )
        {
        }

        public OutOfTixException( string msg ) : base( msg )
        {
        }

        public OutOfTixException()
		{
		}
	}

    /// <summary>
    /// Created by the factory for ValidationResult.Exception; despite the general-sounding name it
    /// is a sibling of the other types here, not their base class.
    /// </summary>
    [Serializable()]
    public class TixException : Exception
    {
		public TixException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context )
        {
        }

        public TixException( string msg ) : base( msg )
        {
        }

        public TixException()
		{
		}
	}

    [Serializable()]
    public class AccountCanceledException : Exception
    {
		public AccountCanceledException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context )
        {
        }

        public AccountCanceledException( string msg ) : base( msg )
        {
        }

        public AccountCanceledException()
		{
		}
	}

	[Serializable()]
    public class DuplicateDBGuidException : Exception
    {
		public DuplicateDBGuidException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context )
        {
        }

        public DuplicateDBGuidException( string msg ) : base( msg )
        {
        }

        public DuplicateDBGuidException()
		{
		}
	}

    [Serializable()]
    public class QuotaException : Exception
    {
		public QuotaException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context )
        {
        }

        public QuotaException( string msg ) : base( msg )
        {
        }

        public QuotaException()
		{
		}
	}

    [Serializable()]
    public class PhoneNumberException : Exception
    {
		public PhoneNumberException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context )
        {
        }

        public PhoneNumberException( string msg ) : base( msg )
        {
        }

        public PhoneNumberException()
		{
		}
	}

    [Serializable()]
    public class CallServiceUnavailableException : Exception
    {
		public CallServiceUnavailableException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context )
        {
        }

        public CallServiceUnavailableException( string msg ) : base( msg )
        {
        }

        public CallServiceUnavailableException()
		{
		}
	}

    [Serializable()]
    public class IsAuthenticatedException : Exception
    {
		public IsAuthenticatedException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context )
        {
        }

        public IsAuthenticatedException( string msg ) : base( msg )
        {
        }

        public IsAuthenticatedException()
		{
		}
	}

    [Serializable()]
    public class PlausibilityCheckException : Exception
    {
		public PlausibilityCheckException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context )
        {
        }

        public PlausibilityCheckException( string msg ) : base( msg )
        {
        }

        public PlausibilityCheckException()
		{
		}
	}

    [Serializable()]
    public class IncorrectCodeException : Exception
    {
		public IncorrectCodeException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context )
        {
        }

        public IncorrectCodeException( string msg ) : base( msg )
        {
        }

        public IncorrectCodeException()
		{
		}
	}

	/// <summary>
	///   Hilfsklasse zum Aufbereiten von Exception-Meldungen
	/// </summary>
	public class Tools
    {
        // Liefert einen formatierten Text mit den kompletten Exception-Details.
        public static string GetErrorMessage( Exception ex )
        {
            // A null argument yields a fixed placeholder text instead of throwing, so callers can
            // pass a possibly missing exception straight in.
            if ( ex == null )
            {
                return "keine Details verfügbar";
            }

            // Only Message values are collected; stack traces and exception type names do not
            // appear in the result.
            StringBuilder builder = new StringBuilder(ex.Message);

            // Walks the InnerException chain to its end; for an outer "A" wrapping "B" wrapping
            // "C" the result is "A\n>> B\n>> C".
            for ( Exception x = ex.InnerException; x != null; x = x.InnerException )
            {
                // Each inner message goes on its own line behind a ">> " marker, so the outermost
                // message stays first and unmarked.
                builder.Append("\n>> ");
                builder.Append(x.Message);
            }

            return builder.ToString();
        }
    }
}
