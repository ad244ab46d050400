namespace Tallatix.ApplicationFrame.CompositeUI.SmartPartView
{
	/// <summary>
	/// The view of an IPresenter smart part.
	/// </summary>
	public interface ISmartPartView
	{
	}
}
