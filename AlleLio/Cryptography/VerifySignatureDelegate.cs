namespace AlleLio.Cryptography
{
	/// <summary>
	/// Die Signaturprüfung von XiVerifier, für den asynchronen Aufruf.
	/// </summary>
	public delegate VerifySignatureResult VerifySignatureDelegate(Signature signature, byte[] signedData);
}
