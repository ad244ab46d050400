namespace HMG.Core.Diagnostics.LoggingV4
{
   /// <summary>
   /// Subject area of a log entry.
   /// </summary>
   public enum Category
   {
      Generic
   }
}
