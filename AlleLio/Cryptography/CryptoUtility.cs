/*
 * Declares two serializable application exceptions that carry only a message text, one raised for
 * key errors and one for algorithm type errors.
 */
using System;
using System.Security.Cryptography;
using System.Xml.Serialization;

using System.Runtime.Serialization;

using System.DirectoryServices;
using AlleLio.Cryptography;

using AlleLio.WelvavelBackbone;

namespace AlleLio.Cryptography
{
    [Serializable()]
    public class KeyException : System.ApplicationException
    {
        /// <summary>
        /// This SerializationInfo constructor lets the exception be rebuilt on deserialization; it
        /// is public here, while AlgorithmTypeException keeps its equivalent protected.
        /// </summary>
        public KeyException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }

        public KeyException(string l_Message) : base(l_Message)
        {
        }
    }

    [Serializable()]
    public class AlgorithmTypeException : System.ApplicationException
    {
        protected AlgorithmTypeException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public AlgorithmTypeException(string l_Message)
            : base(l_Message)
        {
        }
    }
}
