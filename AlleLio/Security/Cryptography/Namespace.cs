// Declares the namespaces AlleLio.Security and AlleLio.Security.Cryptography, which hold no
// types here; the using directives in Cryptography/SmartCard/PcSc/XiPcscCtapiSigner.cs and the
// Seccos providers name them.
namespace AlleLio.Security.Cryptography
{
}
