namespace Tallatix.ApplicationFrame.CompositeUI.SmartParts
{
	/// <summary>
	/// Describes how a workspace shows a smart part.
	/// </summary>
	public interface ISmartPartInfo
	{
	}
}
