namespace Tallatix.ApplicationFrame.CompositeUI.SmartParts
{
	/// <summary>
	/// A workspace that hosts IPresenter smart parts.
	/// </summary>
	public interface IWorkspacePresenter
	{
	}
}
