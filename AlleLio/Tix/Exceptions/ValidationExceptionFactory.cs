using System;

namespace AlleLio.Tix.Exceptions
{
    /// <summary>
    /// Helper factory to convert a ValidationResult into a concrete exception instance.
    /// The service returns validation results and comments; this factory encapsulates
    /// the mapping between result codes and the richer exception hierarchy used by
    /// clients so calling code can catch meaningful exceptions.
    /// </summary>
    public class ValidationExceptionFactory
    {
        // Map validation result codes to typed exceptions so that calling code can
        // catch and handle specific failure modes without examining strings.
        public static System.Exception Create(TixResponse response)
        {
            // The response must not be null. ValidationResult.OK has no case and falls to default,
            // which gives an "unknown error" SessionException, so call this only for failed
            // responses.
            switch (response.Validation)
            {
                case ValidationResult.Exception:
                    return new TixException(response.Comment);
                case ValidationResult.FallbackDisabled:
                    return new SessionException(response.Comment);
                case ValidationResult.NoAccount:
                    return new AccountException(response.Comment);
                case ValidationResult.NoMoney:
                    return new OutOfTixException(response.Comment);
                // A plain System.Exception is caught only by a general catch.
                case ValidationResult.Other:
                    return new System.Exception(response.Comment);
                case ValidationResult.SignatureInvalid:
                    return new SignatureException(response.Comment);
                case ValidationResult.SocketException:
                    return new SessionException(response.Comment);
                case ValidationResult.Timeout:
                    return new TimeoutException(response.Comment);
                // Also covers any numeric value outside the enum.
                default:
                    return new SessionException("Es ist ein unbekannter Fehler aufgetreten.");
            }
        }
    }
}
