/*
 * Wraps the BouncyCastle RsaEngine so RSA can run with either exponent in either direction, in raw
 * blocks with optional PKCS#1-style padding through Pkcs1Padding. The public overloads only turn
 * their key form (ASN.1 public-key info, RSAParameters, byte arrays, BigIntegers or
 * AsymmetricKeyParameter) into an initialized engine. Most then pass it to one of two private
 * cores, Decrypt(data, engine, digest) or Encrypt(data, engine). The cores split the data into
 * blocks, apply or strip padding and join the results. Encrypting with the private exponent and
 * decrypting with the public one is a supported pairing, and Session and SessionManager rely on
 * it.
 */
using System;
using System.Security.Cryptography;
using System.IO;

using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Math;

using AlleLio.Base;


namespace AlleLio.Cryptography
{
	/// <summary>
	/// Eine RSA Implementierung die weniger restriktiv als .NET Security ist (Modulus max 2048 und exponent max 128 im .NET Framework).
	/// </summary>
	
	public class RsaProvider
	{
		/// <summary>
		/// Entschlüsseln mit Public Key.
		/// </summary>
		/// <returns>Das decrypted data</returns>
		public static byte[] Decrypt(byte[] data, TLVNode publicKeyInfo)
		{
			// data to decrypt can be null
			if (data == null || data.Length == 0)
				return data;

            // Child 1 of the public-key info is a bit string wrapping the RSAPublicKey sequence;
            // its leading 0x00 (the unused-bits count written by SessionManager) must be removed
            // before the bytes parse as a sequence.
            byte[] encodedKey = publicKeyInfo.ChildNodes[1].Value;

            if (encodedKey[0] == 0)
			{
				encodedKey = XiBinary.SubSet(encodedKey, 1, encodedKey.Length - 1);
			}

			byte[] strippedData = data;
			while(strippedData[0] == 0)
			{
				strippedData = XiBinary.SubSet(strippedData, 1, strippedData.Length - 1);

			}
			
			// The inner sequence holds the modulus as child 0 and the public exponent as child 1,
			// read as unsigned magnitudes.
			TLVNode asn = TLVNode.Create(encodedKey);

			RsaEngine ceshen = new RsaEngine();
			BigInteger M = new BigInteger(1, asn.ChildNodes[0].Value);
			BigInteger E = new BigInteger(1, asn.ChildNodes[1].Value);

			// we're doing Public Key Decryption, so it's not private
			ceshen.Init(false, new RsaKeyParameters(false, M, E));

			// Passing a null digest means the single-block unpadding in the core runs without a
			// digest algorithm.
			return Decrypt(data, ceshen, null);
		}


		/// <summary>
		/// Entschlüsseln mit Public Key.
		/// </summary>
		/// <returns>Das decrypted data</returns>
		public static byte[] Decrypt(byte[] data, TLVNode publicKeyInfo, string digestAlgorithm)
		{
			// data to decrypt can be null
			if (data == null || data.Length == 0)
				return data;

			// Same key parsing as the overload above; the only difference is that digestAlgorithm
			// reaches the single-block unpadding.
			byte[] encodedKey = publicKeyInfo.ChildNodes[1].Value;

			if (encodedKey[0] == 0)
			{
				encodedKey = XiBinary.SubSet(encodedKey, 1, encodedKey.Length - 1);
			}

			byte[] strippedData = data;
			while(strippedData[0] == 0)
			{
				strippedData = XiBinary.SubSet(strippedData, 1, strippedData.Length - 1);

			}
			
			TLVNode asn = TLVNode.Create(encodedKey);

			RsaEngine ceshen = new RsaEngine();
			BigInteger M = new BigInteger(1, asn.ChildNodes[0].Value);
			BigInteger E = new BigInteger(1, asn.ChildNodes[1].Value);

			// we're doing Public Key Decryption, so it's not private
			ceshen.Init(false, new RsaKeyParameters(false, M, E));

			return Decrypt(data, ceshen, digestAlgorithm);
		}


		/// <summary>
		/// Entschlüsseln eines Chipers.
		/// </summary>
		/// <param name="data">Die zu entschlüsselnden Bytes.</param>
		/// <param name="key">Der benutzte Schlüssel.</param>
		/// <param name="isPrivate">Gibt an ob es sich um den privaten oder öffentlichen Schlüssel handelt.</param>
		/// <returns>Die entschlüsselten Bytes.</returns>
		public static byte[] Decrypt(byte[] data, RSAParameters key, bool isPrivate)
		{
            // The modulus is shared; a private key applies D and a public key applies Exponent,
            // both read as unsigned big-endian bytes.
            return isPrivate ? Decrypt(data, key.Modulus, key.D, isPrivate) : Decrypt(data, key.Modulus, key.Exponent, isPrivate);
		}

