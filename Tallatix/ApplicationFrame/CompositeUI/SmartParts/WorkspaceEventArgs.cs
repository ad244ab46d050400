/*
 * Carries the smart part a workspace event concerns, such as the one just activated.
 */
using System;

namespace Tallatix.ApplicationFrame.CompositeUI.SmartParts
{
	public class WorkspaceEventArgs : EventArgs
	{
		private object _smartPart;

		public WorkspaceEventArgs(object smartPart)
		{
			_smartPart = smartPart;
		}

		public object SmartPart
		{
			get { return _smartPart; }
		}
	}
}
