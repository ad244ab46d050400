using Tallatix.ApplicationFrame.CompositeUI.SmartParts;

namespace Tallatix.ApplicationFrame.Infrastructure
{
	/// <summary>
	/// A wizard view: its pages (IView) are the smart parts of WizardWorkspace.
	/// </summary>
	public interface IBaseWizardView : IView
	{
		IWorkspace WizardWorkspace { get; }
	}
}
