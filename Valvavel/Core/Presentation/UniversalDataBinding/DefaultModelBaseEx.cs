namespace Valvavel.Core.Presentation.UniversalDataBinding
{
	/// <summary>
	/// The empty model a presenter starts with.
	/// </summary>
	public class DefaultModelBaseEx : IModel
	{
	}
}
