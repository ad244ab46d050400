// Imported by a using directive in OcspResponse.cs and X509/Signature.cs.
// The namespace holds no types in this build.
namespace AlleLio.Asn1
{
}
