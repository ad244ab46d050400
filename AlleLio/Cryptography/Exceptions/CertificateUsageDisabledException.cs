using System;
using System.Runtime.Serialization;
using AlleLio.Cryptography;

namespace AlleLio.Cryptography.Exceptions
{
	/// <summary>
	/// This exception is thrown if a user tries to use a certificate whose usage has been disabled.
	/// </summary>
	[Serializable]
	public class CertificateUsageDisabledException : ApplicationException
	{
        private Certificate i_Certificate;
        
        /// <summary>
		/// Deserialization constructor.
		/// </summary>
		protected CertificateUsageDisabledException (SerializationInfo info, StreamingContext context): base(info, context)
		{
		}
        
		/// <summary>
		/// Default constructor.
		/// </summary>
		public CertificateUsageDisabledException() 
		{     
		}

        /// <summary>
        /// The message is built before the field is set. A null certificate throws
        /// ArgumentNullException from GetDefaultMessage before the base constructor runs.
        /// </summary>
        public CertificateUsageDisabledException(Certificate certificate)
            : base(GetDefaultMessage(certificate))
        {
            i_Certificate = certificate;
        }

        private static string GetDefaultMessage(Certificate certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }
            return "Das Zertifikat '"+ certificate.ToString() +"' ist durch die Konfiguration deaktiviert.";
        }
   
	}
}
