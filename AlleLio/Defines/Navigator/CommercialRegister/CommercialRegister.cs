// Imported by a using directive in PKICertificateVerification.cs.
// The namespace holds no types in this build.
namespace AlleLio.Defines.Navigator.CommercialRegister
{
}
