using System;

namespace AlleLio.Tix.ErpClient
{
	/// <summary>
	/// Bookings of an account as the ERP client receives them in a Tix server reply.
	/// DataWithExceptionAsnXml names it as a known type for the XmlSerializer.
	/// </summary>
	[System.Serializable()]
	public class AccountBookings
	{
		public AccountBookings()
		{
		}
	}
}
