namespace Valvavel.Core.Presentation.UniversalDataBinding
{
	public interface IBinding
	{
		/// <summary>
		/// The object the view's controls are bound to.
		/// </summary>
		object Source { get; }
	}
}
