/*
 * Defines string constants used as identifiers for data binding, one per binding role or action.
 */
namespace Tallatix.ApplicationFrame.Infrastructure.Constants
{
	/// <summary>
	/// Definition der Identifier fuer Databinding
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors", Justification = "Vorlage unbekannt")]
	public class IDataBindingIdentifiers
	{
		/// <summary>
		/// Every value here equals its member name.
		/// </summary>
		public const string Current = "Current";
		public const string Parameter1 = "Parameter1";
		public const string Parameter2 = "Parameter2";
		public const string Parameter3 = "Parameter3";
		public const string List = "List";
		public const string SetCurrentIndex = "SetCurrentIndex";
		public const string SaveAction = "SaveAction";
		public const string DeleteAction = "DeleteAction";
		public const string CancelAction = "CancelAction";
		/// <summary>
		/// This value equals the literal in the BindingAction attribute on
		/// BasePresenter.HelpAction, but the two are written separately.
		/// </summary>
		public const string HelpAction = "HelpAction";
		public const string Presenter = "Presenter";
	}
}
