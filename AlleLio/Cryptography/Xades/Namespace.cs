// Declares the namespace AlleLio.Cryptography.Xades, which holds no types here; the using directives in
// Cryptography/Remote/SmartcardMonitor.cs name it.
namespace AlleLio.Cryptography.Xades
{
}
