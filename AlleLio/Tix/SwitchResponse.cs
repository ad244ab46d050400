/*
 * Serializable reply holding a single Success flag, which is false until set.
 */
using System;

namespace AlleLio.Tix
{
	/// <summary>
	/// Summary description for SwitchResponse.
	/// </summary>
	[System.Serializable()]
	public class SwitchResponse
	{
		public bool Success;
		public SwitchResponse()
		{
		}
	}	
}
