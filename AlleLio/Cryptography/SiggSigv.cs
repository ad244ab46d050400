/*
 * Judges whether a hash or key algorithm, identified by its OID, is acceptable at given points in
 * time. Hash checks sort the signing, creation or current time into tiers between fixed cutoffs.
 * Each older tier accepts more OIDs, and bestMethods is accepted in every tier. Results are
 * BoolUnknown values plus a localized message from the "AlleLio.SmallCsp" resources. The private
 * helpers read the OID from a digest's algorithm identifier and the modulus length from public-key
 * info.
 */
using System;
using System.Resources;
using System.Collections.Generic;
using System.Reflection;

using AlleLio.Base;


namespace AlleLio.Cryptography
{
	public partial class SiggSigv
	{
		private static ResourceManager RM;

		/// <summary>
		/// The OIDs accepted in every tier; older tiers add further OIDs on top of these.
		/// </summary>
		private static List<string> bestMethods = new List<string>(new string[] { 
			"2.16.840.1.101.3.4.2.4", "2.16.840.1.101.3.4.2.1", "2.16.840.1.101.3.4.2.2", "2.16.840.1.101.3.4.2.3" });

		static SiggSigv()
		{
			RM = new ResourceManager("AlleLio.SmallCsp", Assembly.GetExecutingAssembly());
		}

		/// <summary>
		/// Verifiziert das Hashverfahren eines Zertifikats nach den geltenden Kriterien.<br/>
		/// Als Referenzdat werden die Vorgaben des BSI herrangezogen.
		/// </summary>
		public static BoolUnknown IsValidCertificateHash(DateTime creationTime, TLVNode certificateDigest, out string errorMessage)
		{
			// Two separate verdicts are combined at the end: bs judges the method against the
			// current time, creation judges it against the certificate's creation time.
			errorMessage = null;

			BoolUnknown bs = BoolUnknown.Unknown;
			DateTime now = DateTime.Now;

			string method = GetHashMethod(certificateDigest);

	        // After the latest cutoff only bestMethods pass the current-time check, and even a
	        // pass leaves the SoftwareUpdateRequired message set.
	        if (now >= new DateTime(2016, 1, 1))
	        {
	            if (bestMethods.Contains(method))
	            {
	                errorMessage = RM.GetString("VerifiedSignerInfo.SoftwareUpdateRequired");
		            bs = BoolUnknown.OK ;
	            }
	            else
	            {
	                errorMessage = RM.GetString("VerifiedSignerInfo.HashMethodNotValidAnymoreC");
		            bs = BoolUnknown.NotOK ;
				}
			}
			else if (method == "1.3.14.3.2.26" || method == "1.3.36.3.2.1" || bestMethods.Contains(method))
			{
				// Before that cutoff, OIDs 1.3.14.3.2.26 and 1.3.36.3.2.1 also pass.
				bs = BoolUnknown.OK;
			}
			else
			{
				errorMessage = RM.GetString("VerifiedSignerInfo.HashMethodNotValidAnymoreC");
				bs = BoolUnknown.NotOK;
			}

			BoolUnknown creation = BoolUnknown.Unknown;

			// Creation time uses its own tiers: newest accepts bestMethods only, middle adds
			// 1.3.36.3.2.1, oldest adds 1.3.14.3.2.26.
			if (creationTime >= new DateTime(2011, 1, 1))
			{
				if (bestMethods.Contains(method))
				{
					creation = BoolUnknown.OK;
				}
				else
				{
					creation = BoolUnknown.NotOK;
				}
			}
			else if (creationTime >= new DateTime(2010, 1, 1))
			{
				if (method == "1.3.36.3.2.1" || bestMethods.Contains(method))
				{
					creation = BoolUnknown.OK ;
				}
				else
				{
					creation = BoolUnknown.NotOK ;
				}
			}
			else 
			{
				if (method == "1.3.14.3.2.26" || method == "1.3.36.3.2.1" || bestMethods.Contains(method))
				{
					creation = BoolUnknown.OK ;
				}
				else
				{
					creation = BoolUnknown.NotOK ;
				}
			}

			// A failed creation check replaces any earlier message with one carrying the creation
			// date.
			if (creation == BoolUnknown.NotOK)
			{
				errorMessage = RM.GetString("VerifiedSignerInfo.HashMethodNotValidAnymoreC") + " (" + creationTime.ToShortDateString() + ")";
			}

			// Either NotOK wins; e.g. a bestMethods OID passes both checks and returns OK, with
			// the update message still set.
			if (creation == BoolUnknown.NotOK || bs == BoolUnknown.NotOK)
			{
				return BoolUnknown.NotOK ;
			}

			if (creation == BoolUnknown.OK && bs == BoolUnknown.OK)
				return BoolUnknown.OK;

			return BoolUnknown.Unknown ;
		}

