using AlleLio.SignService;

namespace AlleLio.Cryptography.Remote
{
	/// <summary>
	/// Die Anfragen an den Smartcarddienst: PIN-Freischaltung, Zurücksetzen, Status und Signatur.
	/// Zertifikate werden binär (DER) übergeben.
	/// </summary>
	public interface ISmartcardPort
	{
		void VerifyPin(byte[] certificate);
		SmartcardInfo[] VerifyPinAndGetStatus(byte[] certificate);
		void Reset(byte[] certificate);
		SmartcardInfo[] ResetAndGetStatus(byte[] certificate);
		SmartcardInfo[] GetSmartcardsStatus();
		int Test(int x);
		byte[] Sign(BinaryInversionRequest inverseRequest);
	}
}
