namespace Tallatix.ApplicationFrame.CompositeUI.EventBroker
{
	public enum ThreadOption
	{
		/// <summary>
		/// The subscriber is called on the publisher's thread, before the publication returns.
		/// </summary>
		Caller
	}
}