		/// <summary>
		/// Verifiziert das Hashverfahren einer Signatur nach den geltenden Kriterien.<br/>
		/// Als Referenzdat werden die Vorgaben des BSI herrangezogen.
		/// </summary>
		public static BoolUnknown IsValidSignatureHash(DateTime signatureTime, TLVNode messageDigest, out string errorMessage)
		{
			// Unlike the certificate check, only the signature time matters here, and each tier
			// returns as soon as the method is accepted.
			errorMessage = null;
			string method = GetHashMethod(messageDigest);

	        // In the newest tier an accepted method yields Unknown rather than OK; every other
	        // method falls through to NotOK.
	        if (signatureTime >= new DateTime(2016, 1, 1))
	        {
	            if (bestMethods.Contains(method))
	            {
	                errorMessage = RM.GetString("VerifiedSignerInfo.SoftwareUpdateRequired");
				    return BoolUnknown.Unknown ;
	            }

			}
			else if (signatureTime >= new DateTime(2011, 1, 1))
	        {
				if (bestMethods.Contains(method))
				{
					return BoolUnknown.OK ;
				}
			}
			else if (signatureTime >= new DateTime(2008, 7, 1))
			{
				// Bei einigen Projekten ist es tatsächlich noch gang und gäbe, SHA-1 zu verwenden. 
				// Trotz BSI-Verbot, weil es ja "ne alte Software ist". Dabei gibt es zwischen Ende 2007 und 2010 eine Karenzzeit.
				if (method == "1.3.36.3.2.1" || bestMethods.Contains(method))
				{
					return BoolUnknown.OK ;
				}	
			}
			else 
			{
				// Bis 2007 spielt es keine Rolle.
				if (method == "1.3.14.3.2.26" || method == "1.3.36.3.2.1" || bestMethods.Contains(method))
				{
					return BoolUnknown.OK ;
				}
			}

			// Reached by any method its tier rejects; e.g. 1.3.14.3.2.26 is accepted only in the
			// oldest tier and ends here for any later signature time.
			errorMessage = RM.GetString("VerifiedSignerInfo.HashMethodNotValidAnymore") + " (" + signatureTime.ToShortDateString() + ")";
			return BoolUnknown.NotOK ;
		}
		
		/// <summary>
		/// Verifiziert einen öffentliche Schlüssel nach den geltenden Kriterien.<br/>
		/// Als Referenzdat werden die Vorgaben des BSI herrangezogen.
		/// </summary>
		public static BoolUnknown IsValidSignatureMethod(DateTime signatureTime, AsnSequence publicKeyInfo, out string errorMessage)
		{
			// Delegates to the four-argument overload with null as the second argument.
			return IsValidSignatureMethod(signatureTime, null, publicKeyInfo, out errorMessage);
		}

		/// <summary>
		/// Ermittelt die verwendete Verschlüsselungsmethode des Publicey-Infos.
		/// Dabei wird auf Need-to-know-Basis geprüft, so dass Erweiterungen einfach im Nachhinein erfolgen können.
		/// </summary>
		/// <param name="publicKeyInfo">Die Public-Key-Info eines X509-Zertifikats.</param>
		/// <returns>string.Empty im Fehlerfall andernfalls die OID als string.</returns>
		public static string GetAlgorithmType(AsnSequence publicKeyInfo)
		{
	        // Supports two layouts: an OID as the first child is mapped through XiVerifier;
	        // otherwise the first child is an algorithm identifier whose own first child is the
	        // OID.
	        object o = publicKeyInfo.ChildNodes[0];

			if (o is AsnObjectIdentifier)
				return XiVerifier.GetEncryptionMethod(o as AsnObjectIdentifier);
			else
			{
				AsnObjectIdentifier aOid = new AsnObjectIdentifier(publicKeyInfo.ChildNodes[0].ChildNodes[0]);
				return aOid.OidString;
			}
		}

		/// <summary>
		/// Ermittelt die Anzahl der Bits eines RSA-Schlüssels.
		/// </summary>
		/// <param name="publicKeyInfo">Das Publickey-Info des verschlüsselten Zertifikats.</param>
		/// <returns>Die Anzahl der RSA-Bits, im Fehlerfall wird 0 geliefert.</returns>
		private static int GetRsaKeyLength(AsnSequence publicKeyInfo)
		{
			// Child 1 holds the key bit string; without a value the length is reported as 0.
			byte[] key = publicKeyInfo.ChildNodes[1].Value;
			if (key == null)
				return 0;

			int position = 0;

			// Skips leading zero bytes, which covers the bit-string unused-bits byte.
			for (;key.Length > position && key[position] == 0 ; position++) ;

			// An RSAPublicKey sequence: its first INTEGER is the modulus.
			if (key.Length > position && key[position] == 0x30)
			{
				// A 0x30 byte is the DER sequence tag, so the bytes are parsed as RSAPublicKey,
				// the modulus is taken, and its leading zeros are skipped.
				byte[] rsaKey = new byte[key.Length - position];
				Array.Copy(key, position, rsaKey, 0, rsaKey.Length);
				key = TLVNode.Create(rsaKey).ChildNodes[0].Value;
				for (position = 0; key.Length > position && key[position] == 0; position++) ;
			}

			// Counts whole bytes: e.g. a 1024-bit modulus stored as 129 bytes with a leading 0x00
			// gives 128 × 8 = 1024.
			return (8 * (key.Length - position));
		}

		private static string GetHashMethod(TLVNode digest)
		{
			// Expects a two-part digest whose first part is a two-part algorithm identifier
			// starting with an OID; any other shape throws.
			if (digest.ChildNodes.Length != 2 || digest.ChildNodes[0].ChildNodes.Length != 2 || !(digest.ChildNodes[0].ChildNodes[0] is AsnObjectIdentifier))
				throw new Exception("Digest invalid!");
			
			return ((AsnObjectIdentifier)digest.ChildNodes[0].ChildNodes[0]).OidString;
		} 
	}
}
