/*
 * Empty implementation of ICommandNames that adds no command names.
 */
using Tallatix.ApplicationFrame.Modules.SessionInstanceInit.Constants;
namespace Tallatix.ApplicationFrame.Modules.SessionInstanceInitStd.Constants
{
    public class CommandNames : ICommandNames
    {
    }
}
