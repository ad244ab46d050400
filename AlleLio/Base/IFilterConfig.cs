namespace AlleLio.Base
{
	/// <summary>
	/// Settings of a filter: creates the filter initialised with them and gives their editor view.
	/// </summary>
	public interface IFilterConfig
	{
		IFilter CreateFilter();

		IView GetView();
	}
}
