namespace Tallatix.ApplicationFrame.CompositeUI.EventBroker
{
	public enum PublicationScope
	{
		/// <summary>
		/// Only subscribers in the publisher's work item receive the event.
		/// </summary>
		WorkItem
	}
}
