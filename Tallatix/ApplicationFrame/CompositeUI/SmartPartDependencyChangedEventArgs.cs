namespace Tallatix.ApplicationFrame.CompositeUI
{
	/// <summary>
	/// Published by a presenter on the event broker topic SmartPartDependencyChanged; the
	/// subscribers receive it as SmartPartDependenciesChangedEventArgs.
	/// </summary>
	public class SmartPartDependencyChangedEventArgs : SmartPartDependenciesChangedEventArgs
	{
		public SmartPartDependencyChangedEventArgs(string smartPartId, string key, object value)
			: base(key, new SmartPartDependency(smartPartId, value))
		{
		}
	}
}
