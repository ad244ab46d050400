/*
 * Base class for card signers: it computes hashes, controls PIN verification and leaves card
 * access to subclasses. The signing path runs SignBinary, then DocumentVerification, which hashes
 * either the authenticated attributes or the document bytes (read from file when none are given).
 * If the PIN state is not valid it calls PrivateVerifyPassword, which asks VerifyPinClient and
 * passes the returned values to the subclass's VerifyPassword; the subclass's SignHash then signs.
 * PIN state lives in i_OperationsLeft and i_OperationsUntil: -1 means no limit, -2 means valid
 * until a tick count, and a positive value is a remaining operation count.
 */
using System;
using System.IO;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using AlleLio.Base;
using AlleLio.Cryptography.Remote;
using AlleLio.IO;
using AlleLio.Processing;
using AlleLio.Security.Cryptography;
using AlleLio.SignService;
using AlleLio.Settings;
using AlleLio.Xml;
using AlleLio.Cryptography.Exceptions;
using AlleLio.Cryptography.SmartCard.Ctapi;

namespace AlleLio.Cryptography.SmartCard.PcSc
{
    /// <summary>
    /// Subclasses supply reading the certificate, signing the hash, CheckStatus, both
    /// VerifyPassword forms and the card properties. The base class uses i_Initialized and the PIN
    /// counters.
    /// </summary>
    public abstract class XiPcscCtapiSigner : IXiPcscCtapiSigner
    {
        /// <summary>
        /// Used only by HashAuthenticatedAttributes when no hash method is given.
        /// </summary>
        private XiHashAlgorithm i_Hasher = new XiHashAlgorithm();
        private object[] i_ReturnValue = new object[1];
        private bool i_PinVerified = false; // Nicht über OperationsLeft abtestbar, da das Zertifikat noch gar nicht gelesen wurde!
        private bool i_PinNotVerified = false;
        protected double i_RandomTestValue = 100; //belibiger Wert!
        protected System.Random i_Random = new Random();
        private bool i_Disposed = false;
        protected CtapiReader i_CtapiReader = null;
        protected SCardReader i_Reader = null;
        /// <summary>
        /// One 1024-bit RSA key pair, generated once per process in the static constructor and
        /// shared by all instances.
        /// </summary>
        protected static AsymmetricCipherKeyPair s_KeyPair = null;
        protected Certificate i_OwnCertificate = null;
        protected bool i_Initialized = false;
        /// <summary>
        /// -1: no limit; -2: valid until i_OperationsUntil; above 0: signatures left; 0: not
        /// verified.
        /// </summary>
        protected long i_OperationsLeft = 0;
        /// <summary>
        /// Used only in the -2 case, as an Environment.TickCount value in milliseconds.
        /// </summary>
        protected long i_OperationsUntil = 0;

        static XiPcscCtapiSigner()
        {
            RsaKeyPairGenerator gen = new RsaKeyPairGenerator();

            gen.Init(new KeyGenerationParameters(new Org.BouncyCastle.Security.SecureRandom(), 1024));
            s_KeyPair = gen.GenerateKeyPair();
        }


        public event XiPcscSignerPropertyChanged PropertyChangedEvent;

        internal double RandomTestValue
        {
            get
            {
                return i_RandomTestValue;
            }
        }

        /// <summary>
        /// Throws when the PIN state is no longer valid, and decrements only positive counts,
        /// leaving -1 and -2 as they are. Example: 2 becomes 1, then 0, and the next call throws.
        /// </summary>
        internal void PinCount()
        {
            if ( ! PinVerificationValid )
            {
                throw new Exception("Es kann keine Signaturoperation mehr ausgeführt werden. Schalten Sie die Karte wieder neu frei!");
            }
            if (i_OperationsLeft > 0)
            {
                i_OperationsLeft--;
            }
        }

        /// <summary>
        /// Copies another signer's PIN state and test value, so a replacement signer keeps the
        /// verification already done. A null signer is ignored.
        /// </summary>
        internal void UpdateOperationsLeft(XiPcscCtapiSigner signer)
        {
            if ( signer != null )
            {
                i_RandomTestValue = signer.RandomTestValue;
                i_OperationsLeft = signer.OperationsLeft;
                i_OperationsUntil = signer.OperationsUntil;
            }
        }

