/*
 * Serializable account record holding an ID, a certificate byte array, name and contact details, a
 * balance, a last-withdraw value and a postpaid flag.
 */
using System;

namespace AlleLio.Tix
{
	/// <summary>
	/// Summary description for TixAccount.
	/// </summary>
	[System.Serializable()]
	public class TixAccount
	{
		public string AccountID = "";
		/// <summary>
		/// Unlike the text fields around it, this has no initializer and stays null until set.
		/// </summary>
		public byte[] ByteCertificate;
		public string FirstName = "";
		public string Name = "";
		public string Title = "";
		public string Address = "";
		public string City = "";
		public string PostalCode = "";
		public string Country = "";
		public string Phone1 = "";
		public string Phone2 = "";
		public string Fax = "";
		public string Email = "";
		public double Balance;
		public Int64 LastWithdraw;
		public bool Postpaid;
		public TixAccount()
		{}
	}
}
