namespace Tallatix.BusinessComponents.Core.Objects
{
	/// <summary>
	/// Schwere eines verletzten Plausi-Regel; die Presenter reichen sie an View.SetFocus weiter.
	/// </summary>
	public enum RuleSeverity
	{
		Error,
		Warning,
		Information
	}
}
