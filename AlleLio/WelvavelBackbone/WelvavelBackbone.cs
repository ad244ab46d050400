// Imported by a using directive in CryptoUtility.cs.
// The namespace holds no types in this build.
namespace AlleLio.WelvavelBackbone
{
}
