using Tallatix.BusinessComponents.Core.Objects;
using Valvavel.Core.Presentation.UniversalDataBinding;

namespace Tallatix.ApplicationFrame.Infrastructure
{
	/// <summary>
	/// A view the presenters drive: its bindings and the focus on a bound property.
	/// </summary>
	public interface IView
	{
		DataBindingComponent DataBindingComponent { get; }

		/// <summary>
		/// True when the view has a control for the property path of the binding (list indexes
		/// from outermost to innermost).
		/// </summary>
		bool IsSetFocusPossible(string bindingName, string propertyPath, int[] indexArray);

		/// <summary>
		/// Focuses the control of the property path; a severity, when given, is shown on it.
		/// </summary>
		bool SetFocus(string bindingName, string propertyPath, int[] indexArray, RuleSeverity? severity);
	}
}
