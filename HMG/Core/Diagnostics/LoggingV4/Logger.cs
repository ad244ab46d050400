using System;
using System.Diagnostics;
using System.Globalization;

namespace HMG.Core.Diagnostics.LoggingV4
{
   /// <summary>
   /// Named logger; entries go to the trace listeners configured for the application.
   /// </summary>
   public class Logger
   {
      private readonly string _name;

      internal Logger(string name)
      {
         _name = name;
      }

      /// <summary>
      /// One line: time, level, category, logger name, message and, if given, the exception.
      /// </summary>
      public void Log(LogLevel level, Category category, Exception exception, string message)
      {
         Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}: {4}{5}",
            DateTime.Now, level, category, _name, message, exception == null ? "" : " " + exception));
      }
   }
}
