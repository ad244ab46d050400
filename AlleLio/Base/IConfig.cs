namespace AlleLio.Base
{
	/// <summary>
	/// Marker for the settings object of a filter or another configurable part.
	/// </summary>
	public interface IConfig
	{
	}
}
