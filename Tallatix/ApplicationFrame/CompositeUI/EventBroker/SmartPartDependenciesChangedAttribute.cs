namespace Tallatix.ApplicationFrame.CompositeUI.EventBroker
{
	/// <summary>
	/// Subscribes a SmartPartDependenciesChangedEventArgs handler to a topic.
	/// </summary>
	public sealed class SmartPartDependenciesChangedAttribute : EventSubscriptionAttribute
	{
		public SmartPartDependenciesChangedAttribute(string topic, ThreadOption thread)
			: base(topic, thread)
		{
		}
	}
}
