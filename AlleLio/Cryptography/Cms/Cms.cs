// Imported by a using directive in X509/Signature.cs.
// The namespace holds no types in this build.
namespace AlleLio.Cryptography.Cms
{
}
