using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace AlleLio.XiSigner
{
	/// <summary>
	/// Encrypts and decrypts data with the data protection of the system (DPAPI), with the key of
	/// the machine or of the current user. Uses System.Security.Cryptography.ProtectedData, which
	/// calls DPAPI on Windows and has a managed form on Mono.
	/// </summary>
	public class DataProtector
	{
		/// <summary>
		/// DATA_BLOB of the DPAPI calls in NativeMethods.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
		internal struct DataBlob
		{
			public int cbData;
			public IntPtr pbData;
		}

		/// <summary>
		/// CRYPTPROTECT_PROMPTSTRUCT of the DPAPI calls in NativeMethods.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
		internal struct CryptoProtectPromptStruct
		{
			public int cbSize;
			public int dwPromptFlags;
			public IntPtr hwndApp;
			public string szPrompt;
		}

		private Store i_Store;

		public DataProtector(Store store)
		{
			i_Store = store;
		}

		private DataProtectionScope Scope
		{
			get
			{
				return i_Store == Store.UseMachineStore ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser;
			}
		}

		/// <summary>
		/// The same entropy must be given to Decrypt.
		/// </summary>
		public byte[] Encrypt(byte[] plainText, byte[] optionalEntropy)
		{
			return ProtectedData.Protect(plainText, optionalEntropy, Scope);
		}

		/// <summary>
		/// Throws CryptographicException when the data was not protected with this scope and
		/// entropy.
		/// </summary>
		public byte[] Decrypt(byte[] cipherText, byte[] optionalEntropy)
		{
			return ProtectedData.Unprotect(cipherText, optionalEntropy, Scope);
		}
	}
}
