// Namespaces that using directives of the first commit name (MailSignProvider.cs,
// Begin/RouteAsAuthenticatedRequestFilter.cs, CardLimitsControl.cs) but whose types are no longer
// used there. Declared empty so those directives resolve.

namespace AlleLio.Cryptography.SignProviders { }
namespace AlleLio.Data { }
namespace XiInvoice.Processing { }
namespace AlleLio.Certificates { }
namespace AlleLio.Cryptography.CardCommands { }
namespace AlleLio.Cryptography.CSP { }
namespace AlleLio.Cryptography.Native { }
