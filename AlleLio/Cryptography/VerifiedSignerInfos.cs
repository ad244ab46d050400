/*
 * Holds one VerifiedSignerInfo for each SignerInfo of a signature, all created up front in the
 * constructor with the same content, signature and stored verification data. It offers indexed
 * access, Count and a GetEnumerator that lets foreach walk the entries in the order of the given
 * array.
 */
using System.Collections;

namespace AlleLio.Cryptography
{
	/// <summary>
	/// Sammlung der verifizierten SignerInfo-Objekte einer Signatur.
	/// </summary>
	public class VerifiedSignerInfos
	{
        private SignerInfo[] i_SignerInfos;
        private byte[] i_Content;
        private Signature i_Signature;
        private VerifiedSignerInfo[] i_VerifiedSignerInfos;
        IStoredSignerVerification[] i_StoredSignerVerifications;


        public VerifiedSignerInfos(SignerInfo[] signerInfos, byte[] content, Signature signature, IStoredSignerVerification[] storedSignerVerifications)
        {
            i_SignerInfos = signerInfos;
            i_Content = content;
            i_Signature = signature;
            i_StoredSignerVerifications = storedSignerVerifications;
            // An empty signerInfos array gives an empty collection, which VerifiedSignature rates
            // NotOK.
            i_VerifiedSignerInfos = new VerifiedSignerInfo[i_SignerInfos.Length];
            for (int vsi = 0; vsi < i_SignerInfos.Length; vsi++)
            {
                i_VerifiedSignerInfos[vsi] = new VerifiedSignerInfo(i_SignerInfos[vsi], i_Content, i_Signature, i_StoredSignerVerifications);
            }
        }

        public VerifiedSignerInfo this[int index]
        {
            get
            {
                return i_VerifiedSignerInfos[index];
            }
        }

        /// <summary>
        /// This public GetEnumerator is what lets foreach iterate the class, which declares no
        /// collection interface.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return i_VerifiedSignerInfos.GetEnumerator();
        }

        public int Count
        {
            get
            {
                return i_VerifiedSignerInfos.Length;
            }
        }
    }
}
