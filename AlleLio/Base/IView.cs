namespace AlleLio.Base
{
	/// <summary>
	/// Marker for the editor view (a control) that shows a config.
	/// </summary>
	public interface IView
	{
	}
}
