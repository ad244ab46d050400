namespace Valvavel.Core.Presentation.UniversalDataBinding
{
	/// <summary>
	/// Marks a model the bindings can use.
	/// </summary>
	public interface IModel
	{
	}
}
