using System;
using AlleLio.Base;
using System.Runtime.Serialization;

namespace AlleLio.Cryptography.Exceptions
{
	/// <summary>
	/// Thrown if the verification of a document was not possible.
	/// </summary>
	[Serializable]
	public class DocumentVerificationFailed : ApplicationException
	{
		protected DocumentVerificationFailed (SerializationInfo info, StreamingContext context): base(info, context)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public DocumentVerificationFailed() : base(GetDefaultMessage())
		{    
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message"></param>
		public DocumentVerificationFailed(string message) : base(message)
		{
		}

        /// <summary>
        /// This message text is used only by the parameterless constructor.
        /// </summary>
        private static string GetDefaultMessage()
        {
            return "Die Prüfung des Dokumentes war nicht möglich.";
        }
	}
}
