/*
 * Serializable request with account holder, account, sort code, reference and amount for one tix
 * number, all held as unchecked strings.
 */
using System;

namespace AlleLio.Tix
{
	/// <summary>
	/// Summary description for DirectDebitRequest.
	/// </summary>
	[System.Serializable()]
	public class DirectDebitRequest
	{
		public int TixNumber;		
		
		public string accountholder;
		public string account;
		public string sortcode;
		public string ref1;
		public string amount;
		
		public DirectDebitRequest()
		{
		}
	}
}
