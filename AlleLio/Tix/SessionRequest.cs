/*
 * Serializable session request carrying an Open flag and the session's Guid.
 */
using System;

namespace AlleLio.Tix
{
	/// <summary>
	/// Summary description for SessionRequest.
	/// </summary>
	[System.Serializable()]
	public class SessionRequest
	{
		public bool Open;
		public System.Guid SessionID;
		public SessionRequest()
		{
		}
	}
}
