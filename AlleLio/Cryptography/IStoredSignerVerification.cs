using System;

namespace AlleLio.Cryptography
{
	/// <summary>
	/// Eine gespeicherte frühere Prüfung eines Unterzeichners oder Ausstellers, die bei einer
	/// erneuten Prüfung an die Stelle der Online-Abfragen tritt.
	/// </summary>
	public interface IStoredSignerVerification
	{
		/// <summary>Woher das geprüfte Zertifikat stammte.</summary>
		LocationEnum Location { get; }
		/// <summary>Die gespeicherte Prüfung des Ausstellers, null am Ende des Pfades.</summary>
		IStoredSignerVerification StoredIssuerVerification { get; }
		/// <summary>Zeitpunkt der Prüfung.</summary>
		DateTime VerficationDateTime { get; }
		/// <summary>Die damalige OCSP-Antwort (DER) oder null.</summary>
		byte[] OCSPResponse { get; }
		/// <summary>Die damals festgestellte Gültigkeit der OCSP-Antwort.</summary>
		OcspResponseValidity ResponseValidity { get; }
		/// <summary>Das geprüfte X.509-Zertifikat.</summary>
		Certificate Certificate { get; }
		/// <summary>Das geprüfte Attributzertifikat.</summary>
		AttributeCertificate AttributeCertificate { get; }
	}
}
