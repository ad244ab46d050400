/*
 * Checks an incoming document verification request and passes it to the PIN requester.
 * VerifyDocument parses the request as a sequence of visible parameters plus a session-encrypted
 * block. It decrypts the block with the caller's Session and requires the block's middle value to
 * equal the SHA-256 hash of the parameters' encoding. It then hands the parameters to the static
 * IRequestPin and stores the result in the request's Response. The requester defaults to
 * PinRequestWindowController, is shared by all instances, and can be replaced through
 * SetPinRequest.
 */
using System;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Net.Sockets;
using AlleLio.Base;
using AlleLio.Cryptography;
using AlleLio.Cryptography.Exceptions;
using AlleLio.Cryptography.Mail;
using AlleLio.Cryptography.Xades;
using System.IO;
using System.Windows.Forms;
using AlleLio.Cryptography.SmartCard.PcSc;
using System.Runtime.Remoting.Messaging;


namespace AlleLio.Cryptography.Remote
{
	/// <summary>
	/// SmartcardMonitor checks a document verification request and asks the user for the PIN.
	/// </summary>
	public class SmartcardMonitor : MarshalByRefObject
	{
		#region Private static members
		private static System.Collections.Specialized.HybridDictionary s_PinSessions = new System.Collections.Specialized.HybridDictionary();
        private static IRequestPin i_RequestPin = new PinRequestWindowController();
		#endregion

		#region Private methods
        private DialogResult ShowWindow(Form parent, Form toShow)
        {
            return toShow.ShowDialog(parent);
        }
		#endregion

		#region Public methods
		public void VerifyDocument(BinaryInversionRequest verifyDocumentRequest)
		{
			// realwork is false only when the current process file name ends with "vshost.exe";
			// the flag is passed to SessionManager.GetSession.
			bool realwork = !System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName.EndsWith("vshost.exe");
			Session currentSession = SessionManager.GetSession(verifyDocumentRequest.ProcessId, realwork);
			string i_ExternalCaller = currentSession.ApplicationExecutable;
			AsnSequence seq = TLVNode.Create(verifyDocumentRequest.Request) as AsnSequence;
			// Outer layout: child 0 is the parameter sequence and child 1 the octet string holding
			// the encrypted binding. Any other shape falls through to the format error at the end.
			if (seq != null && seq.ChildCount == 2 && seq.ChildNodes[0] is AsnSequence && seq.ChildNodes[1] is AsnOctetString)
			{
				AsnSequence additionalParameters = (AsnSequence)seq.ChildNodes[0];
				AsnOctetString datenSignature = (AsnOctetString)seq.ChildNodes[1];
				
				// Parameters are: 0 document name, 1 document type, 2 document data, 3
				// certificate, 4 reader name, 5 possible-fault count. Optionally, 6 holds
				// authenticated attributes (or AsnNull) and 7 holds type parameters, matching what
				// VerifyPinClient builds.
				if (additionalParameters.ChildCount >= 6 && additionalParameters.ChildCount <= 8 && additionalParameters.ChildNodes[0] is AsnUtf8String && additionalParameters.ChildNodes[1] is AsnUtf8String
					&& additionalParameters.ChildNodes[2] is AsnOctetString && additionalParameters.ChildNodes[3] is AsnSequence
					&& additionalParameters.ChildNodes[4] is AsnUtf8String && additionalParameters.ChildNodes[5] is AsnInteger)
				{
					Certificate cert = new Certificate(additionalParameters.ChildNodes[3]);
					AsnUtf8String i_ReaderName = additionalParameters.ChildNodes[4] as AsnUtf8String;
					AsnInteger i_PossibleFaultsCount = additionalParameters.ChildNodes[5] as AsnInteger;
					// the encryptedParametersSeq is additionally encrypted
					AsnSequence encryptedParametersSeq = TLVNode.Create(currentSession.Decrypt(datenSignature.Value)) as AsnSequence;
					if (encryptedParametersSeq != null && encryptedParametersSeq.ChildCount == 3
						&& encryptedParametersSeq.ChildNodes[1] is AsnOctetString
						&& encryptedParametersSeq.ChildNodes[0] is AsnGeneralString
						&& encryptedParametersSeq.ChildNodes[2] is AsnGeneralString)
					{
						AsnGeneralString parameterId1 = (AsnGeneralString)encryptedParametersSeq.ChildNodes[0];
						AsnGeneralString parameterId2 = (AsnGeneralString)encryptedParametersSeq.ChildNodes[2];
						AsnOctetString parameterInfo = (AsnOctetString)encryptedParametersSeq.ChildNodes[1];
						// comparison of encrypted to encoded version of documentSequence
						SHA256Managed sha256Managed = new SHA256Managed();
						// The received encoding of the parameter sequence is hashed and compared
						// with the value inside the decrypted block, so any change to the visible
						// parameters after encryption rejects the request.
						if (!XiBinary.IsEqual(sha256Managed.ComputeHash(additionalParameters.Binary), parameterInfo.Value))
						{
							throw new ApplicationException("Document verification request was changed.");
						}
					}
					else
					{
						throw new ApplicationException("Wrong message format.");
					}
					AsnUtf8String i_DocName = additionalParameters.ChildNodes[0] as AsnUtf8String;
					AsnUtf8String i_DocType = additionalParameters.ChildNodes[1] as AsnUtf8String;
					AsnOctetString i_DocData = additionalParameters.ChildNodes[2] as AsnOctetString;
					TLVNode i_AuthenticatedAttributes = null;
					TLVNode i_TypeParams = null;
					// An AsnNull at index 6 stands for absent attributes. VerifyPinClient puts it
					// there when only type parameters are sent, so that index 7 keeps its
					// position.
					if (additionalParameters.ChildCount >= 7 && !(additionalParameters.ChildNodes[6] is AsnNull))
					{
						i_AuthenticatedAttributes = additionalParameters.ChildNodes[6];
					}
					if (additionalParameters.ChildCount == 8)
					{
						i_TypeParams = additionalParameters.ChildNodes[7];
					}
                    
					//call window to display send sign invitation etc.
					byte[] response = i_RequestPin.RequestPin(cert, i_ReaderName.ValueString, i_PossibleFaultsCount.IntValue.IntValue, 
                        currentSession.PublicKeyInfo, i_ExternalCaller, 
                        i_DocName.ValueString, i_DocType.ValueString, i_DocData.Value, i_AuthenticatedAttributes, i_TypeParams);
                    EventLogger.WriteInfo("Antwort vor Übermittlung");
					// The response bytes go back to the caller through the request object rather
					// than as a return value.
					verifyDocumentRequest.Response = response;
                    EventLogger.WriteInfo("Antwort übermittelt");
					return;
				}
			}
			{
				// Reached when the outer layout check or the parameter layout check fails.
				throw new ApplicationException("Error in Verify Document Format");
			}
		}

        /// <summary>
        /// A null client is ignored, so the current requester stays in place. Because the field is
        /// static, the change affects every SmartcardMonitor.
        /// </summary>
        public static void SetPinRequest(IRequestPin client)
        {
            if (client != null)
            {
                i_RequestPin = client;
            }
        }
		#endregion
	}
}
