using System;

namespace Tallatix.ApplicationFrame.CompositeUI.EventBroker
{
	/// <summary>
	/// Marks a method (object sender, EventArgs e) the builder subscribes to a topic.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
	public abstract class EventSubscriptionAttribute : Attribute
	{
		private string _topic;

		/// <summary>
		/// The broker calls every subscriber on the publisher's thread (ThreadOption.Caller).
		/// </summary>
		protected EventSubscriptionAttribute(string topic, ThreadOption thread)
		{
			_topic = topic;
		}

		public string Topic
		{
			get { return _topic; }
		}
	}
}
