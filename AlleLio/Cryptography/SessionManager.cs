/*
 * Holds the current process's RSA key pair and the sessions it keeps with other processes. The
 * static constructor makes a fresh key pair and encodes the public part as public-key info.
 * ApplicationKeyFile writes that info to "<executable>.xikey" on first use so peers can build a
 * Session from it. GetSession keeps Session objects keyed by key-file path and replaces stale
 * ones. Encrypt and Decrypt use the private exponent, the counterpart of Session's public-key
 * operations.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Collections.Specialized;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;


using AlleLio.Base;

namespace AlleLio.Cryptography
{
	/// <summary>
	/// Um Applikationen welche auf RSA-Chipern basieren, eine einfach Nutzuzng zu ermöglichen,<BR/>
	/// stellt diese Klasse Informationen aus der KeyFile des entspr. Programms zur Verfügung und <BR/>
	/// instantiiert die RsaProvider Klasse statisch mit den passenden Schlüssel.<BR/>
	/// <BR/>
	/// <CODE format="XAML">
	/// // Chiper lesen
	/// byte[] chiper = new byte[] {...};
	/// 
	/// // Chiper entschlüsseln
	/// byte[] clearText = SessionManager.Decrypt(chiper);
	/// </CODE>
	/// </summary>
	public class SessionManager
	{
		/// <summary>
		/// The private exponent and modulus from the static constructor; they exist only in memory
		/// for the life of the process.
		/// </summary>
		private static BigInteger s_PrivateExponent;
		private static BigInteger s_PublicModulus;

	    // A file to be deleted on the completion of a C2NP process
		private static FileStream s_ApplicationKeyFile;

		/// <summary>
		/// The public key of the current process
		/// </summary>
		private static AsnSequence s_PublicKeyInfo;

		/// <summary>
		/// Cache from key-file path to Session; an entry is replaced when its process ID differs or
		/// its process is gone.
		/// </summary>
		private static HybridDictionary s_Sessions = new HybridDictionary();
        
        /// <summary>
        /// <para>Deutsch: Die internen Prüfsumme zum Erkennen einer AlleLio-signierten Software.</para>
        /// <para>English: The internal checksum to identify a AlleLio-signed software.</para>
        /// </summary>
        public static readonly byte[] AllelioStrongName = new byte[] { 0x14, 0x82, 0x6a, 0xf1, 0xf2, 0x10, 0xcf, 0x70 };

		/// <summary>
		/// Statischer Konstruktor zum Erzeugen des Session Schlüsselpaares
		/// </summary>
		static SessionManager()
		{
			// A new 1024-bit pair is made each time the process starts, so the exported key file
			// is valid only for this run.
			RSAParameters key = new RSACryptoServiceProvider(1024).ExportParameters(true);
			BigInteger publicExponent = new BigInteger(1, key.Exponent);
			s_PublicModulus = new BigInteger(1, key.Modulus);
			s_PrivateExponent = new BigInteger(1, key.D);

			new RsaKeyParameters(true, s_PublicModulus, s_PrivateExponent);
			var publicKeyParameters = new RsaKeyParameters(false, s_PublicModulus, publicExponent);

			// The values are BouncyCastle's signed big-endian bytes, so a leading 0x00 may appear;
			// readers use BigInteger(1, …), which ignores it.
			var moduli = new AsnInteger(0);
			var expon = new AsnInteger(0);
			moduli.Value = publicKeyParameters.Modulus.ToByteArray();
			expon.Value = publicKeyParameters.Exponent.ToByteArray();

			var publicKeySeq = new AsnSequence(new TLVNode[] { moduli, expon }); // Jetzt ist RSA2PublicKey fertig
			// The extra leading 0x00 is the bit-string unused-bits byte that RsaProvider and
			// GetRsaKeyLength skip before parsing.
			var publicKeySeqB = new byte[publicKeySeq.Binary.Length + 1];
			publicKeySeqB[0] = 0;
			publicKeySeq.Binary.CopyTo(publicKeySeqB, 1);

			// Builds public-key info in two steps: first the algorithm identifier (OID plus NULL),
			// then the outer sequence of that identifier and the bit string.
			s_PublicKeyInfo = new AsnSequence(new TLVNode[] { new AsnObjectIdentifier("1.2.840.113549.1.1.1"), new AsnNull() });
			s_PublicKeyInfo = new AsnSequence(new TLVNode[] { s_PublicKeyInfo, new AsnBitString(publicKeySeqB) });
		}

		/// <summary>
		/// Freigabe der Ressourcen
		/// </summary>
		public static void Dispose()
		{
			// Delete the application key file, first closing any stream open onto it
			if (s_ApplicationKeyFile != null)
			{
				// Closing first releases the handle that ApplicationKeyFile keeps open. Resetting
				// to null lets a later access write a new file.
				s_ApplicationKeyFile.Close();
				File.Delete(s_ApplicationKeyFile.Name);
				s_ApplicationKeyFile = null;
			}
		}

		/// <summary>
		/// Gets the name of the file that exports the public key for the process (used in
		/// C2NP and other .NET code that isn't part of System.Security)
		/// </summary>
		public static string ApplicationKeyFile
		{
			get
			{
				// Created lazily on first access and then kept; later calls return the same name
				// without writing again.
				if (s_ApplicationKeyFile == null)
				{
					// Build the name of the export file and delete it so that it doesn't interfere with the following test
					string fileName = GetExecutable(Process.GetCurrentProcess()) + ".xikey";
					// A leftover file from an earlier run is removed, because the stream below
					// uses FileMode.CreateNew, which fails if the file exists.
					if (File.Exists(fileName))
						File.Delete(fileName);

                    // Export the key file to the public assembly location
                    s_ApplicationKeyFile = new FileStream(fileName, FileMode.CreateNew, FileAccess.Write, FileShare.Read);

                    byte[] data = s_PublicKeyInfo.Binary;
                    s_ApplicationKeyFile.Write(data, 0, data.Length);
					// The stream is reopened read-only and kept open with FileShare.Read, so other
					// processes can read the key while this handle stays until Dispose.
					s_ApplicationKeyFile.Close();
					s_ApplicationKeyFile = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);

					// Check that the wrote the file okay
					AsnSequence s = new AsnSequence(fileName);
					// Reading the file back and comparing it with the in-memory info catches a bad
					// write before any peer relies on it.
					if (!s.Equals(s_PublicKeyInfo))
						throw new ApplicationException("Der Aufbau der Anwendungssicherheits-Schlüsseldatei ist fehlgeschlagen.");
				}
				return s_ApplicationKeyFile.Name;
			}
		}

		/// <summary>
		/// Deutsch: Aufbau einer Sesion. Ausnahmen: Exceptions.ProcessNotFoundException.
		/// </summary>
		public static Session GetSession(int processId, bool isAlleLio)
		{	
			// The key-file path comes from the target process's executable, matching the name that
			// process gives its own key file.
			return GetSession(GetExecutable(Process.GetProcessById(processId)) + ".xikey", processId, isAlleLio);
		}

		/// <summary>
		/// Die Programmdatei eines Prozesses. Unter Mono ist das Hauptmodul die Laufzeit selbst; für
		/// den eigenen Prozess gilt dann die gestartete Programmdatei (erstes Befehlszeilenargument).
		/// </summary>
		internal static string GetExecutable(Process process)
		{
			// Only the current process under Mono uses the command line; any other process uses
			// its main module's file name.
			if (Type.GetType("Mono.Runtime") != null && process.Id == Process.GetCurrentProcess().Id)
				return Path.GetFullPath(Environment.GetCommandLineArgs()[0]);
			return process.MainModule.FileName;
		}

		/// <summary>
		/// Deutsch: Aufbau einer Sesion. Ausnahmen: Exceptions.ProcessNotFoundException.
		/// </summary>
		public static Session GetSession(string applicationKeyFile, int processId, bool isAlleLio)
		{
			Session result;

			if (s_Sessions.Contains(applicationKeyFile))
			{
				// A cached session is reused only for the same process ID and a process still
				// running; otherwise it is dropped and rebuilt.
				result = s_Sessions[applicationKeyFile] as Session;

				// Exisiert ein Prozeß zur selben ID und ist er der Gleiche, wird die bestehende Session geliefert.
				if ((result.ProcessId == processId) && (result.IsVerified(isAlleLio)))
				{
						return result;
				}
				else
					s_Sessions.Remove(applicationKeyFile);
			}

			// If the constructor throws, nothing is added, so a failed attempt leaves the cache
			// unchanged.
			result = new Session(applicationKeyFile, processId, isAlleLio);
			s_Sessions.Add(applicationKeyFile, result);

			return result;

		}

		/// <summary>
		/// Encrypt the provided data using the SessionManager's private key, such that it can be
		/// decypted using the other side's public key
		/// </summary>
		/// <param name="data">The raw data to encrypt</param>
		/// <returns>The encrypted data</returns>
		public static byte[] Encrypt(byte[] data)
		{
			// Uses the private exponent, so Session.Decrypt in a peer holding this process's
			// public key can recover the data.
			return RsaProvider.Encrypt(data, s_PublicModulus, s_PrivateExponent);
		}

		/// <summary>
		/// Decrypt the data provided using the SessionManager's private key
		/// </summary>
		/// <param name="encrypted">The raw data to decrypt</param>
		/// <returns>The clear text data</returns>
		public static byte[] Decrypt(byte[] encrypted)
		{
			// Reverses data a peer encrypted with this process's public key through
			// Session.Encrypt.
			return RsaProvider.Decrypt(encrypted, s_PublicModulus, s_PrivateExponent);
		}
	}
}
