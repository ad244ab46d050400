// Declares the namespace AlleLio.Cryptography.SignProviders, which holds no types here; the using directives in
// Cryptography/Remote/SmartcardPort.cs, Remote/VerifyPinClient.cs name it.
namespace AlleLio.Cryptography.SignProviders
{
}
