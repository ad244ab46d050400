using System;
using System.Collections.Specialized;

namespace AlleLio.Cryptography
{
	/// <summary>
	/// This class caches certificate verifications in order to reduce the number of necessary verifications.
	/// In order to differentiate between several requests this class uses
	/// the certificate SHA1 hash as a key into a hash table.
	/// </summary>
	public class CertificateVerificationCache
	{
		/// <summary>
		/// Returns the cached result for this certificate, or null when none is cached or the
		/// matching entry is older than one hour.
		/// </summary>
		public static VerifyCertificateResult Get(Certificate certificate)
		{
			// Entries are grouped by the Base64 text of the certificate's SHA1 hash; certificates
			// sharing a hash share one array, told apart by Equals.
			string s_key = Convert.ToBase64String(certificate.Sha1Hash);
			lock(s_Cache) {
				if (s_Cache.Contains(s_key))
				{
					CertificateVerificationInfo[] verificationInfos = s_Cache[s_key] as CertificateVerificationInfo[];
					int matchedIndex = -1; // will hold the index of the found verification entry
					// Every entry is checked with Equals, so a different certificate with the same
					// hash is not matched. If no entry matches, nothing is returned.
					if (verificationInfos.Length > 0)
					{
						for (int i = 0; i < verificationInfos.Length; i++)
						{
							if (verificationInfos[i].Verification.Certificate.Equals(certificate))
							{
								matchedIndex = i;
								break;
							}
						}
					}
					if (matchedIndex < 0)
					{
						return null;
					}
					// Comparing ticks: an entry verified 61 minutes ago exceeds the 60 minute span
					// and is dropped.
					if (DateTime.Now.Ticks - verificationInfos[matchedIndex].VerificationTime.Ticks > s_CacheTimeSpan.Ticks)
					{
						// Expiry removes the whole hash key, so every other entry under the same
						// hash is lost too.
						s_Cache.Remove(s_key);
						return null;
					}
					else
					{
						return verificationInfos[matchedIndex].Verification;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Stores or refreshes a result under the lock, stamping it with the current local time.
		/// </summary>
		public static void Update(Certificate certificate, VerifyCertificateResult result)
		{
			string s_key = Convert.ToBase64String(certificate.Sha1Hash);
			lock(s_Cache) {
				if (s_Cache.Contains(s_key))
				{
					CertificateVerificationInfo[] verificationInfos = s_Cache[s_key] as CertificateVerificationInfo[];
					for (int i = 0; i < verificationInfos.Length; i++)
					{
						if (verificationInfos[i].Verification.Certificate.Equals(certificate))
						{
							verificationInfos[i].VerificationTime = DateTime.Now;
							verificationInfos[i].Verification = result;
							// The array is changed in place; reassigning it keeps the dictionary
							// value explicit.
							s_Cache[s_key] = verificationInfos;
							return;
						}
					}
					// The verification has not been found, so add it
					CertificateVerificationInfo currentVerification = 
						new CertificateVerificationInfo(DateTime.Now, result);
					System.Collections.Generic.List<CertificateVerificationInfo> newVeritificationInfos = 
						new System.Collections.Generic.List<CertificateVerificationInfo>(verificationInfos);
					newVeritificationInfos.Add(currentVerification);
					// The array is replaced by a copy one longer than before, because arrays
					// cannot grow.
					s_Cache[s_key] = newVeritificationInfos.ToArray();
				}
				else
				{
					s_Cache.Add(s_key, new CertificateVerificationInfo[] { new CertificateVerificationInfo(DateTime.Now, result) });
				}
			}
		}

		/// <summary>
		/// One hour: days 0, hours 1, minutes 0, seconds 0, milliseconds 0.
		/// </summary>
		private static System.TimeSpan s_CacheTimeSpan = new System.TimeSpan(0 , 1, 0, 0, 0);

		/// <summary>
		/// Shared by all callers; every access goes through lock(s_Cache).
		/// </summary>
		private static HybridDictionary s_Cache = new HybridDictionary();
	}
	/// <summary>
	/// Simple container class holding the time a certificate was verified and the result of the verification
	/// </summary>
	public class CertificateVerificationInfo
	{
		public System.DateTime VerificationTime;
		public VerifyCertificateResult Verification;

		public CertificateVerificationInfo(System.DateTime verificationTime,
			VerifyCertificateResult verification)
		{
			VerificationTime = verificationTime;
			Verification = verification;
		}
	}

}
