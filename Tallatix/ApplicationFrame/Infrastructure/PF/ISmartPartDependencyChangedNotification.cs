namespace Tallatix.ApplicationFrame.Infrastructure.PF
{
	/// <summary>
	/// Publishes and receives [SmartPartDependency] values on the event broker topic
	/// SmartPartDependencyChanged.
	/// </summary>
	public interface ISmartPartDependencyChangedNotification
	{
	}
}
