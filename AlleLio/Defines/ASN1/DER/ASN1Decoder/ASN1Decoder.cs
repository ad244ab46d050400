// Imported by a using directive in VerifySignedResult.cs (also AlleLio.Defines.ASN1: VerifiedCertificate.cs, PKICertificateVerification.cs, AttributeCertificateVerification.cs).
// The namespace holds no types in this build.
namespace AlleLio.Defines.ASN1.DER.ASN1Decoder
{
}