		/// <summary>
		/// Entschlüsseln eines Chipers.
		/// </summary>
		/// <param name="data">Die zu entschlüsselnden Bytes.</param>
		/// <param name="modulus">Der Modulus des Schlüssels.</param>
		/// <param name="exponent">Der Exponent des Schlüssels.</param>
		/// <param name="isPrivate">Gibt an ob es sich um den privaten oder öffentlichen Schlüssel handelt.</param>
		/// <returns>Die entschlüsselten Bytes.</returns>
		public static byte[] Decrypt(byte[] data, byte[] modulus, byte[] exponent, bool isPrivate)
		{
			// Sign 1 makes bytes with the top bit set read as positive, and a leading 0x00 changes
			// nothing.
			return Decrypt(data, new BigInteger(1, modulus), new BigInteger(1, exponent), isPrivate);
		}
		/// <summary>
		/// Entschlüsseln eines Chipers.
		/// </summary>
		/// <param name="data">Die zu entschlüsselnden Bytes.</param>
		/// <param name="modulus">Der Modulus des Schlüssels.</param>
		/// <param name="exponent">Der Exponent des Schlüssels.</param>
		/// <returns>Die entschlüsselten Bytes.</returns>
		public static byte[] Decrypt(byte[] data, BigInteger modulus, BigInteger exponent)
		{
			// Defaults to the private flag; SessionManager.Decrypt uses this overload with its
			// private exponent.
			return Decrypt(data, modulus, exponent, true);
		}

		/// <summary>
		/// Entschlüsseln eines Chipers.
		/// </summary>
		/// <param name="data">Die zu entschlüsselnden Bytes.</param>
		/// <param name="modulus">Der Modulus des Schlüssels.</param>
		/// <param name="exponent">Der Exponent des Schlüssels.</param>
		/// <param name="isPrivate">Gibt an ob es sich um den privaten oder öffentlichen Schlüssel handelt.</param>
		/// <returns>Die entschlüsselten Bytes.</returns>
		public static byte[] Decrypt(byte[] data, BigInteger modulus, BigInteger exponent, bool isPrivate)
		{
			RsaEngine engine = new RsaEngine();

			// forEncryption is false for every decrypt overload, so the engine reports decryption
			// block sizes in the core.
			engine.Init(false, new RsaKeyParameters(isPrivate, modulus, exponent));

			return Decrypt(data, engine, null);
		}

		/// <summary>
		/// Entschlüsseln eines Chipers.
		/// </summary>
		/// <param name="data">Die zu entschlüsselnden Bytes.</param>
		/// <param name="key">Der benutzte Schlüssel.</param>
		/// <returns>Die entschlüsselten Bytes.</returns>
		public static byte[] Decrypt(byte[] data, AsymmetricKeyParameter key)
		{
			RsaEngine engine = new RsaEngine();

			engine.Init(false, key);

			return Decrypt(data, engine, null);
		}

		/// <summary>
		/// Shared decryption core for every overload: it expects an engine already initialized for
		/// decryption and returns the recovered bytes, with padding removed where Pkcs1Padding
		/// accepts it.
		/// </summary>
		private static byte[] Decrypt(byte[] data, RsaEngine engine, string digestAlgorithm)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			// When decrypting, the input block is the full modulus length, e.g. 128 bytes for a
			// 1024-bit key. A 129-byte input starting with 0x00, as a signed big-endian number
			// gives, is trimmed to 128 so it takes the single-block path.
			int blockLength = engine.GetInputBlockSize();

			// achtung wenn das Bit 7 gesetzt wird nimmt das NET Framework es als Char und die bytes sind im dezimalen System viel zu groß.
			if (data.Length == blockLength + 1 && data[0] == 0)
				data = XiBinary.SubSet(data, 1, data.Length - 1);

			// wenn die Daten nur einen Block sind, dann keinen MemoryStream aufbauen
			if (data.Length == blockLength)
			{
				// Single block: decrypt, then try to strip padding; if Pkcs1Padding throws, the
				// raw decrypted block is returned, so both padded and unpadded plaintexts come
				// back.
				byte[] decryptedBlock = engine.ProcessBlock(data, 0, data.Length);
				try
				{
					Pkcs1Padding paddingClass = new Pkcs1Padding(decryptedBlock, digestAlgorithm);
					return paddingClass.Value;
				}
				catch
				{
					// error -> unpadded block! return decrypted block as is
					return decryptedBlock;
				}
			}

