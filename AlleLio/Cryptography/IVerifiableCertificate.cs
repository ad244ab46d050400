/*
 * Declares read-only access to what checking a certificate requires: the names that link it to its
 * issuer, its validity window, its revocation sources, the signed part with its signature and
 * algorithm, and its raw encoded form.
 */
using System;
using AlleLio.Cryptography.X509;

namespace AlleLio.Cryptography
{
	/// <summary>
	/// Ein Zertifikat (X.509 oder Attributzertifikat), das geprüft werden kann.
	/// </summary>
	public interface IVerifiableCertificate
	{
		X509Name IssuerName { get; }
		X509Name SubjectName { get; }
		bool IsRoot { get; }
		DateTime ValidNotBefore { get; }
		DateTime ValidNotAfter { get; }
		AsnBitString CertificateSignature { get; }
		string HttpOcspUrl { get; }
		bool HasCrlDistributionPoint { get; }
		AsnInteger SerialNumber { get; }
		Extensions Extensions { get; }
		bool IsCa { get; }
		AsnSequence UnsignedCertificate { get; }
		TLVNode IssuerUniqueIdentifier { get; }
		TLVNode SubjectUniqueIdentifier { get; }
		AsnSequence AlgorithmIdentifier { get; }
		bool QualifiedCertificateCompliance { get; }
		byte[] Binary { get; }
		TLVNode ASNCertificate { get; }
	}
}
