// Imported by a using directive in AttributeCertificateVerification.cs.
// The namespace holds no types in this build.
namespace AlleLio.Defines.PKIX.AttributeCertificate
{
}
