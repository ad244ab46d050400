using System;
using System.Runtime.Serialization;

namespace AlleLio.Cryptography
{
    /// <summary>
    /// Diese Exception zeigt an, daß die weitere Verifizierung aufgrund eines zuvor abgelaufenen Operators nicht mehr möglich ist.
    /// </summary>
    [Serializable]
    public class DoNotContinueVerifyException : ApplicationException
    {
        /// <summary>
        /// Serialization constructor required for a [Serializable] exception.
        /// </summary>
        protected DoNotContinueVerifyException(SerializationInfo info, StreamingContext context) : base(info, context)
        { 
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        public DoNotContinueVerifyException() : base()
        {
        }
    }
}
