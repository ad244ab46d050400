using Tallatix.ApplicationFrame.CompositeUI.SmartPartView;

namespace Tallatix.ApplicationFrame.CompositeUI.SmartParts
{
	/// <summary>
	/// A presenter shown in a workspace as a smart part of its own; the workspace displays its
	/// View and attaches itself.
	/// </summary>
	public interface IPresenter
	{
		ISmartPartView View { get; set; }

		void Attach(IWorkspacePresenter workspacePresenter);
	}
}
