using System;

namespace Tallatix.ApplicationFrame.CompositeUI.EventBroker
{
	/// <summary>
	/// Marks an event whose raising the builder passes to the subscriptions of the same topic.
	/// </summary>
	[AttributeUsage(AttributeTargets.Event, Inherited = true, AllowMultiple = true)]
	public sealed class EventPublicationAttribute : Attribute
	{
		private string _topic;

		/// <summary>
		/// Topics belong to a work item, so every publication has the scope WorkItem.
		/// </summary>
		public EventPublicationAttribute(string topic, PublicationScope scope)
		{
			_topic = topic;
		}

		public string Topic
		{
			get { return _topic; }
		}
	}
}
