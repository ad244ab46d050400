namespace Tallatix.BusinessComponents.Core.Objects
{
	/// <summary>
	/// Business object that marks the property of its first plausi error for the presenters.
	/// </summary>
	public interface IBusinessObject
	{
		/// <summary>
		/// Path of the property holding the plausi error, relative to this object; empty when none.
		/// </summary>
		string FocusPropertyPath { get; set; }

		/// <summary>
		/// Severity of the rule that set FocusPropertyPath.
		/// </summary>
		RuleSeverity FocusSeverity { get; }
	}
}
