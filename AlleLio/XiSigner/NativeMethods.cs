/*
 * Declares the Windows DPAPI calls that encrypt and decrypt byte blobs, and the kernel32 call that
 * turns an error code into text. It also holds the flag constants the protect calls take. The blob
 * and prompt structures come from DataProtector.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace AlleLio.XiSigner
{
	/// <summary>
	/// Every caller on the stack must hold unmanaged-code permission before these members can run.
	/// </summary>
	[SecurityPermission(SecurityAction.Demand, Flags=SecurityPermissionFlag.UnmanagedCode)]
	internal class NativeMethods
	{
		/// <summary>
		/// These flags are OR-ed into dwFlags, e.g. 0x1 | 0x4 gives 0x5.
		/// </summary>
		internal const int CryptoProtectUIForbidden = 0x1;
		internal const int CryptoProtectLocalMachine = 0x4;
		/// <summary>
		/// Equal to IntPtr.Zero, suitable for the reserved pointer argument.
		/// </summary>
		internal static IntPtr NullPtr = ((IntPtr)((0)));

		private NativeMethods() {}

		/// <summary>
		/// SetLastError lets a caller read the Win32 error through Marshal.GetLastWin32Error after
		/// a false return.
		/// </summary>
		[DllImport("Crypt32.dll",
		SetLastError=true, 
		CharSet=System.Runtime.InteropServices.CharSet.Auto)]

		internal static extern bool CryptProtectData(
			ref DataProtector.DataBlob pDataIn,
			string szDataDescr,
			ref DataProtector.DataBlob pOptionalEntropy,
			IntPtr pvReserved,
			ref DataProtector.CryptoProtectPromptStruct pPromptStruct,
			int dwFlags,
			ref DataProtector.DataBlob pDataOut);

		[DllImport("Crypt32.dll",
		SetLastError=true, 
		CharSet=System.Runtime.InteropServices.CharSet.Auto)]

		internal static extern bool CryptUnprotectData(
			ref DataProtector.DataBlob pDataIn,
			string szDataDescr,
			ref DataProtector.DataBlob pOptionalEntropy,
			IntPtr pvReserved,
			ref DataProtector.CryptoProtectPromptStruct pPromptStruct,
			int dwFlags,
			ref DataProtector.DataBlob pDataOut);

		[DllImport("kernel32.dll",
		CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		internal static extern unsafe int FormatMessage(int dwFlags,
			ref IntPtr lpSource, 
			int dwMessageId,
			int dwLanguageId,
			ref String lpBuffer,
			int nSize,
			IntPtr* Arguments);
	}
}
