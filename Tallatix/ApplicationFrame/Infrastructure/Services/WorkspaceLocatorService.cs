/*
 * Finds which of a work item's workspaces holds a given smart part, checking them in the
 * dictionary's enumeration order. It returns the first match, or null when none holds it.
 */
using System.Collections.Generic;
using Tallatix.ApplicationFrame.CompositeUI;
using Tallatix.ApplicationFrame.CompositeUI.SmartParts;

namespace Tallatix.ApplicationFrame.Infrastructure.Services
{
	[Service(typeof(IWorkspaceLocatorService))]
	public class WorkspaceLocatorService : IWorkspaceLocatorService
	{
		public IWorkspace FindContainingWorkspace(WorkItem workItem, object smartPart)
		{
			foreach (KeyValuePair<string, IWorkspace> workspace in workItem.Workspaces)
			{
				if (workspace.Value.SmartParts.Contains(smartPart))
					return workspace.Value;
			}
			return null;
		}
	}
}
