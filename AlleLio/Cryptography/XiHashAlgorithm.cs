/*
 * Wraps one of the framework hash implementations behind the HashAlgorithm API and picks which one
 * from an enum value or a name. The static constructor reads the application's XiHashAlgorithm
 * configuration section once. That value feeds DefaultHashAlgorithm, HashIdentifier and
 * HashAlgorithmSequence, and is the starting choice for every instance. Each instance then creates
 * its inner algorithm in Initialize(HashAlgorithm), and the override and wrapper members forward
 * to that inner object.
 */
using System;
using System.Security.Cryptography;
using System.Configuration;
using AlleLio.Cryptography.OID;

namespace AlleLio.Cryptography
{
	public class XiHashAlgorithm : System.Security.Cryptography.HashAlgorithm
	{
		private System.Security.Cryptography.HashAlgorithm i_HashAlgorithm;
	
		/// <summary>
		/// Instance field initialisers run after the static constructor has finished, so this picks
		/// up the configured default.
		/// </summary>
		private HashAlgorithm i_SelectedHashAlgorithm = DefaultHashAlgorithm;
		private static HashAlgorithm s_SelectedHashAlgorithm;
		private byte[] i_Hash;

		static XiHashAlgorithm()
		{
			// Default wenn Sha-256 im Setup nicht auftaucht.
			s_SelectedHashAlgorithm = HashAlgorithm.Sha256;	
			 
			Configuration configuration = null;
			HashAlgorithmConfig config = null;

			// Only opening the configuration is guarded: an unreadable file keeps Sha256, while
			// exceptions from GetSection below are not caught here.
			try
			{
				configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
			}
			catch
			{			
				// Konfiguration nicht lesbar, Standardwert bleibt erhalten
				configuration = null;
			}
			
			if (configuration != null)
			{
				config = configuration.GetSection("XiHashAlgorithm") as
					HashAlgorithmConfig;
			}
			
			// A missing section, or one that is not a HashAlgorithmConfig, also leaves Sha256.
			if (config != null)
			{
				s_SelectedHashAlgorithm = config.HashAlgorithm;
			}
			else
			{
				s_SelectedHashAlgorithm = HashAlgorithm.Sha256;
			}
		}

		public static HashAlgorithm DefaultHashAlgorithm
		{
			get
			{
				return s_SelectedHashAlgorithm;				
			}
		}
		
		/// <summary>
		/// Built from the static configured choice, not from any instance; an enum value outside
		/// the five cases gives null.
		/// </summary>
		public static AsnObjectIdentifier HashIdentifier
		{
			get
			{
				switch(s_SelectedHashAlgorithm)
				{
					case AlleLio.Cryptography.HashAlgorithm.RipeMd160:
						return (AsnObjectIdentifier)new OID.RipeMd160HashAlgorithm();
					case AlleLio.Cryptography.HashAlgorithm.Sha1:
						return (AsnObjectIdentifier)new OID.Sha1HashAlgorithm();
					case AlleLio.Cryptography.HashAlgorithm.Sha256:
						return (AsnObjectIdentifier)new OID.Sha256HashAlgorithm();
					case AlleLio.Cryptography.HashAlgorithm.Sha384:
						return (AsnObjectIdentifier)new OID.Sha384HashAlgorithm();
					case AlleLio.Cryptography.HashAlgorithm.Sha512:
						return (AsnObjectIdentifier)new OID.Sha512HashAlgorithm();
					default:
						return null;
				}
			}
		}
		
		public static AsnSequence HashAlgorithmSequence
		{
			get
			{
				// An OID followed by an ASN.1 NULL for the parameters.
				return new AsnSequence(new TLVNode[] {HashIdentifier, new AsnNull()});
			}
		}

		public XiHashAlgorithm()
		{
			Initialize(i_SelectedHashAlgorithm);
		}

		public XiHashAlgorithm(string hashName)
		{					
			try
			{
				// Enum member names such as "Sha256" are tried first; text that is not a name or
				// number, for example a dotted OID, falls into the catch. Enum.Parse also accepts
				// a number, and an undefined one reaches the default case of Initialize.
				i_SelectedHashAlgorithm = (HashAlgorithm)Enum.Parse(typeof(HashAlgorithm), hashName);
			}
			catch
			{
				// Dotted OID strings map to the five supported algorithms; any other text throws
				// AlgorithmTypeException.
				if (hashName == "1.3.14.3.2.26")
				{
					i_SelectedHashAlgorithm = HashAlgorithm.Sha1;					
				}
				else if (hashName == "1.3.36.3.2.1")
				{	
					i_SelectedHashAlgorithm = HashAlgorithm.RipeMd160;
				}				
				else if (hashName == "2.16.840.1.101.3.4.2.1")
				{
					i_SelectedHashAlgorithm = HashAlgorithm.Sha256;					
				}
				else if (hashName == "2.16.840.1.101.3.4.2.2")
				{
					i_SelectedHashAlgorithm = HashAlgorithm.Sha384;					
				}
				else if (hashName == "2.16.840.1.101.3.4.2.3")
				{
					i_SelectedHashAlgorithm = HashAlgorithm.Sha512;					
				}
				else
				{
					throw new AlleLio.Cryptography.AlgorithmTypeException("Wird nicht unterstützt. " +
						"Erlaubt sind SHA-1, RIPEMD-160, SHA-256, SHA-384 und SHA-512.");
				}
			}

			Initialize(i_SelectedHashAlgorithm);
		}
		
