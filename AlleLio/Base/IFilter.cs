namespace AlleLio.Base
{
	/// <summary>
	/// A step of a processing pipeline. The Process methods differ from filter to filter, so only
	/// the display name is common.
	/// </summary>
	public interface IFilter
	{
		string FilterName { get; }
	}
}
