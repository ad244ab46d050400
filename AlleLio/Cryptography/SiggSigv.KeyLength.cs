using System;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace AlleLio.Cryptography
{
	public partial class SiggSigv
	{
		/// <summary>
		/// Mindestlänge von RSA-Modulus bzw. DSA-Primzahl p in Bit, die bis zum jeweiligen Datum
		/// (ausschließlich) als geeignet gilt (Algorithmenkatalog der Bundesnetzagentur nach SigV).
		/// </summary>
		private static readonly DateTime[] keyLengthUntil = new DateTime[] {
			new DateTime(2008, 1, 1), new DateTime(2009, 1, 1), new DateTime(2010, 1, 1), new DateTime(2011, 1, 1), new DateTime(2016, 1, 1) };
		private static readonly int[] keyLengthMinimum = new int[] { 1024, 1280, 1536, 1728, 1976 };

		/// <summary>
		/// Verifiziert Signaturverfahren und öffentlichen Schlüssel nach den geltenden Kriterien.<br/>
		/// Als Referenzdat werden die Vorgaben des BSI herrangezogen.
		/// </summary>
		/// <param name="signatureTime">Zeitpunkt der Signatur.</param>
		/// <param name="digestEncryptionAlgorithm">Der Algorithmen-Identifizierer der Signatur, kann null sein.</param>
		/// <param name="publicKeyInfo">Die Public-Key-Info des Zertifikats, mit dem geprüft wird.</param>
		/// <param name="errorMessage">Die Meldung, wenn das Ergebnis nicht OK ist.</param>
		public static BoolUnknown IsValidSignatureMethod(DateTime signatureTime, AsnSequence digestEncryptionAlgorithm, AsnSequence publicKeyInfo, out string errorMessage)
		{
			errorMessage = null;
			string keyMethod = GetAlgorithmType(publicKeyInfo);

			// Nur RSA und DSA sind vorgesehen; die Signatur muss zum Schlüssel passen.
			if ((keyMethod != "1.2.840.113549.1.1.1" && keyMethod != "1.2.840.10040.4.1") ||
				(digestEncryptionAlgorithm != null && GetAlgorithmType(digestEncryptionAlgorithm) != keyMethod))
			{
				errorMessage = RM.GetString("VerifiedSignerInfo.SignatureMethodUnknown");
				return BoolUnknown.NotOK;
			}

			AsymmetricKeyParameter key = PublicKeyFactory.CreateKey(publicKeyInfo.Binary);
			int keyLength = (key is RsaKeyParameters) ? ((RsaKeyParameters)key).Modulus.BitLength : ((DsaPublicKeyParameters)key).Parameters.P.BitLength;

			for (int i = 0; i < keyLengthUntil.Length; i++)
			{
				if (signatureTime < keyLengthUntil[i])
				{
					if (keyLength >= keyLengthMinimum[i])
						return BoolUnknown.OK;
					errorMessage = RM.GetString("VerifiedSignerInfo.KeyLengthNotValidAnymore") + " (" + keyLength + " Bit, " + signatureTime.ToShortDateString() + ")";
					return BoolUnknown.NotOK;
				}
			}

			// Der Katalog reicht nur bis Ende 2015; danach ist keine sichere Aussage möglich.
			if (keyLength >= keyLengthMinimum[keyLengthMinimum.Length - 1])
			{
				errorMessage = RM.GetString("VerifiedSignerInfo.SoftwareUpdateRequired");
				return BoolUnknown.Unknown;
			}
			errorMessage = RM.GetString("VerifiedSignerInfo.KeyLengthNotValidAnymore") + " (" + keyLength + " Bit, " + signatureTime.ToShortDateString() + ")";
			return BoolUnknown.NotOK;
		}
	}
}
