/*
 * Declares the status values a certificate check can report, numbered from zero in declaration
 * order because none has an explicit value.
 */
namespace AlleLio.Cryptography
{
	/// <summary>
	/// Status eines Zertifikats nach der Sperrprüfung (OCSP).
	/// </summary>
	public enum AuthenticationStatusEnum
	{
		/// <summary>
		/// OK is value 0, so an unassigned field of this type reads as OK.
		/// </summary>
		OK,
		Supposed,
		Expired,
		Revoked,
		NoCertificateStatus,
		NotEvaluateable,
		NotVerified,
		OCSPLoop,
		OCSPResponseResultGood,
		OCSPResponseResultUnknown,
		OCSPResponseResultRevoked,
		OCSPResponseNotSuccessful,
		OCSPResponseInvalid,
		NoOCSPResponse,
		CrlDistributionPointNotProcessable,
		NoOCSPServiceDefined,
		NoCertificate
	}
}
