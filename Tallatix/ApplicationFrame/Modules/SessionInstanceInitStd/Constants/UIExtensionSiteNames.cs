/*
 * Empty implementation of IuiExtensionSiteNames that adds no extension site names.
 */
using Tallatix.ApplicationFrame.Modules.SessionInstanceInit.Constants;
namespace Tallatix.ApplicationFrame.Modules.SessionInstanceInitStd.Constants
{
    public class UIExtensionSiteNames : IuiExtensionSiteNames
    {
    }
}
