/*
 * Formats and writes one trace line per call, tagged with a level and the logger's name; only code
 * in the same assembly can create a logger. Formatted overloads use string.Format with the
 * invariant culture unless a provider is given, so Info("{0}", 1.5) writes 1.5 under any culture.
 * A message naming more placeholders than it has arguments throws FormatException.
 */
using System;
using System.Globalization;

namespace VALVAVEL.Core.Diagnostics.LoggingV4
{
    /// <summary>
    /// Writes log lines ("LEVEL logger: message") to System.Diagnostics.Trace.
    /// </summary>
    public class Logger
    {
        private readonly string _name;

        internal Logger(string name)
        {
            _name = name;
        }

        public void Trace(string message) => Write("TRACE", message);

        public void Debug(string message) => Write("DEBUG", message);

        public void Debug(string message, object argument) => Write("DEBUG", Format(null, message, argument));

        public void Debug(IFormatProvider formatProvider, string message, object argument) => Write("DEBUG", Format(formatProvider, message, argument));

        public void Debug(IFormatProvider formatProvider, string message, object argument1, object argument2) =>
            Write("DEBUG", Format(formatProvider, message, argument1, argument2));

        public void Info(string message) => Write("INFO", message);

        public void Info(string message, object argument) => Write("INFO", Format(null, message, argument));

        /// <summary>
        /// Because each argument is typed object, a null argument still becomes a one-element array
        /// holding null, not a null array.
        /// </summary>
        private static string Format(IFormatProvider formatProvider, string message, params object[] arguments) =>
            string.Format(formatProvider ?? CultureInfo.InvariantCulture, message, arguments);

        private void Write(string level, string message) =>
            System.Diagnostics.Trace.WriteLine(level + " " + _name + ": " + message);
    }
}
