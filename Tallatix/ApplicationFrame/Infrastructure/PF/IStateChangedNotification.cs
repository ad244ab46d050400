namespace Tallatix.ApplicationFrame.Infrastructure.PF
{
	/// <summary>
	/// Publishes and receives [StateDependency] values on the event broker topic StateChanged.
	/// </summary>
	public interface IStateChangedNotification
	{
	}
}
