using System;
using System.Runtime.Serialization;

namespace AlleLio.Cryptography.Exceptions
{
    /// <summary>
    /// Beschreibung eines Formatfehlers in den DER- bzw. BER kodierten Daten.
    /// </summary>
    [Serializable]
    public class AsnFormatException : ApplicationException
    {
        /// <summary>
        /// Deserialisierungskonstruktor.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected AsnFormatException(SerializationInfo info, StreamingContext context) : base(info, context) {}

        /// <summary>
        /// Standardkonstruktor.
        /// </summary>
        public AsnFormatException(): this(null) {}

        /// <summary>
        /// Konstruktor mit InnerException.
        /// </summary>
        /// <param name="innerException"></param>
        public AsnFormatException(Exception innerException) : this(GetDefaultMessage(), innerException) {}

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="message">Fehlerbeschreibung.</param>
        /// <param name="innerException">Innere Exception.</param>
        public AsnFormatException(string message, Exception innerException) : base(message, innerException) {}

        /// <summary>
        /// Gibt eine Standardfehlerbeschreibung zurück.
        /// </summary>
        /// <returns>Tabellenwert.</returns>
        public static string GetDefaultMessage()
        {
            // The parameterless constructor and the one taking only an inner exception both get
            // their text from this resource lookup, so renaming the key changes the message of
            // every such exception. The parameterless one passes a null inner exception.
            return SmallCsp.RM.Get("AsnFormatFault");
        }
    }
}
