namespace Tallatix.ApplicationFrame.CompositeUI.EventBroker
{
	/// <summary>
	/// Topics of the presenters' own events. Publications and subscriptions meet by these strings.
	/// </summary>
	public class EventTopicNames
	{
		public const string StateChanged = "StateChanged";
		public const string SmartPartDependencyChanged = "SmartPartDependencyChanged";
	}
}
