/*
 * Declares a smart part's source of info objects of a requested type.
 */
using System;

namespace Tallatix.ApplicationFrame.CompositeUI.SmartParts
{
	public interface ISmartPartInfoProvider
	{
		ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType);
	}
}
