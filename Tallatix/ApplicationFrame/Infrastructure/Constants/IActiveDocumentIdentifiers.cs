/*
 * Defines two string constants that serve as identifiers for active documents.
 */
namespace Tallatix.ApplicationFrame.Infrastructure.Constants
{
    public class IActiveDocumentIdentifiers
    {
        public const string LogeProInfoDoc = "idLogeProInfoDoc";
        public const string LogeProLexCheckViewDoc = "idLogeProLexCheckViewDoc";
    }
}
