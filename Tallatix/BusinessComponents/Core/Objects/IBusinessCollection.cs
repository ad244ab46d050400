namespace Tallatix.BusinessComponents.Core.Objects
{
	/// <summary>
	/// Marks a collection of business objects; the plausi search descends into it.
	/// </summary>
	public interface IBusinessCollection
	{
	}
}