        public Certificate Certificate
        {
            get
            {
                return i_OwnCertificate;
            }
        }

        /// <summary>
        /// CheckStatus runs first, so a subclass can update i_Initialized before it is returned.
        /// </summary>
        public bool Initialized
        {
            get
            {
                CheckStatus();
                return i_Initialized;
            }
        }

        public bool IsCtapiReady
        {
            get
            {
                return (i_CtapiReader != null);
            }
        }

        /// <summary>
        /// Example: i_OperationsLeft = -2 with i_OperationsUntil = TickCount + 60000 stays valid
        /// for about a minute. A value of 0 is always invalid.
        /// </summary>
        protected bool PinVerificationValid
        {
            get
            {
                if (i_OperationsLeft == -1)
                {
                    return true;
                }
                else if (i_OperationsLeft == -2)
                {
                    return (Environment.TickCount < i_OperationsUntil);
                }
                else
                {
                    return (i_OperationsLeft > 0);
                }
            }
        }
  
        public bool Verified
        {
            get
            {
                // Unlike PinVerificationValid, this runs CheckStatus before evaluating the PIN
                // state.
                CheckStatus();
                return PinVerificationValid;
            }
        }
 
        public System.Threading.Thread CurrentThread
        {
            get
            {
                return System.Threading.Thread.CurrentThread;
            }
        }
        

        /// <summary>
        /// Hashes with hashMethod, or with the instance's default hasher when none is given.
        /// </summary>
        private byte[] HashAuthenticatedAttributes( TLVNode authenticatedAttributes, string hashMethod )
        {
            // Die SignedAttributes werden laut PKCS#7 mit dem Tag 17 (SET OF) gehasht.
            // Deshalb wird das erste Byte vor dem Hashen auf 0x31 gesetzt.
            byte[] authenticatedAttr = authenticatedAttributes.Binary;
            authenticatedAttr[0] = 0x31;
            // An empty or null hashMethod falls back to the instance's default hasher.
            System.Security.Cryptography.HashAlgorithm hasher = string.IsNullOrEmpty(hashMethod) ? i_Hasher : XiHashAlgorithm.Create(hashMethod);
            return hasher.ComputeHash(authenticatedAttr, 0, authenticatedAttr.Length);
        }

        /// <summary>
        /// Hashes first, then checks the PIN. Only one verification attempt is made; if the state
        /// is still invalid afterwards, it throws. The hash comes from the authenticated attributes
        /// when present, otherwise from binaryToSign or from the file documentName.
        /// </summary>
        internal void DocumentVerification(string documentName, byte[] binaryToSign, TLVNode authenticatedAttributesToSign, string hashMethod, AsnSequence typeSpecificParams, out byte[] hashValue)
        {
            if (authenticatedAttributesToSign != null)
            {
                hashValue = HashAuthenticatedAttributes(authenticatedAttributesToSign, hashMethod);
            }
            else
            {
                if (binaryToSign == null)
                {
                    // Datei einlesen
                    binaryToSign = AlleLio.IO.File.GetContent(documentName);
                }

                if (string.IsNullOrEmpty(hashMethod))
                {
                    // Hashwert für das übergebene Bindary berechnen.
                    hashValue = XiHashAlgorithm.Create().ComputeHash(binaryToSign);
                }
                else
                {
                    // A named hash method gets a new algorithm object; an empty name uses
                    // XiHashAlgorithm's default.
                    hashValue = XiHashAlgorithm.Create(hashMethod).ComputeHash(binaryToSign);
                }
            }

            // Pin-Test
            if (!Verified)
            {
                PrivateVerifyPassword(documentName, binaryToSign, authenticatedAttributesToSign, hashMethod, typeSpecificParams);
            }

            if (!Verified)
            {
                throw new Exception("Das Zertifikat von " + this.Certificate.ToString() + " wurde nicht freigeschaltet.");
            }
        }

