/*
 * Serializable session reply giving a Tix amount as a double and a Postpaid flag.
 */
using System;

namespace AlleLio.Tix
{
	/// <summary>
	/// Summary description for SessionResponse.
	/// </summary>
	[System.Serializable()]
	public class SessionResponse
	{
		public double Tix;
		public bool Postpaid;		
		public SessionResponse()
		{
		}
	}
}
