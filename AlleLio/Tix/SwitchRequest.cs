/*
 * Serializable request carrying a FallbackActive flag and a 64-bit TimeTicks value.
 */
using System;

namespace AlleLio.Tix
{
	/// <summary>
	/// Summary description for SwitchRequest.
	/// </summary>
	[System.Serializable()]
	public class SwitchRequest
	{
		public bool FallbackActive;
		public Int64 TimeTicks;
		
		public SwitchRequest()
		{
		}
	}
}