        /// <summary>
        /// Expects typeSpecificParams as a document type string followed by a type-specific object,
        /// and defaults to "binary". Parses the returned operation count and time, the time as
        /// TimeSpan ticks, then calls the XiPcscSigner overload. Cancellation and failure
        /// exceptions pass through unchanged; any other error, such as a parse failure, is wrapped
        /// in PinVerificationFailedException.
        /// </summary>
        private void PrivateVerifyPassword(string documentName, byte[] binaryToSign, TLVNode authenticatedAttributesToSign, string hashMethod, AsnSequence typeSpecificParams)
        {
            TestVerifyConditions();

            TLVNode typeSpecificObject = null;
            string docType = "binary";

            if (typeSpecificParams != null)
            {
                docType = (typeSpecificParams.ChildNodes[0] as AsnUtf8String).ValueString;
                typeSpecificObject = typeSpecificParams.ChildNodes[1];
            }

            try
            {
                VerifyPinClient client = new VerifyPinClient();
                EventLogger.WriteInfo("PrivateVerifyPassword - before verify document call");
                string[] returnValues = client.VerifyDocument(this.Certificate,
                                                              ((XiPcscSigner)this).ReaderName,
                                                              PossibleFaultsCount, // PossibleFaults
                                                              documentName,
                                                              docType,
                                                              typeSpecificObject,
                                                              binaryToSign,
                                                              authenticatedAttributesToSign
                                                             );

                long OperationsLeft = long.Parse(returnValues[1]);
                long VerificationTimeLeft = long.Parse(returnValues[2]);

                EventLogger.WriteInfo("PrivateVerifyPassword - got pin verification response");

                if (this is XiPcscSigner)
                {
                    EventLogger.WriteInfo("Before verifying PIN.");
                    // A false result means the PIN was not accepted and is reported as a
                    // verification failure.
                    if (!((XiPcscSigner)this).VerifyPassword(returnValues[0], 0, OperationsLeft, new TimeSpan(VerificationTimeLeft)))
                    {
                        throw new PinVerificationFailedException();
                    }
                }
                else
                {
                    throw new Exception("Der Kartenleser ist nicht kompatibel. Eine Pin - Überprüfung ist nicht möglich.");
                }
            }
            catch (PinVerificationCanceledException)
            {
                throw;
            }
            catch (PinVerificationFailedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new PinVerificationFailedException(ex);
            }
        }

        /// <summary>
        /// Null or shorter than two bytes fails. Exactly two bytes must be 0x90 followed by 0x00 or
        /// 0x01. Longer responses pass unchecked. Example: {0x90, 0x01} is true and {0x6A, 0x82} is
        /// false.
        /// </summary>
        protected bool IsSuccess(byte[] result)
        {
            if (result == null || result.Length < 2 ||
                result.Length == 2 && (result[0] != 0x90 || result[1] > 1))
            {
                return false;
            }
            return true;
        }

        protected void TryToInitialize()
        {
            if (!Initialized)
            {
                Initialize();
            }
        }

        /// <summary>
        /// Like TryToInitialize, but throws when the signer is still uninitialized after one
        /// Initialize attempt.
        /// </summary>
        protected void TestVerifyConditions()
        {
            if (!Initialized)
            {
                Initialize();
            }

            if (!Initialized)
            {
                throw new Exception("Das Zertifikat von " + this.Certificate.ToString() + " konnte nicht geladen werden.");
            }
        }

        protected void PropertyChange()
        {
            if ( PropertyChangedEvent != null )
            {
                PropertyChangedEvent();
            }
        }
        
        /// <summary>
        /// The base version only sets the flag; subclasses override it to read the card.
        /// </summary>
        public virtual void Initialize()
        {
            i_Initialized = true;
        }

        public void ResetSmartcard()
        {
            if  ((i_Reader != null) && i_Reader.IsConnected )
            {
                i_Reader.Disconnect(SCardDisposition.ResetCard);
            }
        }

        /// <summary>
        /// Setting the count to 0 makes PinVerificationValid false, so the next signature asks for
        /// the PIN again, and initialization repeats on the next check.
        /// </summary>
        public void Reset()
        {
            i_Initialized = false;
            i_OperationsLeft = 0;
            i_OperationsUntil = 0;
        }

