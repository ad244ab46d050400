/*
 * Exception type with a parameterless constructor plus the protected constructor that .NET
 * serialization uses to restore it.
 */
using System;
using AlleLio.Cryptography.SmallCsp;

namespace AlleLio.Cryptography.X509
{
	/// <summary>
	/// Summary description for CertificateExceptions.
	/// </summary>
	[Serializable]
	public class FieldNotSetException : ApplicationException
	{
		protected FieldNotSetException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base(info, context) {}

		public FieldNotSetException()
			:base()
		{
		}
	}
}
