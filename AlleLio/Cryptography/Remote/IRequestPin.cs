namespace AlleLio.Cryptography.Remote
{
	/// <summary>
	/// Fragt den Benutzer nach der PIN für ein Dokument. Die Antwort ist mit dem öffentlichen
	/// Schlüssel des Aufrufers (publicKeyInfo) verschlüsselt.
	/// </summary>
	public interface IRequestPin
	{
		byte[] RequestPin(Certificate certificate, string readername,
		                  int possibleFaultsCount, TLVNode publicKeyInfo,
		                  string processId, string docName, string docType,
		                  byte[] docData, TLVNode authenticatedAttributes,
		                  TLVNode typeParams);
	}
}
