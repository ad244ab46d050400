using System;
using System.Collections.ObjectModel;

namespace Tallatix.ApplicationFrame.CompositeUI.SmartParts
{
	/// <summary>
	/// Shows smart parts (views, or presenters with their views) and closes them again.
	/// </summary>
	public interface IWorkspace
	{
		event EventHandler<WorkspaceCancelEventArgs> SmartPartClosing;
		event EventHandler<WorkspaceEventArgs> SmartPartActivated;

		object ActiveSmartPart { get; }

		ReadOnlyCollection<object> SmartParts { get; }

		/// <summary>
		/// Adds the smart part if needed and activates it.
		/// </summary>
		void Show(object smartPart);

		/// <summary>
		/// Removes the smart part unless a SmartPartClosing handler cancels.
		/// </summary>
		void Close(object smartPart);
	}
}
