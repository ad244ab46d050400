using Tallatix.ApplicationFrame.CompositeUI.SmartPartView;

namespace Tallatix.ApplicationFrame.Infrastructure.PF
{
	/// <summary>
	/// The view of a BasePresenter; the presenter sets itself as its Presenter.
	/// </summary>
	public interface ISmartPartViewEx : ISmartPartView, IView
	{
		IPresenterEx Presenter { get; set; }
	}
}
