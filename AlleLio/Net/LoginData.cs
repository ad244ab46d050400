using System;

using AlleLio.Cryptography;

namespace AlleLio.Net
{
	/// <summary>
	/// Login of a Tix account: the account id and the account certificate whose private key
	/// signs the requests to the Tix server.
	/// </summary>
	public class LoginData
	{
		public string AccountID;
		public Certificate AccountCertificate;

		public LoginData()
		{
		}
	}
}
