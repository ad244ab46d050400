using AlleLio.Cryptography.X509;

namespace AlleLio.Cryptography
{
	/// <summary>
	/// Ein Attributzertifikat, das geprüft werden kann.
	/// </summary>
	public interface IVerifiableAttributeCertificate : IVerifiableCertificate
	{
		AsnContext Holder { get; }
		GeneralNames SubjectGeneralNames { get; }
		IssuerSerial BaseCertificateID { get; }
		Attributes Attributes { get; }
	}
}
