/*
 * Checks a DSA signature over a byte array using BouncyCastle. The public key is parsed from the
 * DER bytes of a TLV node, and the signature is read as an ASN.1 sequence of two integers r and s.
 * The data is hashed with the named method before the check.
 */
using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using AlleLio.Base;

namespace AlleLio.Cryptography
{
	public class DsaProvider
	{
        public static Boolean VerifySignature(byte[] signature, byte[] signedData, string hashMethod, TLVNode publicKeyInfo)
        {
            if (signature == null)
            {
                throw new ArgumentNullException("signature");
            }
            if (signedData == null)
            {
                throw new ArgumentNullException("signedData");
            }
            if (publicKeyInfo == null)
            {
                throw new ArgumentNullException("publicKeyInfo");
            }
			// Any failure after the null checks, such as an unparsable key, a malformed signature
			// or an unknown hash method, ends in the catch and yields false instead of an
			// exception.
			try
			{
				ICipherParameters cipherParam = PublicKeyFactory.CreateKey(publicKeyInfo.Binary);
				DsaSigner dig = new DsaSigner();
				dig.Init(false, cipherParam);

				byte[] mySig1 = signature;
				
				// Leading zero bytes are dropped so the buffer starts at the sequence tag, e.g. 00
				// 00 30 ... becomes 30 ....
				while (mySig1[0] == 0)     // solange wie die ersten Bytes 0 sind, entferne das Byte
				{
					mySig1 = XiBinary.SubSet(mySig1, 1, mySig1.Length - 1);
				}
				
				Asn1Sequence ai = (Asn1Sequence)Asn1Object.FromByteArray(mySig1);
				
				
				BigInteger[] parameters = new BigInteger [] { ((DerInteger)ai[0]).Value, ((DerInteger)ai[1]).Value };
				
				byte[] hash = XiVerifier.ComputeHash(signedData, hashMethod);		
				return dig.VerifySignature(hash, parameters[0], parameters[1]);
			}
			catch
			{
				return false;
			}
		}

        private static BigInteger calculateE(BigInteger n, byte[] message)
		{
			int length = Math.Min(message.Length, n.BitLength / 8);
			return new BigInteger(1, message, 0, length);				
		}
	}
}
