/*
 * Serializable registration reply holding a result code and an explanatory comment.
 */
using System;

namespace AlleLio.Tix
{
	/// <summary>
	/// Summary description for RegResponse.
	/// </summary>
	[System.Serializable()]
	public class RegResponse
	{
		public WebResultCode RegResult;
		public string Comment;
		
		public RegResponse()
		{
		}
	}
}