			// Several blocks: consecutive blockLength chunks are decrypted, each is unpadded or
			// kept raw, and the pieces are joined; e.g. 256 bytes under a 1024-bit key give two
			// 128-byte chunks.
			using (MemoryStream outputStream = new MemoryStream())
			{
				int inputIndex = 0;

				while (inputIndex < data.Length)
				{
					byte[] decryptedBlock = engine.ProcessBlock(data, inputIndex, blockLength);

					try
					{
						// This path never passes digestAlgorithm; only the single-block path above
						// uses it.
						Pkcs1Padding paddingClass = new Pkcs1Padding(decryptedBlock);
						outputStream.Write(paddingClass.Value, 0, paddingClass.Value.Length);
					}
					catch
					{
						outputStream.Write(decryptedBlock, 0, decryptedBlock.Length);
					}

					inputIndex += blockLength;
				}

				return outputStream.ToArray();
			}
		}

		/// <summary>
		/// Verschlüsseln des Klartextes.
		/// </summary>
		/// <param name="data">Der Klartext.</param>
		/// <param name="key">Der benutzte Schlüssel.</param>
		/// <param name="isPrivate">Gibt an ob es sich um den privaten oder öffentlichen Schlüssel handelt.</param>
		/// <returns>Die verschlüsselten Bytes.</returns>
		public static byte[] Encrypt(byte[] data, RSAParameters key, bool isPrivate)
		{
            // Same key selection as the RSAParameters Decrypt: D when private, Exponent when
            // public.
            return isPrivate ? Encrypt(data, key.Modulus, key.D, isPrivate) : Encrypt(data, key.Modulus, key.Exponent, isPrivate);
		}

		/// <summary>
		/// Verschlüsseln des Klartextes.
		/// </summary>
		/// <param name="data">Der zu verschlüsselnde Klartext.</param>
		/// <param name="modulus">Der Modulus des Schlüssels.</param>
		/// <param name="exponent">Der Exponent des Schlüssels.</param>
		/// <param name="isPrivate">Gibt an ob es sich um den privaten oder öffentlichen Schlüssel handelt.</param>
		/// <returns>Die verschlüsselten Bytes.</returns>
		public static byte[] Encrypt(byte[] data, byte[] modulus, byte[] exponent, bool isPrivate)
		{
			return Encrypt(data, new BigInteger(1, modulus), new BigInteger(1, exponent), isPrivate);
		}

		/// <summary>
		/// Verschlüsseln des Klartextes.
		/// </summary>
		/// <param name="data">
		/// Der Klartext.
		/// </param>
		/// <param name="publicKeyInfo">
		/// Die Public-Key-Info mit dem öffentlichen Schlüssel.
		/// </param>
		/// <returns>
		/// Die verschlüsselten Bytes.
		/// </returns>
		public static byte[] Encrypt(byte[] data,
			TLVNode publicKeyInfo)
		{
			// data to encrypt can be null
			if (data == null || data.Length == 0)
				return data;

			// Same bit-string stripping and RSAPublicKey parsing as the public-key-info Decrypt,
			// but the engine is set up for encryption with the public exponent.
			byte[] encodedKey = publicKeyInfo.ChildNodes[1].Value;
			if (encodedKey[0] == 0)
			{
				encodedKey = XiBinary.SubSet(encodedKey, 1, encodedKey.Length - 1);
			}
			TLVNode asn = TLVNode.Create(encodedKey);

			RsaEngine ceshen = new RsaEngine();
			BigInteger M = new BigInteger(1, asn.ChildNodes[0].Value);
			BigInteger E = new BigInteger(1, asn.ChildNodes[1].Value);

			// we're doing Public Key Encryption, so it's not private
			ceshen.Init(true, new RsaKeyParameters(false, M, E));

			return Encrypt(data, ceshen);
		}

		/// <summary>
		/// Verschlüsseln des Klartextes.
		/// </summary>
		/// <param name="data">Der Klartext.</param>
		/// <param name="modulus">Der Modulus des Schlüssels.</param>
		/// <param name="exponent">Der Exponent des Schlüssels.</param>
		/// <returns>Die verschlüsselten Bytes.</returns>
		public static byte[] Encrypt(byte[] data, BigInteger modulus, BigInteger exponent)
		{
			// Defaults to the private flag; SessionManager.Encrypt uses this overload so peers can
			// decrypt with its published public key.
			return Encrypt(data, modulus, exponent, true);
		}