		public void Initialize(HashAlgorithm algorithm)
		{
			// Replaces only the inner object; the HashAlgorithm property keeps the value chosen at
			// construction.
			switch(algorithm)
			{
				case AlleLio.Cryptography.HashAlgorithm.RipeMd160:
					i_HashAlgorithm = new RIPEMD160Managed();
					break;
				case AlleLio.Cryptography.HashAlgorithm.Sha1:
					i_HashAlgorithm = new SHA1Managed();
					break;
				case AlleLio.Cryptography.HashAlgorithm.Sha256:
					i_HashAlgorithm = new SHA256Managed();
					break;
				case AlleLio.Cryptography.HashAlgorithm.Sha384:
					i_HashAlgorithm = new SHA384Managed();
					break;
				case AlleLio.Cryptography.HashAlgorithm.Sha512:
					i_HashAlgorithm = new SHA512Managed();
					break;
				default:
					throw new AlleLio.Cryptography.AlgorithmTypeException("Wird nicht unterstützt. " +
						"Erlaubt sind SHA-1, RIPEMD-160, SHA-256, SHA-384 und SHA-512.");
			}			
		}

		public HashAlgorithm HashAlgorithm
		{
			get{ return i_SelectedHashAlgorithm;}
		}

		#region overide System.Security.Cryptography.HashAlgorithm
		public override bool CanReuseTransform
		{
			get
			{
				return i_HashAlgorithm.CanReuseTransform;
			}
		}
        		
		public override bool CanTransformMultipleBlocks
		{
			get
			{
				return i_HashAlgorithm.CanTransformMultipleBlocks;
			}
		}
        
		public override bool Equals(object obj)
		{
			return i_HashAlgorithm.Equals(obj);
		}
        
		public override int GetHashCode()
		{
			return i_HashAlgorithm.GetHashCode();
		}
        
		/// <summary>
		/// Read from the inner algorithm, so it reflects the last digest the inner object
		/// completed.
		/// </summary>
		public override byte[] Hash
		{
			get
			{
				return i_HashAlgorithm.Hash;
			}
		}
        
		public override int HashSize
		{
			get
			{
				return i_HashAlgorithm.HashSize;
			}
		}
        
		public override void Initialize()
		{
			i_HashAlgorithm.Initialize();
		}
        
		public override int InputBlockSize
		{
			get
			{
				return i_HashAlgorithm.InputBlockSize;
			}
		}
        
		public override int OutputBlockSize
		{
			get
			{
				return i_HashAlgorithm.OutputBlockSize;
			}
		}

		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			// Hashing needs no output copy, so the output buffer is null; the inner algorithm
			// accumulates state until HashFinal.
			i_HashAlgorithm.TransformBlock(array, ibStart, cbSize, null, 0);
		}

		protected override byte[] HashFinal()
		{
			// An empty final block completes the inner hash so its Hash property holds the digest,
			// which is also kept in i_Hash.
			i_HashAlgorithm.TransformFinalBlock(new byte[0], 0, 0);
			i_Hash = i_HashAlgorithm.Hash;
			return i_Hash;
		}
		#endregion
		#region wrap System.Security.Cryptography.HashAlgorithm
		public void Clear()
		{
			i_HashAlgorithm.Clear();
		}
        
		public byte[] ComputeHash(byte[] buffer)
		{
			return i_HashAlgorithm.ComputeHash(buffer);
		}
        
		public byte[] ComputeHash(System.IO.Stream inputStream)
		{
			return i_HashAlgorithm.ComputeHash(inputStream);			
		}
        
		public byte[] ComputeHash(byte[] buffer, int offset, int count)
		{
			return i_HashAlgorithm.ComputeHash(buffer, offset, count);
		}

		/// <summary>
		/// new hides the base class's static factory, so Create called through XiHashAlgorithm
		/// returns an instance using the configured default.
		/// </summary>
		public static new System.Security.Cryptography.HashAlgorithm Create()
		{
			return new XiHashAlgorithm();
		}

		public static new System.Security.Cryptography.HashAlgorithm Create(string hashName)
		{
			return new XiHashAlgorithm(hashName);
		}
        
		public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			return i_HashAlgorithm.TransformBlock(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
		}
        
		public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
		{
			return i_HashAlgorithm.TransformFinalBlock(inputBuffer, inputOffset, inputCount);
		}
		#endregion
	}
}
