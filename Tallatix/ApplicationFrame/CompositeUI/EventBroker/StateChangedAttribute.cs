namespace Tallatix.ApplicationFrame.CompositeUI.EventBroker
{
	/// <summary>
	/// Subscribes a StateChangedEventArgs handler to a topic.
	/// </summary>
	public sealed class StateChangedAttribute : EventSubscriptionAttribute
	{
		public StateChangedAttribute(string topic, ThreadOption thread)
			: base(topic, thread)
		{
		}
	}
}
