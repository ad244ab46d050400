/*
 * Converts a SecureString to an ordinary string by copying it into unmanaged memory, reading it
 * back and then wiping that memory.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Lannetra.Components.ElsterUtilities
{
    public static class StringUtil
    {
        /// <summary>
        /// The plain text of a SecureString; null for null.
        /// </summary>
        public static string SecureStringToString(SecureString value)
        {
            if (value == null)
            {
                return null;
            }

            // The unmanaged copy is zeroed and freed in finally, so it is wiped even if reading it
            // back throws.
            var ptr = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }
    }
}
