// Imported by a using directive in VerifiedOCSPResponse.cs.
// The namespace holds no types in this build.
namespace AlleLio.Defines.PKIX.Ocsp
{
}