		/// <summary>
		/// Verschlüsseln des Klartextes.
		/// </summary>
		/// <param name="data">Der Klartext.</param>
		/// <param name="key">Der benutzte Schlüssel.</param>
		/// <returns>Die verschlüsselten Bytes.</returns>
		public static byte[] Encrypt(byte[] data, AsymmetricKeyParameter key)
		{
			// data to encrypt can be null
			if (data == null || data.Length == 0)
				return data;

			// This overload does not go through the shared core: it always yields exactly one
			// engine block.
			RsaEngine engine = new RsaEngine();
			engine.Init(true, key);

			int blockLength = engine.GetInputBlockSize();
			byte[] finalData = null;

			// Padding needs at least two spare bytes; e.g. with a 127-byte block, 126 bytes are
			// encrypted raw while 100 bytes are first padded up to 127.
			if (blockLength - data.Length < 2)
				finalData = data;
			else
			{
				Pkcs1Padding paddingClass = new Pkcs1Padding(data, blockLength);
				finalData = paddingClass.PaddedValue;
			}

			return engine.ProcessBlock(finalData, 0, finalData.Length);
		}

		/// <summary>
		/// Verschlüsseln des Klartextes.
		/// </summary>
		/// <param name="data">Der Klartext.</param>
		/// <param name="modulus">Der Modulus des Schlüssels.</param>
		/// <param name="exponent">Der Exponent des Schlüssels.</param>
		/// <param name="isPrivate">Gibt an ob es sich um den privaten oder öffentlichen Schlüssel handelt.</param>
		/// <returns>Die verschlüsselten Bytes.</returns>
		public static byte[] Encrypt(byte[] data, BigInteger modulus, BigInteger exponent, bool isPrivate)
		{
			if (data == null || data.Length == 0)
			{
				return data;
			}

			RsaEngine engine = new RsaEngine();
			engine.Init(true, new RsaKeyParameters(isPrivate, modulus, exponent));

			return Encrypt(data, engine);
		}

		/// <summary>
		/// Shared encryption core: it expects an engine initialized for encryption and writes one
		/// output block per input chunk into a single array.
		/// </summary>
		private static byte[] Encrypt(byte[] data, RsaEngine engine)
		{
			// For encryption the engine takes one byte less than the modulus and emits the full
			// modulus, e.g. 127 in and 128 out for a 1024-bit key.
			int inBlock = engine.GetInputBlockSize();
			int outBlock = engine.GetOutputBlockSize();

			// Input longer than one block is split into chunks two bytes shorter than the block,
			// leaving room for padding; with 1024 bits, chunks hold 125 bytes.
			bool needsPadding = inBlock < data.Length;
			if (needsPadding)
				inBlock -= 2;

			// Space for the rounded-up number of chunks times the output block; e.g. 300 bytes
			// with 125-byte chunks gives 3 × 128 = 384 bytes.
			byte[] outData = new byte[(data.Length + inBlock - 1) / inBlock * outBlock];

			// Input that exactly fills one input or output block is encrypted raw in a single
			// call.
			if (data.Length == outBlock || data.Length == inBlock)
			{
				return engine.ProcessBlock(data, 0, data.Length);
			}
			int c = 0;
			int dataLen = 0;

			int i = 0;

			while (i < data.Length)
			{
				byte[] perData = new byte[outBlock];
				// The chunk begins at i and covers at most one chunk size; its real length, read
				// back through dataLen, drives the advance below.
				byte[] finalData = XiBinary.SubSet(data, i, (i + Math.Min(data.Length - i - 1, inBlock - 1)));

				dataLen = finalData.Length;
				// if not fixedlength then pkcs1 type 1 (zero:block_type:padding:zero:data)
				if (needsPadding || data.Length < inBlock - 2)
				{
					// When splitting, each chunk is padded back up to the engine's full input
					// block (inBlock + 2); short single inputs are padded to inBlock.
					Pkcs1Padding paddingClass = new Pkcs1Padding(finalData, inBlock + (needsPadding ? 2 : 0));
					finalData = paddingClass.PaddedValue;
				}

				perData = engine.ProcessBlock(finalData, 0, finalData.Length);
				// Block c lands at offset c × outBlock, so the output keeps the order of the input
				// chunks.
				Array.Copy(perData, 0, outData, c * outBlock, perData.Length);
				c++;

				i += dataLen;
			}

			return outData;
		}
	}
}
