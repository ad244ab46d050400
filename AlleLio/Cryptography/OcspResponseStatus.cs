namespace AlleLio.Cryptography
{
	/// <summary>
	/// OCSPResponseStatus (RFC 6960), dazu Exception, wenn keine Antwort gelesen werden konnte.
	/// </summary>
	public enum OcspResponseStatus : byte
	{
		OcspSuccessful = 0,
		OcspMalformedRequest = 1,
		OcspInternalError = 2,
		OcspTryLater = 3,
		OcspSigRequired = 5,
		OcspUnauthorized = 6,
		Exception = 255
	}
}
