using Tallatix.ApplicationFrame.CompositeUI;
using Tallatix.ApplicationFrame.CompositeUI.SmartParts;

namespace Tallatix.ApplicationFrame.Infrastructure.Services
{
	public interface IWorkspaceLocatorService
	{
		/// <summary>
		/// The workspace of the work item that shows the smart part; null when none does.
		/// </summary>
		IWorkspace FindContainingWorkspace(WorkItem workItem, object smartPart);
	}
}
