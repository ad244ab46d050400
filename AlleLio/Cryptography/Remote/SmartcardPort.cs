/*
 * Exposes smartcard operations as a MarshalByRefObject for remoting callers: PIN verification,
 * signer reset, status queries and signing. Card operations go through SmartcardManager using the
 * certificate's encoding. The status variants run their operation first and then return
 * SmartcardManager.GetSmartcardInfos. Sign decodes a versioned ASN.1 request, resets the signer
 * when the session's main assembly is named "XiSigner", and passes the extracted values to the
 * private SignTypeSpecific, which builds an XiSigner from SignParameters. The public
 * SignTypeSpecific overload follows the same path for a request whose payload is the raw data.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using AlleLio.Cryptography;
using AlleLio.Cryptography.SignProviders;
using AlleLio.Cryptography.SmartCard.PcSc;
using AlleLio.Cryptography.Exceptions;
using AlleLio.SignService;

namespace AlleLio.Cryptography.Remote
{
    /// <summary>
    /// Object that will be available in TCP Channel after activation on server.
    /// </summary>
    public class SmartcardPort : MarshalByRefObject, ISmartcardPort
    {
        public SmartcardPort()
        {}

        #region ISmartcardPort
        /// <summary>
        /// A null certificate is silently ignored here, while the other certificate-taking methods
        /// throw ArgumentNullException.
        /// </summary>
        public void VerifyPin(byte[] certificate)
        {
            if (certificate == null)
            {
                return;
            }

            Certificate cert = new Certificate(certificate);
            SmartcardManager.GetSigner(cert).VerifyPassword();
        }

        public SmartcardInfo[] VerifyPinAndGetStatus(byte[] certificate)
        {
            if (certificate == null)
                throw new ArgumentNullException("certificate");

            // PIN cancellation and PIN failure are rethrown unchanged so callers can tell them
            // apart. Every other exception is replaced by an ApplicationException carrying only
            // the message from EventLogger.GetErrorMessage.
            try
            {
                Certificate cert = new Certificate(certificate);
                SmartcardManager.GetSigner(cert).VerifyPassword();

                return GetSmartcardsStatus();
            }
            catch (PinVerificationCanceledException)
            {
                throw;
            }
            catch (PinVerificationFailedException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ApplicationException(EventLogger.GetErrorMessage(e));
            }

        }

        public void Reset(byte[] certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }

            SmartcardManager.ResetSigner(certificate);
        }

        public SmartcardInfo[] ResetAndGetStatus(byte[] certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }

            // Reset completes before the status is queried, so the status is read after the reset.
            Reset(certificate);
            return GetSmartcardsStatus();
        }

        public SmartcardInfo[] GetSmartcardsStatus()
        {
            return SmartcardManager.GetSmartcardInfos();
        }

        /// <summary>
        /// Returns its argument plus one; for example, 4 gives 5.
        /// </summary>
        public int Test(int x)
        {
            return x+1;
        }

        public byte[] Sign(BinaryInversionRequest inverseRequest)
        {
            if (inverseRequest == null)
                throw new ArgumentNullException("inverseRequest");
            int processId = inverseRequest.ProcessId;
            EventLogger.WriteInfo("Ein Signaturauftrag wurde von Process-Id : " + processId.ToString() + " eingereicht.");
            Session currentSession = SessionManager.GetSession(processId, true);
           
            // Request layout: a sequence of a version integer, which must be 1, and an inner
            // request sequence of five to seven children.
            AsnSequence metaSeq = TLVNode.Create(inverseRequest.Request) as AsnSequence;
            if (metaSeq == null || metaSeq.ChildCount != 2)
            {
                throw new ApplicationException("Request is not understandable.");
            }
            
            AsnInteger versionInt = metaSeq.ChildNodes[0] as AsnInteger;
            AsnSequence requestSeq = metaSeq.ChildNodes[1] as AsnSequence;

            if (versionInt == null || versionInt.IntValue.IntValue != 1)
            {
                throw new ApplicationException("Unknown request version.");
            }

            if (requestSeq == null || requestSeq.ChildCount < 5 || requestSeq.ChildCount > 7)
            {
                throw new ApplicationException("InnerRequest has a wrong child count.");
            }
            AsnUtf8String checkedNameString = requestSeq.ChildNodes[0] as AsnUtf8String;
            AsnOctetString checkedDataOctets = requestSeq.ChildNodes[1] as AsnOctetString;
            AsnUtf8String typeString = requestSeq.ChildNodes[2] as AsnUtf8String;
            Certificate cert = new Certificate(requestSeq.ChildNodes[3]);

            // Only for sessions whose main assembly is named "XiSigner" is the signer for this
            // certificate reset before signing.
            if (currentSession.MainAssembly.Name == "XiSigner")
            {
                this.Reset(requestSeq.ChildNodes[3].Binary);
            }

            // i_SigningForOption is the shift applied to later indexes as optional children are
            // found. It grows by one for an attribute certificate set at index 4, and by one more
            // for a signing-for string after the boolean.
            int i_SigningForOption = 0;
            AsnSet attributeCertificates = null;
            if (requestSeq.ChildNodes[4] is AsnSet)
            {
                attributeCertificates = requestSeq.ChildNodes[4] as AsnSet;
                i_SigningForOption++;
            }

            // Example: the children name, data, type, cert, set, bool, utf8 give offset 1 and put
            // the boolean at 5. signingFor then comes from index 6 and the offset becomes 2, and
            // with seven children no type parameters remain.
            AsnBoolean onlyInvoices = requestSeq.ChildNodes[4+i_SigningForOption] as AsnBoolean;
            if (onlyInvoices == null)
            {
                throw new ApplicationException("'Only Invoices' boolean missing!");
            }

            string signingFor = null;
            if (requestSeq.ChildCount > 5 + i_SigningForOption && requestSeq.ChildNodes[5+i_SigningForOption] is AsnUtf8String)
            {
                signingFor = ((AsnUtf8String)requestSeq.ChildNodes[5+i_SigningForOption]).ValueString;
                i_SigningForOption++;
            }

            AsnSequence typeSpecificParams = null;
            // Example: the children name, data, type, cert, bool, sequence keep offset 0. Child 5
            // is not a string, so it is read here as type parameters; a non-sequence in this slot
            // throws.
            if (requestSeq.ChildCount > 5 + i_SigningForOption)
            {
                typeSpecificParams = requestSeq.ChildNodes[5+i_SigningForOption] as AsnSequence;
                if (typeSpecificParams == null)
                {
                    throw new ApplicationException("Type specific parameters must be ASN Sequence!");
                }
            }

            // These three are checked only after the optional parts have been parsed, so a request
            // with wrong types here can still fail earlier on the boolean or type-parameter
            // checks.
            if (checkedNameString == null || checkedDataOctets == null || typeString == null)
            {
                throw new ApplicationException("Name, Data or Type is in wrong ASN type.");
            }

            return this.SignTypeSpecific(typeString.ValueString,checkedDataOctets.Value,checkedNameString.ValueString,
                cert.Binary, attributeCertificates, signingFor,
                onlyInvoices.BooleanValue, typeSpecificParams);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Special signing operation.
        /// </summary>
        private byte[] SignTypeSpecific(string type, byte[] toSign, string fileName, byte[] certificate, 
            AsnSet attributeCertificates, string signingFor,
            bool onlyInvoices, AsnSequence typeSpecificParams)
        {
            // The certificate may be null, in which case SignParameters receives a null
            // certificate.
            if (type == null || toSign == null || fileName == null)
            {
                throw new ArgumentNullException();
            }

            Certificate searchedCert = null;
            if (certificate != null)
            {
                searchedCert = new Certificate(certificate);
            }
            XiSigner signer = new XiSigner(new SignParameters(searchedCert, false, signingFor, onlyInvoices, attributeCertificates, type, typeSpecificParams));
            return signer.SignUsingDefaults(toSign, fileName);
        }
        #endregion
        #region public methods for local process using

        /// <summary>
        /// Special signing operation for local process.
        /// </summary>
        public byte[] SignTypeSpecific(string type, BinaryInversionRequest toSign, string fileName, byte[] certificate,
            AsnSet attributeCertificates, string signingFor,
            bool onlyInvoices, AsnSequence typeSpecificParams)
        {
            // Unlike the private overload, this one requires a certificate; toSign.Request
            // supplies the bytes to sign.
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }
            if (toSign == null)
            {
                throw new ArgumentNullException("toSign");
            }
            Session currentSession = SessionManager.GetSession(toSign.ProcessId, true);
            // Same "XiSigner" reset rule as in Sign; a null MainAssembly skips the reset.
            if (currentSession.MainAssembly != null && currentSession.MainAssembly.Name == "XiSigner")
            {
                this.Reset(certificate);
            }

            // toSign.Request is a byte array, so this call binds to the private overload.
            return this.SignTypeSpecific(type, toSign.Request, fileName, certificate, attributeCertificates, signingFor,
                onlyInvoices, typeSpecificParams);
            
        }
        #endregion
    }
}
