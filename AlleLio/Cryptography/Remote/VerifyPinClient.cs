/*
 * Builds a document verification request in process, runs it through
 * SmartcardMonitor.VerifyDocument and decodes the encrypted response into password, retry count
 * and CA identifier strings. The request pairs an ASN.1 sequence of the document and card data
 * with a SessionManager-encrypted block. That block holds the SHA-256 hash of the sequence between
 * two unique identifiers, and the monitor decrypts it and checks it against the sequence.
 * VerifyDocumentWcf repeats the same steps without the log entries.
 */
using System;
using System.Collections.Specialized;
using AlleLio.Cryptography.Remote;
using AlleLio.Cryptography;
using AlleLio.Cryptography.Exceptions;
using AlleLio.Cryptography.SmartCard.PcSc;
using AlleLio.Cryptography.SignProviders;

namespace AlleLio.Cryptography.Remote
{
	/// <summary>
	/// Summary description for VerifyPinClient.
	/// </summary>
	public class VerifyPinClient
	{
		#region static members
		private static HybridDictionary s_PinSessions = new HybridDictionary();
		#endregion

        #region constructor
		public VerifyPinClient()
		{
		}
        #endregion

		/// <summary>
		/// Produces a decimal string of a value in [0, 1). Eight random bytes form a 64-bit
		/// integer, the shift keeps its top 53 bits, and dividing by 2^53 maps that to a double.
		/// For example, all bits set gives (2^53 − 1)/2^53, just below 1.
		/// </summary>
		private static string GetRandomNumberString()
		{
			byte[] randomBytes = new byte[8];
			using (System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
			{
				rng.GetBytes(randomBytes);
			}
			return ((BitConverter.ToUInt64(randomBytes, 0) >> 11) / (double)(1UL << 53)).ToString();
		}

		public string[] VerifyDocument(Certificate certificate, string readerName, 
            int possibleFaultsCount ,string docName, string docType, 
            TLVNode typeSpecific, byte[] docData, TLVNode authenticatedAttributes)
		{
			// The array length is 6 without optional parts, 7 with only authenticated attributes,
			// and 8 whenever typeSpecific is given.
			TLVNode[] childNodeArray = new TLVNode[6 +
				(typeSpecific == null ? (authenticatedAttributes != null ? 1 : 0) : ( 2)) ];
			childNodeArray[0] = new AsnUtf8String(docName);
			childNodeArray[1] = new AsnUtf8String(docType);
			childNodeArray[2] = new AsnOctetString(docData);
			// The certificate is stored as a TLVNode, which SmartcardMonitor reads back as the
			// certificate at index 3.
			childNodeArray[3] = certificate;
			childNodeArray[4] = new AsnUtf8String(readerName);
			childNodeArray[5] = new AsnInteger(possibleFaultsCount);
			if (authenticatedAttributes != null)
			{
				childNodeArray[6] = authenticatedAttributes;
			}
			if (typeSpecific != null)
			{
				// With type parameters but no attributes, AsnNull fills index 6 so that the type
				// parameters stay at index 7, where SmartcardMonitor expects them.
				if (authenticatedAttributes == null)
				{
					childNodeArray[6] = new AsnNull();
				}
				childNodeArray[7] = typeSpecific;
			}
			AsnSequence docSeq = new AsnSequence(childNodeArray);

			// preparation of document binding of request
			System.Security.Cryptography.SHA256Managed sha256Managed = new System.Security.Cryptography.SHA256Managed();
			// The hash covers the exact encoding of docSeq. SmartcardMonitor rehashes the encoding
			// it receives and rejects the request if the two differ.
			AsnOctetString docInfo = new AsnOctetString(sha256Managed.ComputeHash(docSeq.Binary));
			// The identifiers frame the hash inside the encrypted block; the monitor checks their
			// types and the hash, not their values.
			AsnGeneralString parameterId1 = new AsnGeneralString(System.Guid.NewGuid().ToString() + GetRandomNumberString());
			AsnGeneralString parameterId2 = new AsnGeneralString(GetRandomNumberString() + System.Guid.NewGuid().ToString());
			AsnOctetString encryptedSeq = new AsnOctetString(
				AlleLio.Cryptography.SessionManager.Encrypt(new AsnSequence(parameterId1, docInfo, parameterId2).Binary));
			
			// The final request is a two-child sequence of the clear document sequence and the
			// encrypted block.
			BinaryInversionRequest binReq = new BinaryInversionRequest(new AsnSequence(docSeq, encryptedSeq).Binary);
            SmartcardMonitor monitor = new SmartcardMonitor();
            EventLogger.WriteInfo("VerifyPinClient before monitor.VerifyDocument");
            // VerifyDocument runs synchronously and leaves the PIN dialog's result in
            // binReq.Response.
            monitor.VerifyDocument(binReq);
            EventLogger.WriteInfo("VerifyPinClient after monitor.VerifyDocument");
			byte[] response = binReq.Response;

			string password = null;
			string retries = null;
			string caId = null;

			// A null response is reported as a user cancellation.
			if (response != null)
			{
				// The response must be a sequence of at least five children, of which only indexes
				// 1 to 3 reach the result: password, retries and CA identifier. A response that
				// decodes to something other than a sequence returns three nulls.
				TLVNode respNode = TLVNode.Create(AlleLio.Cryptography.SessionManager.Decrypt(response));
				if (respNode is AsnSequence)
				{
					if (respNode.ChildCount>=5)
					{
						if (respNode.ChildNodes[0] is AsnGeneralString)
						{
							string suId = ((AsnGeneralString)respNode.ChildNodes[0]).ValueString;
						}
						if (respNode.ChildNodes[1] is AsnGeneralString)
						{
							password = ((AsnGeneralString)respNode.ChildNodes[1]).ValueString;
						}
						if (respNode.ChildNodes[2] is AsnInteger)
						{
							retries = ((AsnInteger)respNode.ChildNodes[2]).IntValue.ToString();
						}
						else if (respNode.ChildNodes[2] is AsnBoolean)
						{
							// A boolean in place of the retry count maps true to "-2"
							// (SmartCardLocked) and false to "-1" (SmartCardReaderRemoved).
							retries = ((AsnBoolean)respNode.ChildNodes[2]).BooleanValue ? VerifyPinClientConstants.SmartCardLocked : VerifyPinClientConstants.SmartCardReaderRemoved;
						}
						if (respNode.ChildNodes[3] is AsnInteger)
						{
							caId = ((AsnInteger)respNode.ChildNodes[3]).IntValue.ToString();
						}
						if (respNode.ChildNodes[4] is AsnGeneralString)
						{
							string additionalInfo = ((AsnGeneralString)respNode.ChildNodes[4]).ValueString;
						}
					}
					else
					{
						throw new ApplicationException("Unknown response format.");
					}
				}
			}
			else
			{
				throw new PinVerificationCanceledException();
			}
			// Each element is null when its child had an unexpected type.
			return new string[] { password, retries, caId };
		}

        /// <summary>
        /// Performs the same request construction, monitor call and response decoding as
        /// VerifyDocument, without the two log entries.
        /// </summary>
        public string[] VerifyDocumentWcf(Certificate certificate, string readerName,
            int possibleFaultsCount, string docName, string docType,
            TLVNode typeSpecific, byte[] docData, TLVNode authenticatedAttributes)
        {
            TLVNode[] childNodeArray = new TLVNode[6 +
                (typeSpecific == null ? (authenticatedAttributes != null ? 1 : 0) : (2))];
            childNodeArray[0] = new AsnUtf8String(docName);
            childNodeArray[1] = new AsnUtf8String(docType);
            childNodeArray[2] = new AsnOctetString(docData);
            childNodeArray[3] = certificate;
            childNodeArray[4] = new AsnUtf8String(readerName);
            childNodeArray[5] = new AsnInteger(possibleFaultsCount);
            if (authenticatedAttributes != null)
            {
                childNodeArray[6] = authenticatedAttributes;
            }
            if (typeSpecific != null)
            {
                if (authenticatedAttributes == null)
                {
                    childNodeArray[6] = new AsnNull();
                }
                childNodeArray[7] = typeSpecific;
            }
            AsnSequence docSeq = new AsnSequence(childNodeArray);

            // preparation of document binding of request
            System.Security.Cryptography.SHA256Managed sha256Managed = new System.Security.Cryptography.SHA256Managed();
            AsnOctetString docInfo = new AsnOctetString(sha256Managed.ComputeHash(docSeq.Binary));
            AsnGeneralString parameterId1 = new AsnGeneralString(System.Guid.NewGuid().ToString() + GetRandomNumberString());
            AsnGeneralString parameterId2 = new AsnGeneralString(GetRandomNumberString() + System.Guid.NewGuid().ToString());
            AsnOctetString encryptedSeq = new AsnOctetString(
                SessionManager.Encrypt(new AsnSequence(parameterId1, docInfo, parameterId2).Binary));

            // As in VerifyDocument, a new monitor is created per call, and it uses the static
            // requester set through SmartcardMonitor.SetPinRequest.
            BinaryInversionRequest binReq = new BinaryInversionRequest(new AsnSequence(docSeq, encryptedSeq).Binary);
            SmartcardMonitor monitor = new SmartcardMonitor();
            monitor.VerifyDocument(binReq);
            byte[] response = binReq.Response;

            string password = null;
            string retries = null;
            string caId = null;

            if (response != null)
            {
                TLVNode respNode = TLVNode.Create(AlleLio.Cryptography.SessionManager.Decrypt(response));
                if (respNode is AsnSequence)
                {
                    if (respNode.ChildCount >= 5)
                    {
                        if (respNode.ChildNodes[0] is AsnGeneralString)
                        {
                            string suId = ((AsnGeneralString)respNode.ChildNodes[0]).ValueString;
                        }
                        if (respNode.ChildNodes[1] is AsnGeneralString)
                        {
                            password = ((AsnGeneralString)respNode.ChildNodes[1]).ValueString;
                        }
                        if (respNode.ChildNodes[2] is AsnInteger)
                        {
                            retries = ((AsnInteger)respNode.ChildNodes[2]).IntValue.ToString();
                        }
                        else if (respNode.ChildNodes[2] is AsnBoolean)
                        {
                            retries = ((AsnBoolean)respNode.ChildNodes[2]).BooleanValue ? VerifyPinClientConstants.SmartCardLocked : VerifyPinClientConstants.SmartCardReaderRemoved;
                        }
                        if (respNode.ChildNodes[3] is AsnInteger)
                        {
                            caId = ((AsnInteger)respNode.ChildNodes[3]).IntValue.ToString();
                        }
                        if (respNode.ChildNodes[4] is AsnGeneralString)
                        {
                            string additionalInfo = ((AsnGeneralString)respNode.ChildNodes[4]).ValueString;
                        }
                    }
                    else
                    {
                        throw new ApplicationException("Unknown response format.");
                    }
                }
            }
            else
            {
                // As above, a missing response is treated as cancellation by the user and raises
                // PinVerificationCanceledException rather than returning nulls.
                throw new PinVerificationCanceledException();
            }
            return new string[] { password, retries, caId };
        }
	}
}
