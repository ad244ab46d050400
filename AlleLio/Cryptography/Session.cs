/*
 * Represents a verified connection to another local process that publishes its RSA public key in a
 * ".xikey" file next to its executable. The constructor ties the key file to the process by
 * comparing the executable path with the one the process reports. For signed callers it also
 * checks the assembly's public key token, and it then loads the peer's public-key info. Encrypt
 * and Decrypt both use that public key through RsaProvider. They pair with SessionManager.Decrypt
 * and SessionManager.Encrypt, which run with the private key in the peer process.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;

using AlleLio.Base;


namespace AlleLio.Cryptography
{
	/// <summary>
	/// This is a simple class for encapsulating a 'session' between two processes wishing to communicate encrypted and verified messages<BR/>
	/// based on public keys provided in key files next to the process executable
	/// </summary>
	public class Session
	{
		private string i_ApplicationExecutable;
		/// <summary>
		/// Read from the peer's key file; it is the only key this session uses, for both
		/// directions.
		/// </summary>
		private AsnSequence i_PublicKeyInfo;
		private bool i_IsAlleLio;
		private string i_BaseAddress;

		private Process i_Process;
		/// <summary>
		/// Kept separately from i_Process because it is set even when the executable check fails
		/// and i_Process stays null.
		/// </summary>
		private int i_ProcessId;
		private DateTime i_ProcessStartTime;

		private AssemblyName i_AssemblyName;

		/// <summary>
		/// Creates a new, open session to the specified application, on the 
		/// local machine.
		/// </summary>
		/// <param name="applicationKeyFile">The path and filename of the key file
		/// next to the application executable on the local computer</param>
		public Session(string applicationKeyFile, int processId, bool isAlleLio)
		{	
			// Order matters: the existence and suffix checks run before the name is cut, so a path
			// without ".xikey" never loses six characters.
			if (applicationKeyFile == null)
				throw new ArgumentNullException("applicationExecutable");

			if (!File.Exists(applicationKeyFile))
				throw new FileNotFoundException("Die Programmdatei für die eine sichere Interprozesskommunikation angeforder wurde, existiert nicht", applicationKeyFile);

			if (!applicationKeyFile.EndsWith(".xikey"))
				throw new NotSupportedException("Die Application-Schlüssel-Datei muss auf .xikey enden.");

            i_ProcessId = processId;

            // Removes the six characters of ".xikey", e.g. "Tool.exe.xikey" becomes "Tool.exe",
            // which is compared with the process executable.
            applicationKeyFile = applicationKeyFile.Substring(0, applicationKeyFile.Length - 6);

            applicationKeyFile.Split('.');

			// Runs outside the try block, so an error for a missing process reaches the caller
			// unwrapped.
			Process process = Process.GetProcessById(processId);

			try
			{
				ProcessModule mainModule = process.MainModule;

				string mainFileName = SessionManager.GetExecutable(process);

				// Case-insensitive path match. If the paths differ, the constructor still
				// finishes, but i_Process and the key stay null, so IsVerified later returns
				// false.
				if (applicationKeyFile.ToLower() == mainFileName.ToLower())
				{
					i_BaseAddress = mainModule.BaseAddress.ToString();
					i_ApplicationExecutable = applicationKeyFile;
					
					i_Process = process;
					i_ProcessStartTime = process.StartTime;

					if (isAlleLio)
					{
						Assembly a = Assembly.LoadFile(i_ApplicationExecutable);
						// Nur, damit ich es debuggen kann.
						var e = a.Evidence;
						i_AssemblyName = a.GetName();
						// For signed callers the loaded assembly's public key token must
						// byte-match SessionManager.AllelioStrongName, otherwise session creation
						// fails.
						if (!XiBinary.IsEqual(i_AssemblyName.GetPublicKeyToken(), SessionManager.AllelioStrongName))
							throw new ApplicationException(
								"Die Session wurde nicht akzeptiert, da als Aufrufer eine AlleLio-signierte Software gefordert wird.");
					}

					// KeyFile rebuilds the ".xikey" path from i_ApplicationExecutable, so this
					// reads the same file the constructor was given.
					i_PublicKeyInfo = new AsnSequence(KeyFile);
					EventLogger.WriteInfo($"Es wurde eine Session aufgebaut. Process Id: {i_ProcessId} Exec.: {i_ApplicationExecutable}");

				}
			}
			catch (Exception ex)
			{
				// Every failure inside the block, including the signature rejection, surfaces as
				// this ApplicationException, with the original as its inner exception.
				throw new ApplicationException("Die angeforderte Session konnte nicht verifiziert werden.", ex);
			}
		}


		/// <summary>
		/// Gets the name (demanded by the caller and verified) of the main assembly within this session.
		/// </summary>
		public AssemblyName MainAssembly
		{
			get
			{
				return i_AssemblyName;
			}
		}

        /// <summary>
        /// Überprüft, ob der Prozess noch läuft.
        /// </summary>
		public bool IsVerified(bool isAlleLio)
		{
			// Returns true exactly when a matched process was recorded and has not exited,
			// whatever the argument says.
			if (i_Process == null)
				return false;

			if (i_Process.HasExited)
				return false;  // to je faire, wenn der Prozess z.B. mit Strg-Alt-Entf geschlossen wurde, wird die Session nicht mehr gefunden

			if (isAlleLio)
				return isAlleLio;

			return true;
		}

		/// <summary>
		/// Gets the ID of the verified process
		/// </summary>
		public int ProcessId
		{
			get
			{
				return i_ProcessId;
			}
		}

		/// <summary>
		/// Gets the name of the key file that exports the public key for the process (used in
		/// C2NP)
		/// </summary>
		public string KeyFile
		{
			get
			{
				// Always the executable path plus ".xikey", the same naming SessionManager uses
				// when it writes its own key file.
				return i_ApplicationExecutable + ".xikey";
			}
		}

		/// <summary>
		/// Gets the fully qualified path name of executable opened by this session 
		/// </summary>
		public string ApplicationExecutable
		{
			get
			{
				return i_ApplicationExecutable;
			}
		}

		/// <summary>
		/// Gets the public key information (as an ASN.1 coded SubjectPublicKeyInfo structure) 
		/// of the this process
		/// </summary>
		public AsnSequence PublicKeyInfo
		{
			get
			{
				return i_PublicKeyInfo;
			}
		}

		/// <summary>
		/// Encrypt the provided data using the public RSA key of the target process, the data
		/// can then only be decrypted by SessionManager.Decrypt in that process
		/// </summary>
		/// <param name="data">The clear data to encrypt</param>
		/// <returns>The encrypted data</returns>
		public byte[] Encrypt(byte[] data)
		{
			// Encrypts with the peer's public key; only the peer's private exponent, used in
			// SessionManager.Decrypt, recovers it.
			return RsaProvider.Encrypt(data, i_PublicKeyInfo);
		}

		/// <summary>
		/// Decrypt the data provided using the public RSA key of the target process, i.e. data
		/// that was encrypted by SessionManager.Encrypt in that process
		/// </summary>
		/// <param name="encrypted">The encrypted data to decrypt</param>
		/// <returns>The clear data</returns>
		public byte[] Decrypt(byte[] encrypted)
		{
			// Uses the peer's public key to recover data the peer encrypted with its private
			// exponent in SessionManager.Encrypt.
			return RsaProvider.Decrypt(encrypted, i_PublicKeyInfo);
		}
	}
}
