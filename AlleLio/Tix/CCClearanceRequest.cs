/*
 * Serializable request holding cardholder, card number, expiry, CVV and amount for one tix number,
 * with no validation.
 */
using System;

namespace AlleLio.Tix
{
	/// <summary>
	/// Summary description for CCClearanceRequest.
	/// </summary>
	[System.Serializable()]
	public class CCClearanceRequest
	{
		public int TixNumber;		

		public string cardholder;
		public string cardnumber;
		public string expiry;
		public string cvv;
		/// <summary>
		/// The amount is held as text, so nothing here parses it or checks its range.
		/// </summary>
		public string amount;
		
		public CCClearanceRequest()
		{
		}
	}
}
