/*
 * Signs a MIME part through the ISignProvider contract. Initialize stores the signer and creates
 * one Smime builder. Each Sign call loads the data into that builder as UTF-8 text, signs it under
 * the given name and returns the builder's resulting text as UTF-8 bytes.
 */
using System;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using AlleLio.Cryptography;
using AlleLio.Cryptography.SignProviders;
using System.Security.Cryptography.Pkcs;
using AlleLio.Mail.Smime;

namespace AlleLio.Cryptography.Mail
{
	/// <summary>
	/// Summary description for MailSignProvider.
	/// </summary>
	public class MailSignProvider : ISignProvider
	{

		#region ISignProvider Members

		private XiSigner i_Signer;
        private Smime i_SmimeBuilder;

		public void Initialize(XiSigner signer)
		{
            if (signer == null)
            {
                throw new ArgumentNullException("signer");
            }
            i_Signer = signer;
            i_SmimeBuilder = new Smime();
		}

		public byte[] Sign(string name, byte[] data)
		{
            // Checking the signer field is how an uninitialized provider is detected, because
            // Initialize is the only place where the signer and the builder are set.
            if (i_Signer == null)
            {
                throw new ApplicationException("MailSignProvider has to be initialized.");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            i_SmimeBuilder.MimePartString = System.Text.Encoding.UTF8.GetString(data);
            i_SmimeBuilder.Sign(i_Signer, name);
            return System.Text.Encoding.UTF8.GetBytes(i_SmimeBuilder.MimePartString);
		}

		#endregion
	}
}
