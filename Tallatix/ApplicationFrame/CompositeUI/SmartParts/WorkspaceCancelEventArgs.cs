/*
 * Carries the smart part about to close; setting Cancel keeps it open in DeckWorkspace.Close.
 */
using System.ComponentModel;

namespace Tallatix.ApplicationFrame.CompositeUI.SmartParts
{
	public class WorkspaceCancelEventArgs : CancelEventArgs
	{
		private object _smartPart;

		public WorkspaceCancelEventArgs(object smartPart)
		{
			_smartPart = smartPart;
		}

		public object SmartPart
		{
			get { return _smartPart; }
		}
	}
}
