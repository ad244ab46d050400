/*
 * Verifies hashes, signed documents, X.509 certificate chains, attribute certificates and OCSP
 * responses, and every check follows one pattern: RSA-decrypt a signature with the signer's public
 * key into a digest structure, then compare its hash with one that ComputeHash computes over the
 * signed bytes. Certificate checks recurse from a certificate to its issuer up to a trusted root.
 * A CertificateTree tracks the current path so loops stop the recursion, and outcomes are cached
 * in CertificateVerificationCache. Results are written into result objects owned by the
 * certificates and signatures themselves, and the asynchronous entry points return these at once
 * while a delegate fills them on a worker. GetOcspResponse verifies each response signer with the
 * OCSP flag set, so the chain check does not query OCSP again for that signer.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;

using System.Runtime.Remoting.Messaging;

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using AlleLio.Cryptography.X509;
using Org.BouncyCastle.Crypto.Digests;

using AlleLio.Base;

using Org.BouncyCastle.Math;


namespace AlleLio.Cryptography
{			
	/// <summary>
	/// Die XiVerifier Klasse verwaltet die Möglichkeiten von Überprüfung von Zertifikaten,
	/// Signaturen, Zertifikatssperrlisten und Attributzertifikaten.
	/// </summary>
	public class XiVerifier
	{		
		/// <summary>
		/// All callers share one SHA-1 hasher and one MD5 hasher from .NET, plus one MD4 digest and
		/// one MD2 digest from BouncyCastle, for the life of the process. ComputeHash locks each
		/// instance before use because these objects keep internal state between calls. The other
		/// algorithms get a fresh digest on every call and need no lock.
		/// </summary>
		private static SHA1Managed s_Sha1Hasher = new SHA1Managed();
		private static MD5CryptoServiceProvider s_MD5 = new MD5CryptoServiceProvider();
		private static MD4Digest s_MD4 = new MD4Digest();
		private static MD2Digest s_MD2 = new MD2Digest();


		/// <summary>
		/// Gibt die Bezeichnung des Verschlüsselungs-Algorithmus für den übergebenen Algorithmus an.
		/// </summary>
		/// <param name="algorithmIdentifier">Der Algorithmen-Identifizierer.</param>
		/// <returns></returns>
		public static string GetEncryptionMethod(TLVNode algorithmIdentifier)
		{
			// The node is an AlgorithmIdentifier whose first child holds the OID bytes. A null
			// node and a node with no children are both rejected with ArgumentNullException before
			// that child is read.
			if(algorithmIdentifier == null || algorithmIdentifier.ChildCount == 0)
				throw new ArgumentNullException("algorithmIdentifier");
		 
			// The raw value of the first child is wrapped as an object identifier and passed to
			// the overload below, which does the prefix matching.
			return GetEncryptionMethod(new AsnObjectIdentifier(algorithmIdentifier.ChildNodes[0].Value));
		}

		/// <summary>
		/// Gibt die Bezeichnung des Verschlüsselungs-Algorithmus für den übergebenen Algorithmus an.
		/// </summary>
		/// <param name="algorithmIdentifier">Der Algorithmen-Identifizierer.</param>
		public static string GetEncryptionMethod(AsnObjectIdentifier algorithmIdentifier)
		{
			// Matching is by prefix, so a whole family of signature OIDs collapses to one
			// key-algorithm OID. For example, '1.2.840.113549.1.1.11' starts with
			// '1.2.840.113549.1.1' and yields '1.2.840.113549.1.1.1', and so does anything under
			// '1.3.36.3.3.1'.
			string oidString = algorithmIdentifier.OidString;

			if(oidString.StartsWith("1.2.840.113549.1.1") || oidString.StartsWith("1.3.36.3.3.1")) // rsaEncryption
				return "1.2.840.113549.1.1.1";
			if(oidString.StartsWith("1.2.840.10040.4")) // DSA
				return "1.2.840.10040.4.1";

			// Any OID outside these prefixes yields the string 'UNKNOWN' rather than an exception,
			// so callers must compare the result instead of relying on a throw.
			return "UNKNOWN";
		}

		/// <summary>
		/// Gibt die Bezeichnung des Hash-Algorithmus für den übergebenen Algorithmus an.
		/// </summary>
		/// <param name="algorithmIdentifier">Der Algorithmen-Identifizierer.</param>
		/// <returns>String</returns>
		public static string GetHashMethod(TLVNode algorithmIdentifier)
		{
			if(algorithmIdentifier == null || algorithmIdentifier.ChildCount == 0)
				throw new ArgumentNullException("algorithmIdentifier");

			// Unlike GetEncryptionMethod, this matches the exact OID and maps a combined signature
			// algorithm to the OID of its hash alone. For example, '1.2.840.113549.1.1.5' gives
			// '1.3.14.3.2.26', the same string ComputeHash accepts for SHA-1.
			string oidString = new AsnObjectIdentifier(algorithmIdentifier.ChildNodes[0].Value).OidString;

			if(oidString == "1.2.840.113549.1.1.11") // sha256WithRSAEncryption
				return "2.16.840.1.101.3.4.2.1";
			if(oidString == "1.2.840.113549.1.1.5") // sha1WithRSAEncryption
				return "1.3.14.3.2.26";
			if(oidString == "1.3.36.3.3.1.2") // rsaSignatureWithRipemd160
				return "1.3.36.3.2.1";
			if(oidString == "1.2.840.113549.1.1.13") // sha512WithRSAEncryption
				return "2.16.840.1.101.3.4.2.3";
			if(oidString == "1.2.840.113549.1.1.12") // sha384WithRSAEncryption
				return "2.16.840.1.101.3.4.2.2";
			if(oidString == "1.2.840.113549.1.1.14") // sha224WithRSAEncryption
				return "2.16.840.1.101.3.4.2.4";
			if(oidString == "1.2.840.113549.1.1.2") // md2WithRSAEncryption
				return "1.2.840.113549.2.2";
			if(oidString == "1.2.840.113549.1.1.4") // md5WithRSAEncryption
				return "1.2.840.113549.2.5";
			// The DSA entries are matched by prefix, and all of them map to the SHA-1 OID.
			if(oidString.StartsWith("1.2.840.10040.4.3")) // DSA SHA1
				return "1.3.14.3.2.26";

			// Signature algorithms not listed above throw AlgorithmTypeException, and the message
			// carries the OID text.
			throw new AlgorithmTypeException("Unknown algorithm identifier. " + oidString);
		}

		/// <summary>
		/// Reads the hash OID out of a decoded digest structure shaped { { OID, parameters }, hash
		/// value }, the shape the verify methods get after RSA-decrypting a signature. Any other
		/// shape, such as the result of decrypting with the wrong key, is rejected with a generic
		/// exception.
		/// </summary>
		public static string GetHashMethodFromDigest(TLVNode digest)
		{
			if(digest.ChildNodes.Length != 2 || digest.ChildNodes[0].ChildNodes.Length != 2 || !(digest.ChildNodes[0].ChildNodes[0] is AsnObjectIdentifier)) 
				throw new Exception("Digest invalid!");

			return ((AsnObjectIdentifier) digest.ChildNodes[0].ChildNodes[0]).OidString;
		}

		#region Überprüfen von Hashwerten.
		/// <summary>
		/// Takes the algorithm from the digest's own OID and hashes the data with it. The hash
		/// value inside the digest is not compared here.
		/// </summary>
		public static byte[] ComputeHash(byte[] data, TLVNode digest)
		{
			string hash = GetHashMethodFromDigest(digest);
			return ComputeHash(data, hash);
		}

		public static byte[] ComputeHash(byte[] data, string hashAlgorithm)
		{
			if(data == null) throw new System.ArgumentNullException("data");
			// The algorithm can be given either as a name or as a dotted OID.
			if(hashAlgorithm == null || hashAlgorithm == string.Empty) throw new System.ArgumentNullException("hashAlgorithm");
			
			// Dashes are stripped, so a name such as 'SHA-256' becomes 'SHA256' and then matches
			// 'sha256' below. Names are compared case-insensitively; OIDs use the default
			// comparison.
			hashAlgorithm = hashAlgorithm.Replace("-","");
			// This stays null when no branch matches. VerifyHash turns that null into a 'not
			// implemented' exception.
			byte[] realHash = null;
			
			// The branches are separate ifs rather than else-ifs. Each one tests different
			// strings, so at most one of them runs and fills realHash.
			if(string.Compare(hashAlgorithm, "sha1", true) == 0 || string.Compare(hashAlgorithm, "1.3.14.3.2.26") == 0) // SHA - 160
			{
				// The shared .NET hasher is locked so that concurrent verifications, such as those
				// started by the asynchronous entry points below, do not interleave their state.
				lock(s_Sha1Hasher)
				{
					realHash = s_Sha1Hasher.ComputeHash(data);
				}
			}

			if(string.Compare(hashAlgorithm, "sha224", true) == 0 || string.Compare(hashAlgorithm, "2.16.840.1.101.3.4.2.4") == 0) // SHA - 224
			{
				// BouncyCastle digests follow the update-then-final pattern: BlockUpdate feeds all
				// bytes, GetDigestSize sizes the output and DoFinal writes the hash into it. A new
				// instance on each call avoids any locking.
				Sha224Digest sha224 = new Sha224Digest();
				sha224.BlockUpdate(data, 0, data.Length);

				realHash = new byte[sha224.GetDigestSize()];
				sha224.DoFinal(realHash, 0);
			}

			if(string.Compare(hashAlgorithm, "sha256", true) == 0 || string.Compare(hashAlgorithm, "2.16.840.1.101.3.4.2.1") == 0) // SHA - 256
			{
				Sha256Digest sha256 = new Sha256Digest();
				sha256.BlockUpdate(data, 0, data.Length);

				realHash = new byte[sha256.GetDigestSize()];
				sha256.DoFinal(realHash, 0);
			}

			if(string.Compare(hashAlgorithm, "sha384", true) == 0 || string.Compare(hashAlgorithm, "2.16.840.1.101.3.4.2.2") == 0) // SHA - 384
			{
				Sha384Digest sha384 = new Sha384Digest();
				sha384.BlockUpdate(data, 0, data.Length);

				realHash = new byte[sha384.GetDigestSize()];
				sha384.DoFinal(realHash, 0);
			}

			if(string.Compare(hashAlgorithm, "sha512", true) == 0 || string.Compare(hashAlgorithm, "2.16.840.1.101.3.4.2.3") == 0) // SHA - 512
			{
				Sha512Digest sha512 = new Sha512Digest();
				sha512.BlockUpdate(data, 0, data.Length);

				realHash = new byte[sha512.GetDigestSize()];
				sha512.DoFinal(realHash, 0);
			}

			if(string.Compare(hashAlgorithm, "md5", true) == 0 || string.Compare(hashAlgorithm, "1.2.840.113549.2.5") == 0) // MD5
			{
				lock(s_MD5)
				{
					realHash = s_MD5.ComputeHash(data);
				}
			}

			if(string.Compare(hashAlgorithm, "md4", true) == 0 || string.Compare(hashAlgorithm, "1.2.840.113549.2.4") == 0) // MD4
			{
				lock(s_MD4)
				{
					// The shared digest is fed and finalized inside the lock. DoFinal also resets
					// the digest, so it is ready for the next caller. This branch returns directly
					// instead of falling through to the final return.
					byte[] key = new byte[s_MD4.GetDigestSize()];
					s_MD4.BlockUpdate(data, 0, data.Length);
					s_MD4.DoFinal(key, 0);
					return key;
				}
			}

			if(string.Compare(hashAlgorithm, "md2", true) == 0 || string.Compare(hashAlgorithm, "1.2.840.113549.2.2") == 0) // MD2
			{
				lock(s_MD2)
				{
					// Same pattern as the MD4 branch, applied to the shared MD2 instance.
					byte[] key = new byte[s_MD2.GetDigestSize()];
					s_MD2.BlockUpdate(data, 0, data.Length);
					s_MD2.DoFinal(key, 0);
					return key;
				}
			}
			
			// The RIPEMD variants are matched by name or by their OIDs under 1.3.36.3.2. Of these,
			// only the 160-bit OID is one that GetHashMethod can produce.
			if(string.Compare(hashAlgorithm, "ripemd128", true) == 0 || string.Compare(hashAlgorithm, "1.3.36.3.2.2") == 0) // RIPEMD128
			{
				RipeMD128Digest ripemd128 = new RipeMD128Digest();
				ripemd128.BlockUpdate(data, 0, data.Length);

				realHash = new byte[ripemd128.GetDigestSize()];
				ripemd128.DoFinal(realHash, 0);
			}

			if(string.Compare(hashAlgorithm, "ripemd160", true) == 0 || string.Compare(hashAlgorithm, "1.3.36.3.2.1") == 0) // RIPEMD160
			{
				RipeMD160Digest ripemd160 = new RipeMD160Digest();
				ripemd160.BlockUpdate(data, 0, data.Length);

				realHash = new byte[ripemd160.GetDigestSize()];
				ripemd160.DoFinal(realHash, 0);
			}

			if(string.Compare(hashAlgorithm, "ripemd256", true) == 0 || string.Compare(hashAlgorithm, "1.3.36.3.2.3") == 0) // RIPEMD256
			{
				RipeMD256Digest ripemd256 = new RipeMD256Digest();
				ripemd256.BlockUpdate(data, 0, data.Length);

				realHash = new byte[ripemd256.GetDigestSize()];
				ripemd256.DoFinal(realHash, 0);
			}

			// A null result here means the algorithm string was not recognized.
			return realHash;
		}

		/// <summary>
		/// Prüft, ob ein bestimmter Wert einem realen Hashwerte entspricht.
		/// </summary>
		/// <param name="data">Die zu überprüfenden Daten.</param>
		/// <param name="hashValue">Der Hashwert der Daten.</param>
		/// <param name="hashAlgorithm">Den Algorithmus, der den Hashwert der Daten erzeugt haben soll.</param>
		/// <returns>Zurückgelieferte Daten ob der Hash stimmt.</returns>
		public static bool VerifyHash(byte[] data, byte[] hashValue, string hashAlgorithm, out byte[] realHash)
		{
			// The computed hash is passed back through realHash even when it does not match, so
			// callers can report what the data actually hashes to.
			if(hashValue == null) throw new ArgumentNullException("hashValue");
			realHash = ComputeHash(data, hashAlgorithm);
			// Only a recognized algorithm reaches the byte comparison. An unknown one throws
			// instead of returning false, which keeps 'not supported' apart from 'does not match'.
			if(realHash != null)
			{
				return XiBinary.IsEqual(realHash, hashValue);
			}
			throw new Exception("Hash algorithm '" + hashAlgorithm + "' is not implemented.");
		}
		
		public static bool VerifyHash(byte[] data, TLVNode digest, out byte[] realHash)
		{
			// This is the same shape check as in GetHashMethodFromDigest. The algorithm OID comes
			// from the first inner child, and the expected hash value comes from the second
			// top-level child.
			if(digest.ChildNodes.Length != 2 || digest.ChildNodes[0].ChildNodes.Length != 2 || !(digest.ChildNodes[0].ChildNodes[0] is AsnObjectIdentifier))
				throw new Exception("Digest invalid!");

			string hashType = ((AsnObjectIdentifier) digest.ChildNodes[0].ChildNodes[0]).OidString;
			byte[] digestValue = digest.ChildNodes[1].Value;
						
			return VerifyHash(data, digestValue, hashType, out realHash);
		}

		/// <summary>
		/// Prüft, ob ein bestimmter Wert einem realen Hashwerte entspricht.
		/// </summary>
		/// <param name="data">Die zu überprüfenden Daten.</param>
		/// <param name="signature">Die Signatur der Daten.</param>
		/// <param name="result">Rückgabeklasse für die Funktion</param>
		public static void VerifyHash(byte[] data, Signature signature, VerifyHashResult result)
		{
			if(data == null)
				throw new System.ArgumentNullException("data");
			if(signature == null)
				throw new System.ArgumentNullException("signature");

			// A signature with no signer entries is reported as a single general error, and no
			// per-signer slots are set up.
			if(signature.SignerInfo.Length == 0)
			{
				result.AddError("Es wurden keine Unterschriften gefunden.");
				return;
			}

			// Sizing the result first lets every later call address signer i by its index.
			result.SetSignersCount(signature.SignerInfo.Length);

			// Each signer is checked on its own. Any failure inside the try becomes an error for
			// that index with HashEqual set to false, and the loop goes on with the next signer.
			for(int i=0; i<signature.SignerInfo.Length; ++i)
			{
				SignerInfo siginfo = signature.SignerInfo[i];

				try
				{
					byte[] encryptedDigest = siginfo.EncryptedDigest.Value;

					// The signer's certificate is looked up through the issuer-and-serial
					// reference in the signer entry. A null result ends the check for this signer.
					Certificate certificate = signature.GetCertificate(siginfo.IssuerAndSerialNumber);
					if(certificate == null) throw new Exception("Das Signaturzertifikat ist nicht in der Signatur enthalten und konnte nicht in den Microsoft Zertifikatspeichern gefunden werden.");
					
					// The certificate is recorded before any cryptographic check, so the caller
					// learns who signed even when verification fails. VerifySignatureSync later
					// reads these certificates back to verify their chains.
					result.SetCertificate(i, certificate);
					
					// Only RSA is accepted here. The compared string is the OID that
					// GetEncryptionMethod returns for the RSA family.
					if(siginfo.DigestEncryptionAlgorithmString != "1.2.840.113549.1.1.1")
						throw new ApplicationException(string.Format("Verschlüsselungsmethode {0} nicht unterstützt.", siginfo.DigestEncryptionAlgorithmString));
					
					// Decrypting the encrypted digest with the signer's public key gives an
					// encoded structure { { hash OID, parameters }, hash value }. A wrong key or a
					// corrupted block shows up as an exception from Decrypt or Create, or fails
					// the empty-structure check below.
					TLVNode digest = TLVNode.Create(RsaProvider.Decrypt(encryptedDigest, certificate.SubjectPublicKeyInfo, siginfo.DigestAlgorithmString));
					if(digest.ChildCount == 0 || digest.ChildNodes[0].ChildCount == 0)
						throw new ApplicationException("Die entschlüsselten Daten ergeben keinen Message Digest.");
										
					// The hash OID inside the decrypted block is kept for the final comparison
					// with the algorithm the signer entry declares. If the first child is not an
					// OID, the cast yields null and the dereference throws; the catch records that
					// as this signer's error.
					string hashAlgorithm = (digest.ChildNodes[0].ChildNodes[0] as AsnObjectIdentifier).OidString;

					// With signed attributes, verification takes two steps. The RSA block signs
					// the attributes, and the attributes carry the document hash in their
					// MessageDigest entry.
					if(siginfo.AuthenticatedAttributes != null) // Ist es eine Signatur mit Authenticated attributes?
					{
						result.SetAuthenticatedAttributes(i, siginfo.AuthenticatedAttributes);

						if(!siginfo.AuthenticatedAttributes.MessageDigestExists)
							throw new Exception("Das Pflichtattribut MessageDigest fehlt.");

						byte[] messageDigest = siginfo.AuthenticatedAttributes.MessageDigest;

						// The attributes' encoding is hashed with its first byte set to 49, and
						// that byte sequence is what must match the decrypted digest.
						byte[] dd = siginfo.AuthenticatedAttributes.Binary;
						dd[0] = 49;

						byte[] realHash;
						// First step: the decrypted digest must match the hash of the attribute
						// bytes. The algorithm comes from the digest's own OID.
						if(!VerifyHash(dd, digest, out realHash))
							throw new Exception("Der Prüfwert stimmt nicht mit den signierten Attributen überein. Die Signatur wurde verändert.");
						
						// Second step: the document is hashed with the algorithm the signer entry
						// declares and compared with the MessageDigest attribute. The computed
						// hash is stored before the throw, so a mismatch still shows the real
						// value.
						if(!VerifyHash(data, messageDigest, siginfo.DigestAlgorithmString, out realHash))
						{
							result.SetHashValue(i, realHash);
							throw new Exception("Das Dokument wurde verändert oder es handelt sich um das falsche Dokument.");
						}
						result.SetHashValue(i, realHash);
					}
					else
					// Ist es eine Signatur ohne authenticated attributes?
					{
						byte[] realHash;
						// Without attributes, the decrypted digest covers the document directly.
						if(!VerifyHash(data, digest, out realHash))
						{
							result.SetHashValue(i, realHash);
							throw new Exception("Das Dokument wurde verändert oder es handelt sich um das falsche Dokument.");
						}
						result.SetHashValue(i, realHash);
					}

					// Even when the hashes match, the algorithm named in the signer entry must be
					// the same string as the one inside the decrypted block.
					if(siginfo.DigestAlgorithmString.CompareTo(hashAlgorithm) != 0)
						throw new Exception("Der verwendete Hashalgorithmus stimmt nicht mit dem in der Signatur definierten überein.");

					// This line is reached only when every check above has passed.
					result.SetHashEqual(i, true);
				}
				catch(Exception ex)
				{
					result.AddError(i, ex.Message);
					result.SetHashEqual(i, false);						
				}
			}
		}

		/// <summary>
		/// Prüft, ob der angegebene Datendigest richtig ist.
		/// </summary>
		/// <param name="signed">Die gesicherten Daten.</param>
		/// <param name="signerCertificate">Der öffentliche Schlüssel des Zertfikates, das den Digest angeblich verschlüsselte.</param>
		/// <returns>Ergebnis der Überprüfung</returns>
		public static bool VerifyHash(Signed signed, Certificate signerCertificate)
		{			
			if(signed == null)
				throw new System.ArgumentNullException("signed");
			if(signerCertificate == null)
				throw new System.ArgumentNullException("signerCertificate");

			try
			{		
				// Decrypts the stored signature with the candidate signer's public key and
				// compares the resulting digest with the hash of the to-be-signed bytes. A hash
				// mismatch returns false in the normal way. Only exceptions, such as a key that
				// cannot decrypt the block or a malformed digest, reach the catch, which replaces
				// them with a message and drops the original exception.
				TLVNode digest = TLVNode.Create(RsaProvider.Decrypt(signed.EncryptedHash.Value, signerCertificate.SubjectPublicKeyInfo));
				byte[] realHash;
				return VerifyHash(signed.ToBeSigned.Binary, digest, out realHash);
			}
			catch
			{
				throw new Exception("Die Signatur " + signerCertificate.ToString() + " wurde nicht durch den öffentlichen Schlüssel des Zertifikates '" + signerCertificate.ToString() + "' erstellt.");
			}
		}

		/// <summary>
		/// Prüft, ob ein angegebener Datendigest richtig ist.
		/// </summary>
		/// <param name="fileName">Die zu prüfende Datei.</param>
		/// <param name="signature">Die gesicherten Daten.</param>
		/// <param name="result">Plartz für Rückgabedaten</param>
		public static void VerifyHash(string fileName, Signature signature, VerifyHashResult result)
		{
			if(fileName == null)
				throw new ArgumentNullException("fileName");
			if(signature == null)
				throw new ArgumentNullException("signature");
			
			// A missing file becomes an error on the result rather than an exception, the same way
			// per-signer failures are reported.
			if(!File.Exists(fileName))
			{
				result.AddError("Die signierte Datei " + fileName + " konnte nicht gefunden werden.");
				return;
			}
			
			//Verify the stuff 
			FileStream fs = null;
			try
			{
				fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
				
				// The whole file is read into memory with a single Read call, with the length cast
				// to int.
				byte[] data = new byte[fs.Length];
				fs.Read(data, 0, (int) fs.Length);

				// Exceptions that escape the verification itself are also caught below and
				// reported with the read-error prefix.
				VerifyHash(data, signature, result);
			}
			catch(Exception ex)
			{
				result.AddError("Fehler beim Lesen der signierten Datei. " + ex.Message);
			}
			finally
			{
				// The stream is closed whether reading and verification succeeded or failed.
				if(fs != null) fs.Close();
			}
		}

		/// <summary>
		/// Prüft, ob ein angegebener Datendigest richtig ist.
		/// </summary>
		/// <param name="fileName">Die zu prüfende Datei.</param>
		/// <param name="signatureName">Die zu verwendende Signaturdatei.</param>
		/// <param name="result">Platz für Rückgabedaten</param>
		public static void VerifyHash(string fileName, string signatureName, VerifyHashResult result)
		{
			if(fileName == null)
				throw new ArgumentNullException("fileName");
			if(signatureName == null)
				throw new ArgumentNullException("signatureName");
			
			// Both files must exist before the signature is parsed. Each missing file produces its
			// own message and stops the check.
			if(!File.Exists(fileName))
			{
				result.AddError("Die signierte Datei " + fileName + " konnte nicht gefunden werden.");
				return;
			}
			
			if(!File.Exists(signatureName))
			{
				result.AddError("Die Signaturdatei " + signatureName + " konnte nicht gefunden werden.");
				return;
			}

			//Verify the stuff 
			try
			{
				// The signature file is parsed here. A parse failure is reported only as its
				// message on the result.
				Signature signature = new Signature(signatureName);
				VerifyHash(fileName, signature, result);
			}
			catch(Exception ex)
			{
				result.AddError(ex.Message);
			}
		}
		#endregion

		#region Überprüfen von Zertifikatssignaturen.
		/// <summary>
		/// Überprüft die Unterschrift eines Zertifikates.
		/// </summary>
		/// <param name="signed">Das zu überprüfende Zertifikat.</param>
		/// <param name="signerCertificate">Das Zertifikat des Ausstellers.</param>
		/// <returns>Ein Ergebnisobjekt das alle Ergebnisse der Überprüfung angibt.</returns>
		public static VerifySignedResult VerifySigned(Signed signed, Certificate signerCertificate)
		{
			// The result is built from both inputs up front, so it exists even if verification
			// throws. A false from VerifyHash and an exception both end in SetTrustable(false); an
			// exception also adds its error.
			VerifySignedResult result = new VerifySignedResult(signed, signerCertificate);
			try
			{
				bool dataOkay = VerifyHash(signed, signerCertificate);
				result.SetTrustable(dataOkay);
			}
			catch(Exception ex)
			{
				result.AddError(ex);
				result.SetTrustable(false);
			}	

			return result;
		}
		#endregion
				
		#region Überprüfen von Zertifikaten.
		/// <summary>
		/// Überprüft ein Zertifikat.
		/// </summary>
		/// <param name="certificate">Das zu überprüfende Zertifikat.</param>
		/// <param name="async">Gibt an, ob die Überprüfung sychron oder asychron erfolgen soll.</param>
		/// <param name="isOcspCertificate"></param>
		/// <returns>Ergebnisobjekt.</returns>
		public static VerifyCertificateResult VerifyCertificate(Certificate certificate, bool async, bool isOcspCertificate)
		{
			// Both paths pass no extra certificates, so the issuer must come from the
			// certificate's own data or, for a root, from the trusted-root check. Asynchronous
			// mode returns the certificate's shared result object at once; synchronous mode
			// returns it completed.
			if(async) 
			{
				return VerifyCertificate(certificate, null, isOcspCertificate);
			}
			else
			{
				return VerifyCertificateSync(certificate, null, isOcspCertificate);
			}
		}

		/// <summary>
		/// Überprüft ein Zertifikat.
		/// </summary>
		/// <param name="certificate">Das zu überprüfende Zertifikat.</param>
		/// <param name="certificates">Zusätzliche Zertifikate, wie z.B. OCSP Antwortzertifikat</param>
		/// <param name="isOcspCertificate"></param>
		/// <returns>Ergebnisobjekt.</returns>
		public static VerifyCertificateResult VerifyCertificate(Certificate certificate, Certificate[] certificates, bool isOcspCertificate)
		{
			// VerifyCertificateSync runs on a pooled worker through the delegate's BeginInvoke.
			// EndVerifyCertificate is registered as the callback, so EndInvoke is called for every
			// invocation.
			IAsyncResult aresult = new VerifyCertificateDelegate(VerifyCertificateSync).BeginInvoke(certificate, certificates, isOcspCertificate, new AsyncCallback(EndVerifyCertificate), null);
			// The IAsyncResult is attached to the certificate's own result object, which is also
			// the object the worker fills. Callers can therefore watch or wait on it while it is
			// being written.
			certificate.VerificationResult.Initialize(aresult);

			return certificate.VerificationResult;
		}

		public static void EndVerifyCertificate(IAsyncResult result)
		{
			// The wait is only a guard; when this runs as the completion callback, the call has
			// already finished.
			if(!result.IsCompleted) result.AsyncWaitHandle.WaitOne();
			// The originating delegate is recovered from the remoting AsyncResult. EndInvoke then
			// completes the call and rethrows any exception the worker raised.
			VerifyCertificateDelegate del = ((AsyncResult)result).AsyncDelegate as VerifyCertificateDelegate;
			del.EndInvoke(result);
		}

		/// <summary>
		/// Überprüft ein Zertifikat.
		/// </summary>
		/// <param name="certificate">Das zu überprüfende Zertifikat.</param>
		/// <param name="certificates"></param>
		/// <param name="isOcspCertificate"></param>
		/// <returns>Ergebnisobjekt.</returns>
		public static VerifyCertificateResult VerifyCertificateSync(Certificate certificate, Certificate[] certificates, bool isOcspCertificate)
		{
			// A zero-tick DateTime means there is no reference date, so the full overload checks
			// validity against the current time. A null tree starts a new chain.
			return VerifyCertificateSync(certificate, certificates, new DateTime(0), null, isOcspCertificate);
		}

		/// <summary>
		/// Checks one certificate and, through recursion, its issuers up to a trusted root, writing
		/// into the certificate's own VerificationResult. dateTime, when its ticks are non-zero,
		/// replaces the current time for the validity check. certTree holds the certificates
		/// already on the current chain.
		/// </summary>
		public static VerifyCertificateResult VerifyCertificateSync(Certificate certificate, Certificate[] certificates, DateTime dateTime, CertificateTree certTree, bool isOcspCertificate)
		{
			if(certificate == null) 
				throw new ArgumentNullException("certificate");

			VerifyCertificateResult result = certificate.VerificationResult;
			// A completed result is returned as it is, so each certificate object is verified only
			// once. The cache shared across certificate objects is consulted next.
			if(result.IsCompleted) return result;

			try
			{
				// A cached result is copied into this certificate's result object, and the cached
				// object itself is returned.
				VerifyCertificateResult previousResult = CertificateVerificationCache.Get(certificate);
				if(previousResult != null) 
				{
					result.Load(previousResult);
					return previousResult;
				}
				
				// The tree tracks the certificates on the current chain. When a certificate
				// reappears among its descendants, the chain loops. It is then flagged Reoccuring
				// and returned without further checks, which ends the recursion.
				if(certTree == null)
				{
					certTree = new CertificateTree(certificate);
				}
				else
				{
					if(certTree.InRootTree(certificate)) // found in path
					{
						result.Reoccuring = true;
						return result;
					}
					else
						certTree.Add(certificate);
				}
				
				// A reference date is recorded on the result only when its ticks are positive.
				if(dateTime.Ticks > 0)
					result.RelevantDate = dateTime;

				Certificate issuerCertificate = null;
								
				// A self-issued root must be in the trusted store. The qualified-compliance flag
				// is taken from the certificate that started the chain, not from the root. A
				// trusted root acts as its own issuer, so its self-signature is checked below with
				// its own key.
				if(certificate.IsRoot)
				{
					bool qual = certTree.Root.Certificate.QualifiedCertificateCompliance;
										
					if(!CertificateStore.IsTrustedRoot(certificate, qual))
					{
						result.AddError("Das Stammzertifikat befindet sich nicht unter den vertrauenswürdigen Zertifikaten in Microsofts Zertifikatsspeicher. Es wird deshalb als nicht vertrauenswürdig eingestuft.");
						result.SetCertificateTrustable(false);
						CertificateVerificationCache.Update(certificate, result);
						return result;
					}
					issuerCertificate = certificate;
				}
				else
				{		
					// The candidate issuers are the supplied certificates whose subject name
					// equals this certificate's issuer name, with no duplicates.
					ArrayList myCertificates = new ArrayList();
					// Erstelle eine Liste mit möglichen Ausstellerzertifikaten
					if(certificates != null)
					{
						foreach(Certificate myCertificate in certificates) 
						{
							if(myCertificate.SubjectName.Equals(certificate.IssuerName) && !myCertificates.Contains(myCertificate)) 
								myCertificates.Add(myCertificate);
						}
					}
					
					// Finde das eindeutige Ausstellerzertifikat

					if(issuerCertificate == null)
					{
						// The certificate's own issuer certificate is preferred over the first
						// candidate. Further issuer certificates from the certificate's own data
						// are appended to the candidates without the subject-name filter.
						issuerCertificate = certificate.IssuerCertificate; // Als erstes das vollständige Zertifikat in den Zertifikatserweiterungen
						Certificate[] otherIssuers = certificate.IssuerCertificates;
						if(otherIssuers != null && otherIssuers.Length > 0) // Evtl. weitere Zertifikate in Erweiterungen und als Parameter
							myCertificates.AddRange(otherIssuers);
					}

					// Sonst das erste passende der mitgegebenen Zertifikate (z.B. die in der Signatur enthaltenen)
					if(issuerCertificate == null && myCertificates.Count > 0)
						issuerCertificate = myCertificates[0] as Certificate;

					// Ist noch kein Zertifikat zugewiesen?
					if(issuerCertificate == null)
					{
						// Without an issuer the chain cannot be completed, and the negative result
						// is cached.
						result.AddError("Das Ausstellerzertifikat von " + certificate.ToString() + " wurde nicht gefunden. Die Prüfung kann nicht zuende geführt werden.");
						result.SetCertificateTrustable(false);
						CertificateVerificationCache.Update(certificate, result);
						return result;
					}
					// All candidates are stored with the chosen issuer, so the result can show the
					// alternatives.
					result.SetIssuerCertificate(issuerCertificate);
					result.SetIssuerCertificates( myCertificates.ToArray(typeof(Certificate)) as Certificate[] );
					// Kann das Ausstellerzertifikat als gültig angesehen werden?
					VerifyCertificateSync(issuerCertificate, certificates, certificate.ValidNotBefore, new CertificateTree(certTree.Root, certificate), isOcspCertificate);
					// The issuer has just been verified recursively with this certificate's
					// ValidNotBefore as its reference date, so the issuer must have been valid
					// when this certificate became valid. The tree passed along is extended by
					// this certificate to catch loops. That call's return value is not used; its
					// outcome is read through result.IssuerResult.
					if(result.IssuerResult.Reoccuring)
					{
						CertificateVerificationCache.Update(certificate, result);
						return result; // we don't care whether the issuer is reoccuring
					}

					// CertificateTrustable is a nullable flag. Null means the issuer check never
					// reached a decision, for instance because it ended in an exception, and that
					// is treated as untrusted.
					if(result.IssuerResult.CertificateTrustable == null)
					{
						result.AddError("Fehler bei der Prüfung des Ausstellerzertifikates. Fehlercode 0x20050901");
						result.SetCertificateTrustable(false);
						CertificateVerificationCache.Update(certificate, result);
						return result;
					}
					
					// An untrusted issuer makes this certificate untrusted as well. The issuer's
					// errors are copied in so the leaf result shows the whole reason.
					if(!(bool)result.IssuerResult.CertificateTrustable)
					{
						result.AddError("Das Ausstellerzertifikat " + result.IssuerCertificate.ToString() + " ist nicht vertrauenswürdig.");
						result.AddErrors(result.IssuerResult.Errors);
						result.SetCertificateTrustable(false);
						CertificateVerificationCache.Update(certificate, result);
						return result;
					}
				}
	
				try
				{
					// Verifies this certificate's signature. Decrypting it with the issuer's
					// public key gives a digest structure whose hash must equal the hash of the
					// unsigned certificate body. For a root, issuerCertificate is the certificate
					// itself.
					TLVNode digest = TLVNode.Create(RsaProvider.Decrypt(certificate.CertificateSignature.Value, issuerCertificate.SubjectPublicKeyInfo));
					byte[] realHash;
					bool hashsOkay = VerifyHash(certificate.UnsignedCertificate.Binary, digest, out realHash);
					result.SetCertificateHashOkay(hashsOkay);

					if(!hashsOkay)
					{
						result.AddError("Der Inhalt des Zertifikates " + certificate.ToString() + " wurde verändert.");
						result.SetCertificateTrustable(false);
						CertificateVerificationCache.Update(certificate, result);
						return result;
					}
				}
				catch
				{
					// Any exception during decryption or comparison is read as a key mismatch,
					// meaning the chosen issuer did not sign this certificate.
					result.AddError("Die Signatur des Zertifikates " + certificate.ToString() + " wurde nicht durch den öffentlichen Schlüssel des gefundenen Aussteller - Zertifikates erstellt. Möglicherweise besitzen Sie ein falsches Ausstellerzertifikat.");
					result.SetCertificateTrustable(false);
					CertificateVerificationCache.Update(certificate, result);
					return result;
				}
				
				// The reference time is the supplied date if there is one, otherwise the local
				// current time. For an issuer, that date is its child's ValidNotBefore.
				DateTime now = DateTime.Now;
				if(dateTime.Ticks != 0) 
					now = dateTime;

				// Both bounds are checked before deciding, so a certificate that fails both gets
				// two errors.
				bool dateValid = true;

				if(certificate.ValidNotBefore > now) 
				{
					result.AddError("Das Zertifikat ist noch nicht gültig. (Prüfdatum: " + now.ToLongDateString() + ")");
					dateValid = false;
				}

				if(certificate.ValidNotAfter < now) 
				{
					result.AddError("Das Zertifikat ist nicht mehr gültig. (Prüfdatum: " + now.ToLongDateString() + ")");
					dateValid = false;
				}
				
				result.SetValidityPeriodOkay(dateValid);
				if(!dateValid)
				{
					result.SetCertificateTrustable(false);
					CertificateVerificationCache.Update(certificate, result);
					return result;
				}

				// A root stops after the signature and date checks; no CA or revocation checks
				// apply to it.
				if(certificate.IsRoot)
				{
					result.SetCertificateTrustable(true);
					CertificateVerificationCache.Update(certificate, result);
					return result;
				}
				

				// For a non-root certificate, the issuer must be a CA. If this certificate is
				// itself a CA, an issuer whose basic constraints carry a path length of 0 may not
				// have issued it.
				if(!issuerCertificate.IsCa)
				{
					result.AddError("Das Zertifikat des Ausstellers hat nicht die Berechtigung Zertifikate auszustellen.");
					result.SetCertificateTrustable(false);
					CertificateVerificationCache.Update(certificate, result);
					return result;
				}
				else if (certificate.IsCa)
				{
					Extensions exts = issuerCertificate.Extensions;
					if(exts != null)
					{
						BasicConstraintsExtension basicConstraints = exts.BasicConstraints;
						if(basicConstraints != null && basicConstraints.PathLengthConstraint == 0)
						{
							result.AddError("Das Zertifikat des Ausstellers hat nicht die Berechtigung Aussteller-Zertifikate zu erstellen.");
							result.SetCertificateTrustable(false);
							CertificateVerificationCache.Update(certificate, result);
							return result;
						}
					}
				}

				// Soll die OCSP - Antwort auf gültigkeit überprüft werden?

				string url = certificate.HttpOcspUrl;
				if(url == null)
				{
					Extensions extensions = certificate.Extensions;
					if(extensions != null && extensions.GetExtension("2.5.29.31") != null)			
					{			
						result.AddError("Das Zertifikat '" + certificate.ToString() + "' gestattet eine Sperrlistenprüfung, jedoch keine Onlinezertifikatsprüfung. Dieses Prüfverfahren wird nicht unterstützt.");
						result.SetCertificateTrustable(true);
					}
					else
						result.SetCertificateTrustable(true);
				}
				else
				{			
					// OCSP signer certificates skip their own OCSP query. GetOcspResponse verifies
					// each response's signer with isOcspCertificate set to true, so without this
					// branch a responder certificate that names an OCSP URL would recurse.
					if(isOcspCertificate)
					{
						result.AddError("Das OCSP - Zertifikat besitzt auch die Möglichkeit der Onlinezertifikatsprüfung. Diese Prüfung wird nicht mehr durchgeführt, um eine endlose Prüfung zu vermeiden.");
						result.SetCertificateTrustable(true);
					}
					else
					{
						
						// The OCSP request is built from this certificate's serial number and its
						// issuer certificate.
						BigInteger serialNumber = certificate.SerialNumber.IntValue;
						
						OcspResponse ocspResponse = null;

						try
						{
							// Any failure while building, sending, receiving or parsing the
							// request or response makes the certificate untrusted, and so does an
							// empty response.
							ocspResponse = GetOcspResponse(serialNumber, issuerCertificate, url);
							if(ocspResponse == null) throw new Exception("Die OCSP - Antwort ist leer.");
						}
						catch(Exception ex)
						{
							result.AddError(ex.Message);
							result.SetCertificateTrustable(false);
							CertificateVerificationCache.Update(certificate, result);
							return result;
						}
						
						// The response and its signer are recorded before evaluation, so callers
						// can inspect them whatever the verdict.
						result.SetOcspResponse(ocspResponse);
						result.SetOcspCertificate(ocspResponse.SignerCertificate);

						// Only a successful responder status is evaluated further. GetOcspResponse
						// has already classified the response's integrity into ResponseValidity.
						if(ocspResponse.ResponseStatusEnum == OcspResponseStatus.OcspSuccessful)
						{						
							switch(ocspResponse.ResponseValidity)
							{
								case OcspResponseValidity.OcspResponseModified:
									result.AddError("Die Antwort der Online-Zertifikatsabfrage ist ungültig. Sie wurde uberechtigt vrändert.");
									result.SetCertificateTrustable(false);
									break;
								case OcspResponseValidity.OcspResponseIssuerNotTrustable:
									result.AddError("Die Antwort der Online-Zertifikatsabfrage ist ungültig. Der Aussteller ist nicht vertrauenswürdig.");
									result.SetCertificateTrustable(false);
									break;
								case OcspResponseValidity.OcspResponseIssuerCertNotSupplied:
									result.AddError("Die Antwort der Online-Zertifikatsabfrage ist fehlerhaft. Das Erstellerzertifikat der Antwort ist nicht enthalten.");
									result.SetCertificateTrustable(false);
									break;
								case OcspResponseValidity.OcspResponseIssuerCertVerificationFailed:
									result.AddError("Beim Prüfen der Antwort der Online-Zertifikatsabfrage ist ein Fehler aufgetreten. Das Ausstellerzertifikat konnte nicht geprüft werden.");
									result.SetCertificateTrustable(false);
									break;
								case OcspResponseValidity.OcspResponseValid:
								{
									// Only a valid response's certificate status decides trust.
									// Revoked adds the responder's reason text, good makes the
									// certificate trustable, and any other status is treated as
									// unknown and untrusted.
									switch(ocspResponse.CertificateStatus)
									{
										case OcspCertificateStatus.OcspCertRevoked:
											result.AddError(ocspResponse.RevocationReasonString);
											result.SetCertificateTrustable(false);
											break;
										case OcspCertificateStatus.OcspCertGood:
											result.SetCertificateTrustable(true);
											break;
										default:
											result.AddError("Das Zertifikat ist unbekannt");
											result.SetCertificateTrustable(false);
											break;
									}
									break;
								}
								default:
									break;
							}
						}
						else
						{
							// A responder status other than successful is reported with its
							// description.
							result.AddError(ocspResponse.ResponseStatusDescription);
							result.SetCertificateTrustable(false);
						}
					}
				}
			}
			catch(Exception ex)
			{
				// Unexpected exceptions become errors, and CertificateTrustable keeps whatever was
				// set before the throw.
				result.AddError(ex.Message);
			}
			finally
			{
				// SetCompleted runs on every exit, early returns included, so waiting callers and
				// the IsCompleted check at the top see the result as finished.
				result.SetCompleted();
			}

			// A normal completion is cached here; the early-return paths cached their own results
			// before returning.
			CertificateVerificationCache.Update(certificate, result);
			return result;
		}
		#endregion

		#region Überprüfen von Attributzertifikaten
		/// <summary>
		/// Überprüft ein Zertifikat.
		/// </summary>
		/// <param name="attributeCertificate">Das zu überprüfende Zertifikat.</param>
		/// <returns>Ergebnisobjekt.</returns>
		public static VerifyAttributeCertificateResult VerifyCertificate(AttributeCertificate attributeCertificate)
		{
			// Runs a synchronous check with no extra certificates, against the current time, with
			// the OCSP lookup enabled for the issuer chain.
			return VerifyCertificateSync(attributeCertificate, null, new DateTime(0), false);
		}

		/// <summary>
		/// Überprüft ein Zertifikat.
		/// </summary>
		/// <param name="attributeCertificate">Das zu überprüfende Zertifikat.</param>
		/// <param name="certificates"></param>
		/// <param name="dateTime"></param>
		/// <param name="isOcspCertificate"></param>
		/// <returns>Ergebnisobjekt.</returns>
		public static VerifyAttributeCertificateResult VerifyCertificateSync(AttributeCertificate attributeCertificate, Certificate[] certificates, DateTime dateTime, bool isOcspCertificate)
		{
			if(attributeCertificate == null) 
				throw new ArgumentNullException("attributeCertificate");

			// As with certificates, a completed result is returned unchanged. Attribute
			// certificates use neither the cache nor a loop tree.
			VerifyAttributeCertificateResult result = attributeCertificate.VerificationResult;
			if(result.IsCompleted) return result;

			try
			{
				// The holder's public-key certificate is found through the holder reference among
				// the supplied certificates, and the issuer is found by name. A missing holder
				// throws into the catch below; a missing issuer is reported directly.
				Certificate certificate = CertificateStore.GetCertificateByIssuer(attributeCertificate.Holder, certificates);
				if(certificate == null)
					throw new Exception("Das zum Attributzertifikat gehörige Zertifikat wurde nicht gefunden.");
				result.SetCertificate(certificate);
				
				Certificate issuerCertificate = null;
				
				issuerCertificate = CertificateStore.GetCertificateByName(attributeCertificate.Issuer, certificates);
				attributeCertificate.VerificationResult = result;

				if(dateTime.Ticks > 0)
					result.RelevantDate = dateTime;

				// Ist noch kein Zertifikat zugewiesen?
				if(issuerCertificate == null)
				{
					result.AddError("Das Ausstellerzertifikat vom Attributzertifikat von " + certificate.ToString() + " wurde nicht gefunden. Die Prüfung kann nicht zuende geführt werden.");
					result.SetCertificateTrustable(false);
					return result;
				}
				result.SetIssuerCertificate(issuerCertificate);

				// Kann das Ausstellerzertifikat als gültig angesehen werden?
				VerifyCertificateSync(issuerCertificate, certificates, attributeCertificate.ValidNotBefore, null, isOcspCertificate);
				// The issuer was verified as a fresh chain (null tree) with the attribute
				// certificate's ValidNotBefore as reference date. Its outcome is read through
				// IssuerResult.
				if(result.IssuerResult.CertificateTrustable == null)
				{
					result.AddError("Fehler bei der Prüfung des Ausstellerzertifikates. Fehlercode 0x20050901");
					result.SetCertificateTrustable(false);
					return result;
				}
				
				if(!(bool)result.IssuerResult.CertificateTrustable)
				{
					result.AddError("Das Ausstellerzertifikat '" + result.IssuerCertificate.ToString() + "' ist nicht vertrauenswürdig.");
					result.AddErrors(result.IssuerResult.Errors);
					result.SetCertificateTrustable(false);
					return result;
				}
				

				bool hashsOkay;

			
				byte[] decryptedData = new byte[0];
	
				try
				{
					// A decryption failure is reported separately from a hash mismatch, because it
					// means the issuer key did not produce this signature.
					decryptedData = RsaProvider.Decrypt(attributeCertificate.EncryptedHash.Value, issuerCertificate.SubjectPublicKeyInfo);
				}
				catch
				{
					result.AddError("Der angegebene öffentliche Schlüssel des Zertifikates ist falsch. Der Zertifikatsdigest konnte damit nicht entschlüsselt werden.");
					result.SetCertificateTrustable(false);
					return result;
				}
				
				// The decrypted block is parsed into a digest structure and compared with the hash
				// of the to-be-signed part.
				TLVNode digest = TLVNode.Create(decryptedData);
				byte[] realHash;
				hashsOkay = VerifyHash(attributeCertificate.ToBeSigned.Binary, digest, out realHash);
				result.SetCertificateHashOkay(hashsOkay);

				if(!hashsOkay)
				{
					result.AddError("Der Inhalt des Attributzertifikates wurde verändert.");
					result.SetCertificateTrustable(false);
					return result;
				}
				
				// Prüfe den Gültigkeitszeitraum
				DateTime now = DateTime.Now;
				
				// Same date rule as for certificates: the supplied date wins when it has non-zero
				// ticks, and both bounds are checked.
				if(dateTime.Ticks != 0) 
					now = dateTime;

				bool dateValid = true;

				if(attributeCertificate.ValidNotBefore > now) 
				{
					result.AddError("Das Zertifikat ist noch nicht gültig. (Prüfdatum: " + now.ToLongDateString() + ")");
					dateValid = false;
				}

				if(attributeCertificate.ValidNotAfter < now) 
				{
					result.AddError("Das Zertifikat ist nicht mehr gültig. (Prüfdatum: " + now.ToLongDateString() + ")");
					dateValid = false;
				}
				
				result.SetValidityPeriodOkay(dateValid);
				if(!dateValid)
				{
					result.SetCertificateTrustable(false);
					return result;
				}
				
				// Here the issuer's CA status comes from its basic constraints. Only an extension
				// that is present with CA set to false rejects the issuer; an issuer without that
				// extension, or without extensions at all, passes.
				Extensions exts = issuerCertificate.Extensions;
				if(exts != null)
				{
					BasicConstraintsExtension basicConstraints = exts.BasicConstraints;

					if(basicConstraints != null && !basicConstraints.CA)
					{
						result.AddError("Das Zertifikat des Ausstellers hat nicht die Berechtigung Zertifikate auszustellen.");
						result.SetCertificateTrustable(false);
						return result;
					}
				}

				// Soll OCSP - Antwort auf gültigkeit überprüft werden?
				string url = attributeCertificate.HttpOcspUrl;
				// Without an OCSP address, the attribute certificate is accepted.
				// isOcspCertificate is only passed on to the issuer check, so this certificate's
				// own OCSP query always runs when a URL is present.
				if(url == null)
					result.SetCertificateTrustable(true);
				else
				{
					OcspResponse ocspResponse = null;

					try
					{
						// The OCSP query uses the attribute certificate's serial number together
						// with the issuer certificate.
						ocspResponse = GetOcspResponse(attributeCertificate.SerialNumber.IntValue, issuerCertificate, url);
						if(ocspResponse == null) throw new Exception("Die OCSP - Antwort ist leer.");
					}
					catch(Exception ex)
					{
						result.AddError(ex.Message);
						result.SetCertificateTrustable(false);
						return result;
					}
					
					result.SetOcspResponse(ocspResponse);
					result.SetOcspCertificate(ocspResponse.SignerCertificate);

					// The response is evaluated the same way as in the certificate path; only the
					// message texts differ.
					if(ocspResponse.ResponseStatusEnum == OcspResponseStatus.OcspSuccessful)
					{						
						switch(ocspResponse.ResponseValidity)
						{
							case OcspResponseValidity.OcspResponseModified:
								result.AddError("Die Antwort der Online-Zertifikatsabfrage ist ungültig. Sie wurde manipuliert.");
								result.SetCertificateTrustable(false);
								break;
							case OcspResponseValidity.OcspResponseIssuerNotTrustable:
								result.AddError("Die Antwort der Online-Zertifikatsabfrage ist ungültig. Der Aussteller ist nicht vertrauenswürdig.");
								result.SetCertificateTrustable(false);
								break;
							case OcspResponseValidity.OcspResponseIssuerCertNotSupplied:
								result.AddError("Die Antwort der Online-Zertifikatsabfrage ist fehlerhaft. Das Erstellerzertifikat der Antwort ist nicht enthalten.");
								result.SetCertificateTrustable(false);
								break;
							case OcspResponseValidity.OcspResponseIssuerCertVerificationFailed:
								result.AddError("Beim Prüfen der Antwort der Online-Zertifikatsabfrage ist ein Fehler aufgetreten. Das Ausstellerzertifikat konnte nicht geprüft werden.");
								result.SetCertificateTrustable(false);
								break;
							case OcspResponseValidity.OcspResponseValid:
							{
								switch(ocspResponse.CertificateStatus)
								{
									case OcspCertificateStatus.OcspCertRevoked:
										result.AddError(ocspResponse.RevocationReasonString);
										result.SetCertificateTrustable(false);
										break;
									case OcspCertificateStatus.OcspCertGood:
										result.SetCertificateTrustable(true);
										break;
									default:
										result.AddError("Fehler 20050927");
										result.SetCertificateTrustable(false);
										break;
								}
								break;
							}
							default:
								break;
						}
					}
					else
					{
						result.AddError(ocspResponse.ResponseStatusDescription);
						result.SetCertificateTrustable(false);
					}
				}
			}
			catch(Exception ex)
			{
				result.AddError(ex.Message);
			}
			finally
			{
				// Completion is set on every exit, so the result counts as finished even after an
				// early return.
				result.SetCompleted();
			}

			return result;
		}
		#endregion

		#region Überprüfen von Signaturen
		/// <summary>
		/// Verifiziert eine Signatur gegen einen Datenbereich.
		/// </summary>
		/// <param name="signature">Die zu verwendende Signatur.</param>
		/// <param name="signedData">Die signierten Daten.</param>
		/// <returns>Rückgabedaten.</returns>
		public static VerifySignatureResult VerifySignature(Signature signature, byte[] signedData)
		{
			// Same asynchronous pattern as VerifyCertificate: VerifySignatureSync runs on a
			// worker, and the signature's own result object is returned at once while it is being
			// filled.
			IAsyncResult result = new VerifySignatureDelegate(VerifySignatureSync).BeginInvoke(signature, signedData, new AsyncCallback(EndVerifySignature), null);
			signature.VerificationResult.Initialize(result);

			return signature.VerificationResult;
		}

		public static void EndVerifySignature(IAsyncResult result)
		{
			// The wait is only a guard. EndInvoke completes the delegate call and rethrows any
			// exception the worker raised.
			if(!result.IsCompleted) result.AsyncWaitHandle.WaitOne();
			VerifySignatureDelegate del = ((AsyncResult)result).AsyncDelegate as VerifySignatureDelegate;
			del.EndInvoke(result);
		}

		/// <summary>
		/// Verifiziert eine Signatur gegen einen Datenbereich.
		/// </summary>
		/// <param name="signature">Die zu verwendende Signatur.</param>
		/// <param name="signedData">Die signierten Daten.</param>
		/// <returns>Rückgabedaten.</returns>
		public static VerifySignatureResult VerifySignatureSync(Signature signature, byte[] signedData)
		{
			// The signature's result object is read before any null check. It is filled in place
			// and also returned.
			VerifySignatureResult result = signature.VerificationResult;
			
			try
			{

				if(signature == null)			
					throw new ArgumentNullException("signature");
				if(signedData == null)
					throw new ArgumentNullException("signedData");
				
				// The hash and signer checks fill the nested hash result, which also records each
				// signer's certificate.
				VerifyHash(signedData, signature, result.VerifyHashResult);


				// Each signer certificate that was found is then chain-verified synchronously,
				// with the certificates embedded in the signature as issuer candidates. The
				// outcome lands in each certificate's own VerificationResult, so the return value
				// is not kept. Signers whose certificate was not found are skipped.
				for(int i=0; i<result.SignersCount; i++)
				{
					Certificate certificate = result.Signers[i];
					if(certificate == null) continue;

					VerifyCertificateSync(certificate, signature.Certificates, false);
				}
				return result;
			}
			catch(Exception ex)
			{
				// Errors go straight into the result's error list. SetCompleted in the finally
				// block runs after the return value has been fixed.
				result.Errors.Add("Fehler bei der Signaturprüfung: " + ex.Message);
				return result;
			}
			finally
			{
				result.SetCompleted();
			}
		}

		/// <summary>
		/// Verifiziert eine Signatur gegen eine Datendatei.
		/// </summary>
		/// <param name="fileName">Der Dateipfnad zur Signaturdatei.</param>
		/// <param name="signedFile">Der Dateipfnad zur signierten Datei.</param>
		/// <returns>Rückgabedaten.</returns>
		public static VerifySignatureResult VerifySignature(string fileName, string signedFile)
		{
			Signature signature = null;
			try
			{
				// Missing files are raised before any signature exists, so the catch below
				// rethrows them to the caller.
				if(!File.Exists(fileName))
					throw new FileNotFoundException("Die Signaturdatei '" + fileName + "' wurde nicht gefunden");
				
				if(!File.Exists(signedFile))
					throw new FileNotFoundException("Die signierte Datei '" + signedFile + "' wurde nicht gefunden");
				
				try
				{
					// A parse failure is wrapped with the file name, and the inner exception is
					// kept. It is also rethrown, because no signature exists yet.
					signature = new Signature(fileName);
				}
				catch(Exception ex)
				{
					throw new SignatureParsingException("Die Signaturdatei '" + fileName + "' ist beschädigt oder im falschen Format.", ex);
				}

				FileStream fs = null;
				byte[] data = null;
				try
				{
					// The signed file is read whole into memory with a single Read call.
					fs = new FileStream(signedFile, FileMode.Open, FileAccess.Read);
					data = new byte[fs.Length];
					fs.Read(data, 0, (int) fs.Length);
				}
				catch(Exception ex)
				{
					throw new FileLoadException("Fehler beim Lesen der signierten Datei.", ex);
				}
				finally
				{
					if(fs != null) fs.Close();
				}
				
				// Starts the asynchronous verification and returns its result object at once.
				// Verification may still be running when this method returns.
				return VerifySignature(signature, data);
			}
			catch(Exception ex)
			{
				// Once the signature has been parsed, later failures are attached to its result
				// and returned instead of thrown.
				if(signature != null)
				{
					signature.VerificationResult.Errors.Add("Fehler beim Einlesen der Signatur. " + ex.Message);
					return signature.VerificationResult;
				}
				throw;
			}
			finally
			{
				// UpdateView is called on every exit once a signature exists, including while
				// asynchronous verification may still be running.
				if(signature != null) signature.VerificationResult.UpdateView();
			}
		}
		#endregion

		#region Zertifikatsspeicherfunktionen
		/// <summary>
		/// Fügt ein Zertifikat in den Zertifikatsspeicher ein, wenn es noch nicht enthalten ist.
		/// </summary>
		/// <param name="store">Der Zielspeicher des Zertifikats</param>
		/// <param name="certificate">Das Zertifikat, das hinzugefügt werden soll.</param>
		private static void AddToStore(X509Store store, X509Certificate2 certificate)
		{
			// Scans the store linearly. If a certificate with the same thumbprint, issuer name and
			// serial number is already there, nothing is added; otherwise Add stores it.
			X509Certificate2Enumerator enumerator = store.Certificates.GetEnumerator();
			while(enumerator.MoveNext())
			{					
				X509Certificate2 cert = enumerator.Current;
				if(cert.Thumbprint.CompareTo(certificate.Thumbprint) == 0 &&
					cert.IssuerName.Name.CompareTo(certificate.IssuerName.Name) == 0 &&
					cert.SerialNumber.CompareTo(certificate.SerialNumber) == 0) 
				{						
					return;
				}
			}
				
			store.Add(certificate);
		}
		#endregion

		#region OCSP

		/// <summary>
		/// Sends one OCSP request for a serial number by HTTP POST and returns the parsed response.
		/// ResponseValidity is set by checking the response signature and the signer's certificate.
		/// Both callers pass the issuer of the queried certificate as certificate. Each stage wraps
		/// its failure in an exception whose message names the stage and, for network stages, the
		/// URL.
		/// </summary>
		public static OcspResponse GetOcspResponse(BigInteger serialNumber, Certificate certificate, string url)
		{		
			OcspRequest req = null;
			
			try
			{
				// A failure while building the request is rethrown with a stage prefix; only the
				// inner exception's message survives.
				req = new OcspRequest(serialNumber, certificate);
			}
			catch(Exception ex)
			{
				throw new Exception("Fehler beim Erstellen der OCSP Anfrage. " + ex.Message);
			}
			
			WebRequest httpreq = null;
			
			try
			{				
				httpreq = WebRequest.Create(url);

				string proxyUrl = null;
				// A configured proxy is applied when it is not empty. Any failure reading or
				// setting it is logged as a warning, and the request goes out without a proxy.
				try
				{
					proxyUrl = AppManager.Config.Proxy;
					if(proxyUrl != null && proxyUrl != string.Empty) httpreq.Proxy = new WebProxy(proxyUrl);
				}
				catch(Exception ex)
				{
					EventLogger.WriteWarning("Proxy konnte nicht gesetzt werden.", ex);
				}
				
				// The request is sent as a POST with the OCSP request media type, and the
				// request's binary encoding forms the body.
				httpreq.Method = "POST";
				httpreq.ContentType = "application/ocsp-request";
												
				Stream req_stream = httpreq.GetRequestStream();
				try
				{
					byte[] p = req.Binary;
					req_stream.Write(p, 0, p.Length);

					// The stream is closed here and disposed again in finally; disposing a stream
					// that is already closed has no further effect.
					req_stream.Close();
				}
				finally
				{
					if(req_stream != null) req_stream.Dispose();
				}
			}
			catch(Exception ex)
			{
				throw new Exception("Fehler beim Senden der OCSP Anfrage an " + url + ". " + ex.Message);
			}
			
			byte[] data = null;
			
			try
			{
				// ReadBytes(50000) returns at most 50000 bytes, and fewer if the response stream
				// ends first.
				Stream resp_stream = httpreq.GetResponse().GetResponseStream();
				try
				{
					int len = 50000;
					BinaryReader read_stream = new BinaryReader(resp_stream);
					data = read_stream.ReadBytes(len);
				}
				finally
				{
					if(resp_stream != null) resp_stream.Dispose();
				}
			}
			catch(Exception ex)
			{
				throw new Exception("Fehler beim Empfang der OCSP Antwort von " + url + ". " + ex.Message);
			}
			
			OcspResponse response = new OcspResponse(data);
			// A response without a basic response part has no signature to check, so it is
			// returned as parsed.
			if(response.BasicResponse == null)
				return response;

			Certificate issuerCertificate = null;
			// The response must carry certificates, because its signer certificate supplies the
			// key for checking the response signature. Without them the response is marked
			// IssuerCertNotSupplied.
			if(response.Certificates != null && response.ChildCount > 0) 
			{
				issuerCertificate = response.SignerCertificate;
			}
			else
			{
				response.SetResponseValidity(OcspResponseValidity.OcspResponseIssuerCertNotSupplied);
				return response;
			}
			
			TLVNode issuerPublicKey = issuerCertificate.SubjectPublicKeyInfo;
			bool hashOkay = false;

			try
			{
				// Decrypting the response signature with the signer's public key gives a digest
				// structure whose hash must match the hash of the response data. Any exception
				// here is classed as a wrong public key.
				TLVNode digest = TLVNode.Create(RsaProvider.Decrypt(response.Signature.Value, issuerPublicKey));
				byte[] realHash;
				hashOkay = VerifyHash(response.ResponseData.Binary, digest, out realHash);
			}
			catch(Exception)
			{
				response.SetResponseValidity(OcspResponseValidity.OcspResponseWrongPublicKey);
				return response;
			}
			
			// A hash mismatch marks the response as modified. Otherwise the signer certificate is
			// verified synchronously with isOcspCertificate set to true, so its own OCSP address
			// is not queried. An undecided result becomes IssuerCertVerificationFailed, and an
			// untrusted one becomes IssuerNotTrustable.
			if(!hashOkay)
			{
				response.SetResponseValidity(OcspResponseValidity.OcspResponseModified);
			}
			else
			{
				VerifyCertificateResult verificationResult = VerifyCertificate(issuerCertificate, false, true);
				if(verificationResult.CertificateTrustable == null)
				{
					response.SetResponseValidity(OcspResponseValidity.OcspResponseIssuerCertVerificationFailed);
				}
				else if(!(bool) verificationResult.CertificateTrustable)
				{
					response.SetResponseValidity(OcspResponseValidity.OcspResponseIssuerNotTrustable);
				}
			}

			// When all checks pass, ResponseValidity is left as the OcspResponse holds it.
			return response;
		}
		#endregion
	}
}
