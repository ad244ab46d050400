// Declares the namespace AlleLio.Settings, which holds no types here; the using directives in
// Cryptography/SmartCard/PcSc/XiPcscCtapiSigner.cs name it.
namespace AlleLio.Settings
{
}
