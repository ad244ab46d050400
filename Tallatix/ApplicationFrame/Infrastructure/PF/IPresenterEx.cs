/*
 * Declares a presenter whose extended view can be read and replaced.
 */
namespace Tallatix.ApplicationFrame.Infrastructure.PF
{
	public interface IPresenterEx
	{
		ISmartPartViewEx View { get; set; }
	}
}
