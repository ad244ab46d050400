using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace VALVAVEL.Core.Diagnostics.LoggingV4
{
    public static class LogManager
    {
        /// <summary>
        /// A logger named after the class whose code calls this.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Logger GetCurrentClassLogger()
        {
            return new Logger(new StackFrame(1, false).GetMethod().DeclaringType.FullName);
        }
    }
}
