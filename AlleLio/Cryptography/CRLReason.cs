/*
 * Lists the certificate revocation reasons as fixed byte values; the number 7 has no member.
 */
namespace AlleLio.Cryptography
{
	/// <summary>
	/// Sperrgrund (CRLReason, RFC 5280).
	/// </summary>
	public enum CRLReason : byte
	{
		Unspecified = 0,
		KeyCompromise = 1,
		CACompromise = 2,
		AffiliationChanged = 3,
		Superseded = 4,
		CessationOfOperation = 5,
		CertificateHold = 6,
		RemoveFromCRL = 8,
		PrivilegeWithdrawn = 9,
		AACompromise = 10
	}
}
