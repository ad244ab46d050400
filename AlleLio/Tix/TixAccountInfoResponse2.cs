/*
 * Serializable reply wrapping a TixAccount with a result code; Comment starts initialized, while
 * AccountData stays null until assigned.
 */
using System;

namespace AlleLio.Tix
{
	/// <summary>
	/// Summary description for TixAccountInfoResponse.
	/// </summary>
	[System.Serializable()]
	public class TixAccountInfoResponse2
	{
		public TixAccount AccountData;
		public WebResultCode ResultCode;
		public string Comment = "";

		public TixAccountInfoResponse2()
		{
		}
	}
}