        public long OperationsLeft
        {
            get
            {
                return i_OperationsLeft;
            }
        }

        public long OperationsUntil
        {
            get
            {
                return i_OperationsUntil;
            }
        }

        /// <summary>
        /// Meaningful only in the -2 mode; the value turns negative once the validity time has
        /// passed.
        /// </summary>
        public long TicksLeft
        {
            get
            {
                return i_OperationsUntil - Environment.TickCount;
            }
        }
        
        public byte[] SignBinary(byte[] toSign, string documentName)
        {
            return SignBinary(toSign, documentName, null, null, null);
        }

        public byte[] SignBinary(byte[] toSign, string documentName, string hashMethod)
        {
            return SignBinary(toSign, documentName, null, hashMethod, null);
        }

        public byte[] SignBinary(byte[] toSign, string documentName, string hashMethod, AsnSequence typeSpecificParams)
        {
            return SignBinary(toSign, documentName, null, hashMethod, typeSpecificParams);
        }

        public byte[] SignBinary(byte[] toSign, string documentName, TLVNode authenticatedAttributes, AsnSequence typeSpecificParams)
        {
            return SignBinary(toSign, documentName, authenticatedAttributes, null, typeSpecificParams);
        }

        public byte[] SignBinary(byte[] toSign, string documentName, TLVNode authenticatedAttributes)
        {
            return SignBinary(toSign, documentName, authenticatedAttributes, null, null);
        }

        /// <summary>
        /// All other SignBinary overloads pass null for the parameters they lack. PIN verification
        /// happens inside DocumentVerification before the subclass signs the hash.
        /// </summary>
        public byte[] SignBinary(byte[] toSign, string documentName, TLVNode authenticatedAttributes, string hashMethod, AsnSequence typeSpecificParams)
        {
            byte[] hashValue;
            DocumentVerification(documentName, toSign, authenticatedAttributes, hashMethod, typeSpecificParams, out hashValue);
            return SignHash(hashValue, hashMethod);
        }

        /// <summary>
        /// Builds the sequence ("pdf", (position, length)), which PrivateVerifyPassword splits into
        /// document type and type-specific object for the PIN request.
        /// </summary>
        public byte[] SignPdf(byte[] toSign, string documentName, TLVNode authenticatedAttributes, int signaturePosition, int signatureLength)
        {
            // Erzeuge die übergabe - Felder
            AsnInteger asnposition = new AsnInteger(signaturePosition);
            AsnInteger asnlength = new AsnInteger(signatureLength);
            AsnSequence params2 = new AsnSequence(asnposition, asnlength);
            AsnSequence postscriptParams = new AsnSequence(new AsnUtf8String("pdf"), params2);
            return SignBinary(toSign, documentName, authenticatedAttributes, null, postscriptParams);
        }

        public string ReaderName
        {
            get
            {
                // A signer whose reader was detached reports an empty name.
                if (i_Reader == null)
                {
                    return string.Empty;
                }
                else
                {
                    return i_Reader.ReaderName;
                }
            }
        }

        public SmartcardInfo GetSmartcardInfo()
        {
            return new SmartcardInfo(this.ReaderName, this.Certificate, Verified);
        }

        internal abstract bool VerifyPassword(double randomTestValue, long operationsLeft, TimeSpan timeLeft);
        public abstract bool VerifyPassword(); 


 

        public abstract SmartCardInterface UsedInterface
        {
            get;
        }

        public abstract int PossibleFaultsCount
        {
            get;
        }

        // Theoretisch könnte sich das Zertifikat im Verlaufe der Benutzung einer Smartcard ändern,
        // N25-Zertfikate auf Advanced Das Programm müsste dies dann abfragen können
        internal abstract Certificate ReadCertificate();
        internal abstract byte[] SignHash(byte[] hash, string hashMethod);
        
        public abstract void CheckStatus();

        /// <summary>
        /// The base version only sets the flag; subclasses override it to release reader resources.
        /// </summary>
        public virtual void Dispose()
        {
            i_Disposed = true;
        }

        public bool Disposed
        {
            get
            {
                return i_Disposed;
            }
        }
    }

}
