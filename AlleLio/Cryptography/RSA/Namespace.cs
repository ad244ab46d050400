// Declares the namespace AlleLio.Cryptography.RSA, which holds no types here; the using directives in
// Cryptography/SmartCard/PcSc/XiPcscSeccosProvider.cs, XiCtapiSeccosProvider.cs name it.
namespace AlleLio.Cryptography.RSA
{
}
