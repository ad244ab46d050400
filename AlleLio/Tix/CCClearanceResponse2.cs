/*
 * Serializable reply pairing a WebResultCode with a free-text comment, both unset until assigned.
 */
using System;

namespace AlleLio.Tix
{
	/// <summary>
	/// Summary description for CCClearanceResponse.
	/// </summary>
	[System.Serializable()]
	public class CCClearanceResponse2
	{
		public WebResultCode ResultCode;
		public string Comment;
		
		public CCClearanceResponse2()
		{
		}
	}
}
