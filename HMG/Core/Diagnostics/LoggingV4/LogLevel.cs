namespace HMG.Core.Diagnostics.LoggingV4
{
   /// <summary>
   /// Severity of a log entry.
   /// </summary>
   public enum LogLevel
   {
      Error
   }
}
