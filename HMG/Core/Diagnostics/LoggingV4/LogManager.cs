using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace HMG.Core.Diagnostics.LoggingV4
{
   /// <summary>
   /// Hands out one logger per class.
   /// </summary>
   public static class LogManager
   {
      private static readonly Dictionary<string, Logger> _loggers = new Dictionary<string, Logger>();

      /// <summary>
      /// The logger named after the full name of the calling class.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public static Logger GetCurrentClassLogger()
      {
         string name = new StackFrame(1, false).GetMethod().DeclaringType.FullName;
         lock (_loggers)
         {
            Logger logger;
            if (!_loggers.TryGetValue(name, out logger))
               _loggers[name] = logger = new Logger(name);
            return logger;
         }
      }
   }
}
