using System;
using System.Security.Cryptography;
using System.IO;

using System.Collections.Specialized;
using System.Windows.Forms;

using System.Xml.Serialization;

using AlleLio.Base;
using AlleLio.Cryptography.Configs;
using AlleLio.Cryptography.Exceptions;
using AlleLio.Cryptography.SmartCard.PcSc;

namespace AlleLio.Cryptography
{ 
    /// <summary>
    /// The Signer for the Smalcsp's XiSigner.exe.
    /// </summary>
    public class XiSigner : ISignProvider
	{
		/// <summary>
		/// Protected part of XiSigner.
		/// </summary>
		protected IXiSigner i_Signer;
		private Certificate i_Certificate;
        
        /// <summary>
        /// List of the attribute certificates.
        /// </summary>
        private AttributeCertificate [] i_AttributeCertificates;

		/// <summary>
		/// First parent is the first.
		/// </summary>
		private Certificate [] i_IssuerCertificates;

        /// <summary>
        /// Parameters the signer was created with.
        /// </summary>
        private SignParameters i_SignParams;

        /// <summary>
        /// Indicates if only invoices may be signed.
        /// </summary>
        private bool i_OnlyInvoices;

        /// <summary>
        /// Name of the person that is signed for.
        /// </summary>
        private string i_SigningFor;

        /// <summary>
        /// List of issuer certificates, split by issuer.
        /// </summary>
        private static HybridDictionary s_IssuerCertificates = new HybridDictionary( false );

        /// <summary>
        /// Randomgenerator to get a certificate randomly.
        /// </summary>
        private static Random s_Random = new Random();

        /// <summary>
        /// This Member if TRUE, allows to create a signature
        /// even if the chain is missing.
        /// </summary>
        private static bool s_AllowMissingCertificateChain = false;

        #region Initialization and Static functions of XiSigner


        #region Static Functions

        /// <summary>
        /// Prepares all present certificates and driver stacks for the signer.
        /// </summary>
        /// <param name="smartcardSystemDisabled">If TRUE it disables the smartcard system compoments.</param>
        /// <exception cref="System.Exception">This will be thrown, when the SmartcardManager could not be initialized.</exception>
        public static void Initialize(bool smartcardSystemDisabled)
        {
            // A missing SmartcardService config is treated like a disabled smartcard system, and
            // PC/SC is not used.
            if (smartcardSystemDisabled)
            {
                SmartCard.PcSc.SmartcardManager.Initialize(SmartCard.PcSc.SmartcardManagerMode.PcscDisabled);
            }
            else
            {
                AlleLio.Cryptography.Configs.SmartcardServiceConfig scsc = AppManager.GetConfig("SmartcardService") as AlleLio.Cryptography.Configs.SmartcardServiceConfig;
                if (scsc == null)
                    SmartCard.PcSc.SmartcardManager.Initialize(SmartCard.PcSc.SmartcardManagerMode.PcscDisabled);
                else
                    SmartCard.PcSc.SmartcardManager.Initialize(scsc.SmartcardServiceMode);
            }
            // Throws if the manager did not come up, whichever mode was chosen.
            if (!SmartcardManager.Initialized)
                throw new System.Exception("Initialisierung der Signaturkomponente fehlgeschlagen!");
        }

        /// <summary>
        /// Prepares all present certificates and driver stacks for the signer.
        /// This method should only be used for debug purposes.
        /// </summary>
        /// <param name="mode">The mode to determine how the smartcardmanager, which access with the Pcsc Compants, work together.</param>
        public static void Initialize(SmartCard.PcSc.SmartcardManagerMode mode)
        {
            SmartCard.PcSc.SmartcardManager.Initialize(mode);
        }

        /// <summary>
        /// Prepares the issoue certificates and the signer using the new certificates
        /// of the last Initizalize call.
        /// </summary>
        public static void UpdateCertificates()
        {
            // The first pass refreshes the chain for every certificate that has a signer. The
            // second pass fills the cache only for keys not yet present. Errors in the second pass
            // are ignored per certificate.
            Certificate [] certificates = SmartcardManager.Certificates;
            foreach (Certificate cert in certificates)
            {
                IXiPcscCtapiSigner signer = SmartcardManager.GetSigner(cert);
                if (signer != null)
                    AddToCertificates(signer.Certificate);
            }
            foreach (Certificate cert in certificates)
            {
                string key = null;
                try
                {
                    key = cert.BinaryHexString;
                    if (!s_IssuerCertificates.Contains(key))
                    {
                        Certificate[] chain = CertificateStore.FindCertificateChain(new Certificate( XiBinary.FromHexString(key) ), true);
                        s_IssuerCertificates.Add(key, chain);
                    }
                }
                catch
                {
                }
            }

        }

        /// <summary>
        /// Closes the smartcard stacks that are opened first by the Initialize method.
        /// </summary>
        public static void Close()
        {
            SmartcardManager.Dispose();
        }

		/// <summary>
		/// Qualified certificates that can sign with this computer.
		/// </summary>
		public static Certificate[] Certificates
		{
			get
			{
                return SmartcardManager.Certificates;
			}
		}
		/// <summary>
		/// Qualified certificates that can sign with this computer.
		/// </summary>
		public static Certificate[] QualifiedCertificates
		{
			get
			{
                return SmartcardManager.QualifiedCertificates;
			}
		}

        /// <summary>
        /// Returns a random Qualified certificate.
        /// </summary>
        /// <returns></returns>
        public static Certificate GetRandomQualifiedCertificate()
        {            
            Certificate [] qualifiedCertificates = QualifiedCertificates;
            if ((qualifiedCertificates != null) && (qualifiedCertificates.Length != 0))
            {
                // With one certificate the random generator is not consulted.
                if (qualifiedCertificates.Length == 1)
                    return qualifiedCertificates[0];

                // Random.Next(n) returns 0 to n-1, so the index is always in range. The static
                // Random is shared by all instances.
                int randomIndex = (int)s_Random.Next(qualifiedCertificates.Length);
                return qualifiedCertificates[randomIndex];
            }
            // Both the null result and the empty result end here.
            throw new Exception("Es steht kein Qualifiziertes Zertifikat zur Verfügung.");
        }

        /// <summary>
        /// Returns a random Qualified certificate list with the first Certificate random selected.
        /// </summary>
        /// <returns></returns>
        public static Certificate[] GetRandomQualifiedCertificateList()
        {
            Certificate[] qualifiedCertificates = QualifiedCertificates;
            if ((qualifiedCertificates != null) && (qualifiedCertificates.Length != 0))
            {
                if (qualifiedCertificates.Length == 1)
                    return qualifiedCertificates;

                // The random pick is swapped into index 0 and the rest keep their order. Callers
                // get a random first try followed by deterministic fallbacks. The array returned
                // by SmartcardManager.QualifiedCertificates is reordered in place.
                int randomIndex = (int)s_Random.Next(qualifiedCertificates.Length);
                Certificate backupCert = qualifiedCertificates[0];
                if (randomIndex != 0)
                {
                    qualifiedCertificates[0] = qualifiedCertificates[randomIndex];
                    qualifiedCertificates[randomIndex] = backupCert;
                }
                return qualifiedCertificates;
            }
            throw new ApplicationException("Es steht kein Qualifiziertes Zertifikat zur Verfügung.");
        }

		/// <summary>
		/// With this method, you can search the certificate chain of a
		/// certificate. This method is very
		/// usefull to check if the needed certificate is installed.
		/// Prepared issuer certificates thru SmartCard could ready after the
		/// method XiSigner.Initialize is called for the first time. After adding new
		/// Signature certs, you must call XiSigner.UpdateCertificates to work with
		/// the new prepared issuer certificates that will be given back here.
		/// </summary>
		/// <param name="certificate">The child who would have the certificate chain.</param>
		/// <returns>Return the chain in one array.</returns>
		public static Certificate[] GetIssuerCertificates(Certificate certificate)
		{
            Certificate[] certChain = null;
            // Cached chains are keyed by the hex form of the certificate. An empty or non-array
            // entry is dropped and looked up again in the store. A store lookup that throws is not
            // caught here and goes to the caller.
            if (s_IssuerCertificates.Contains(certificate.BinaryHexString))
            {
                certChain = s_IssuerCertificates[certificate.BinaryHexString] as Certificate[];
                if (certChain != null && certChain.Length > 0)
                    return s_IssuerCertificates[certificate.BinaryHexString] as Certificate[];
                else
                    s_IssuerCertificates.Remove(certificate.BinaryHexString);
            }
            Certificate[] chain = CertificateStore.FindCertificateChain(certificate, true);
            // Add is reached only when the key is absent, because a present key either returned or
            // was removed above.
            s_IssuerCertificates.Add(certificate.BinaryHexString, chain);
            return chain;
        }

        /// <summary>
        /// With this method, you can check if there is a private    
        /// key present and a certificate for signing.
        /// </summary>
        /// <param name="certificate">The certificate to get the signer by.</param>
        /// <returns>NULL if no signer exists, otherwise a IXiSigner</returns>
        private static IXiPcscCtapiSigner GetSigner(Certificate certificate)
        {
            // This must follow Initialize. The check sits outside the try block, so it is the only
            // exception this method lets escape.
            if (!SmartcardManager.Initialized)
                throw new InvalidOperationException("You have to initialize XiSigner first!");

            try
            {
                IXiPcscCtapiSigner signer = SmartcardManager.GetSigner(certificate);
                if (signer != null)
                {
                    EventLogger.WriteInfo("SmartcardManager: Signer found");
                    AddToCertificates(signer.Certificate);
                    EventLogger.WriteInfo("Signature Certificate: " + signer.Certificate.SubjectName.ValueRepresentationString);
                    EventLogger.WriteInfo("Signature Certificate BinaryHex: " + signer.Certificate.BinaryHexString);


                    // Get the issuer certificates
                    string binStr = signer.Certificate.BinaryHexString;
                    // A missing chain is looked up once and cached. When a missing chain is not
                    // allowed, the rethrow lands in the outer catch, and the method returns null
                    // instead of the signer.
                    if (!s_IssuerCertificates.Contains(binStr))
                    {
                        EventLogger.WriteInfo("Issuer certificate list does not contain " + signer.Certificate.BinaryHexString);
                        try
                        {
                            Certificate[] chain = CertificateStore.FindCertificateChain(signer.Certificate, true);
                            EventLogger.WriteInfo("Issuer certificate chain len from certificatestore " + chain.Length.ToString());
                            s_IssuerCertificates.Add(binStr, chain);
                        }
                        catch
                        {
                            EventLogger.WriteInfo("Cannot find certificate chain");
                            EventLogger.WriteInfo("s_AllowMissingCertificateChain: " + s_AllowMissingCertificateChain.ToString());
                            if (!s_AllowMissingCertificateChain)
                                throw;
                        }
                    }

                }
                else
                {
                    EventLogger.WriteInfo("SmartcardManager: Signer not found");
                }
                return signer;
            }
            catch
            {
                return null;
            }
        }


		private static void AddToCertificates(Certificate certificate)
		{
			if (certificate == null)
				throw new ArgumentNullException("certificate");

			string key = certificate.BinaryHexString;
            // The chain is always looked up again and overwrites any cached entry. A failure is
            // only logged and leaves the old entry in place.
            try
            {
                Certificate[] chain = CertificateStore.FindCertificateChain(certificate, true);
                if (s_IssuerCertificates.Contains(key))
                    s_IssuerCertificates[key] = chain;
                else
                    s_IssuerCertificates.Add(key, chain);
            }
            catch (Exception ex)
            {
                EventLogger.WriteError("Das Zertifikat von " + certificate.ToString() + " kann nicht verwendet werden. " + ex.Message);
            }
		}

        #endregion



        /// <summary>
        /// Initializes a new Instance of the XiSigner
        /// </summary>
        /// <param name="signParams">Object for initialization.</param>
        public XiSigner( SignParameters signParams )
        {
            if (signParams == null)
                throw new ArgumentNullException("signParams");

            this.i_SignParams = signParams;
            this.i_OnlyInvoices = this.i_SignParams.OnlyInvoices;
            this.i_SigningFor = this.i_SignParams.SigningForName;

            // With auto-select, no certificate is bound at construction. Signer and Certificate
            // stay null until a Sign call picks one.
            if (!this.i_SignParams.AutoSelectCertificate)
                Init(this.i_SignParams.Certificate);
            SetDelegates();
            // SetDelegates and the hasher are prepared after Init in this constructor but before
            // Init in the others. Neither depends on the chosen certificate.
            this.i_Hasher.Initialize();
        }

        /// <summary>
        /// Initializes a new Instance of the XiSigner
        /// </summary>
        public XiSigner()
            :this( (Certificate)null )
        {
        }

        /// <summary>
        /// Initializes a new Instance of the XiSigner
        /// </summary>
        /// <param name="certificate">Certificate to use.</param>
        public XiSigner( Certificate certificate )
        {
            SetDelegates();
            this.i_Hasher.Initialize();
            Init( certificate );
        }

        /// <summary>
        /// Initializes a new Instance of the XiSigner
        /// </summary>
        /// <param name="certificate">Certificate to use.</param>
        /// <param name="hashAlgorithmName">The Hash-Algorithm to use.</param>
        public XiSigner( Certificate certificate,
            string hashAlgorithmName )
        {
            // A null algorithm name keeps the default hasher from the field initialiser.
            if (hashAlgorithmName != null)
                this.i_Hasher = new XiHashAlgorithm(hashAlgorithmName);
            SetDelegates();
            this.i_Hasher.Initialize();
            Init( certificate );
        }

        private void Init( Certificate certificate )
        {
            // State is cleared first so that a throw further down does not leave the previous
            // certificate paired with the previous signer.
            this.i_Signer = null;
            this.i_IssuerCertificates = null;
            this.i_Certificate = null;

            // A null certificate means a random qualified one is used. This throws if none is
            // available.
            if (certificate == null)
            {
                this.i_Certificate = GetRandomQualifiedCertificate();
            }
            else
            {
                this.i_Certificate = certificate;
            }

            if (this.i_Certificate == null)
                throw new ApplicationException("Signatur nicht möglich, da kein Zertifikat zur Verfügung steht.");
            certificate = this.i_Certificate;
             
            EventLogger.WriteInfo("Initializing XiSinger with certificate " + certificate.SubjectName.ValueRepresentationString);

            // First step - obtain signer

            this.i_Signer = GetSigner(certificate);
        
            // Without a smartcard signer the certificate store is used through CAPICOM.
            if (this.i_Signer == null)
                this.i_Signer = new CapicomSigner(certificate);

            // Second step - get according certificates

            if ( !certificate.IsRoot )
            {
                try
                {
                    this.i_IssuerCertificates = GetIssuerCertificates( certificate );
                    if (this.i_IssuerCertificates == null || this.i_IssuerCertificates.Length == 0)
                    {
                        if (!s_AllowMissingCertificateChain)
                            throw new Exception("Installieren Sie zuerst das Zertifikat des Ausstellers von " + certificate.ToString() + ". Signaturanforderung abgebrochen." );
                    }
                }
                catch
                {
                    if (!s_AllowMissingCertificateChain)
                        throw;
                }
            }
            else
                this.i_IssuerCertificates = null;
        }


        /// <summary>
        /// The hasher is created by the field initialiser, so it runs before any constructor body.
        /// Every constructor can therefore call Initialize on it.
        /// </summary>
        private XiHashAlgorithm i_Hasher = XiHashAlgorithm.Create() as XiHashAlgorithm;

        private void SetDelegates()
        {
            this.i_SignFileAsync = new SignFileAsyncDelegate( SignFile );
            this.i_SignBinaryAsync = new SignBinaryAsyncDelegate( SignBinary );
        }
        #endregion

        #region Calculate Hashes

        /// <summary>
        /// Calculate the hash value for the given data,
        /// using the hashing algorithm supported.
        /// </summary>
        /// <param name="fileName">File name of whose content will be hashed.</param>
        /// <returns>Hash data.</returns>
        public Byte[] ComputeHash( string fileName )
        {
            // The file is only read, and the using block disposes the stream even when hashing
            // throws.
            using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                byte[] ret = this.i_Hasher.ComputeHash(fileStream);
                fileStream.Close();
                return ret;
            }
        }

        /// <summary>
        /// Calculate the hash value for the given data,
        /// using the hashing algorithm supported.
        /// </summary>
        /// <param name="data">Data to hash.</param>
        /// <returns>Hash data.</returns>
        public Byte[] ComputeHash(Byte[] data)
        {
            return this.i_Hasher.ComputeHash(data);
        }

        #endregion

        /// <summary>
        /// PIN verification for the smartcard. If you allow with the below SignFile and SignPdf 
        /// Methods to display a non modal dialog, the PIN verification process will display the digit
        /// as encoded.
        /// </summary>
        /// <param name="pin">The pin to verify to use from the Smartcard. Typically, it will be entered from the user.</param>
        /// <returns>NULL if the verification succeeded, otherwise a message.</returns>
        public string AlleLiointernalVerifyPassword(string pin)
        {
            try
            {
                // Only callers from assemblies accepted by AppManager.IsAlleLio get past this
                // check. Others receive a message, not an exception.
                if (AppManager.IsAlleLio(System.Reflection.Assembly.GetCallingAssembly()))
                {
                    // Verification is refused whenever SignParameters were given, so that mode
                    // never takes a PIN here.
                    if (i_SignParams != null)
                        return "In diesem Betriebsmodus kann die Pin nicht eingegeben werden.";
                    if (this.PcscSigner == null)
                        return "Die Signaturkomponente unterstützt keine Pineingabe.";
                    XiPcscSigner xps = this.PcscSigner as XiPcscSigner;
                    if (xps == null)
                        return "Die Signaturkomponente unterstützt keine Pineingabe. (Keine PCSC - Schnittstelle)";

                    bool ok = false;
                    // An empty PIN is accepted only when a CTAPI device is ready, presumably for
                    // entry on the reader itself. Otherwise the message is returned.
                    if (pin == null || pin == string.Empty)
                    {
                        if (IsCtapiReady)
                            ok = xps.VerifyPassword(0d, 1L, new TimeSpan(0));
                        else
                            return "Es wurde keine Pin eingegeben.";
                    }
                    else
                        ok = xps.VerifyPassword(pin, 0d, 1L, new TimeSpan(0));
                    // Success returns null. A failed check returns the text "false", and errors
                    // return their message.
                    if (ok)
                        return null;
                    return "false";
                }
                else
                    return "Diese Methode darf nur von AlleLio verwendet werden.";
            }
            catch (Exception ex)
            {
                return EventLogger.GetErrorMessage(ex);
            }
        }

        /// <summary>
        /// PIN verification for the smartcard. If you allow with the below SignFile and SignPdf 
        /// Methods to display a non modal dialog, the PIN verification process will display the digit
        /// as encoded.
        /// </summary>
        public bool VerifyPassword()
        {
            // Not available in SignParameters mode, or without a PC/SC signer.
            if (this.i_SignParams != null)
                throw new ApplicationException("VerifyPassword steht in diesem Betriebsmodus nicht zur Verfügung.");
            if (this.PcscSigner == null)
                throw new Exception("Verification is only available for IXiPcscCtapiSigner.");
            this.PcscSigner.VerifyPassword();
            return this.PcscSigner.Verified;
        }

        /// <summary>
        /// Check if the password was ok.
        /// </summary>
        public bool Verified
        {
            get
            {
                if (this.i_SignParams != null)
                    throw new ApplicationException("Verified steht in diesem Betriebsmodus nicht zur Verfügung.");
                if (this.PcscSigner == null)
                    throw new Exception("Verified is only available for IXiPcscCtapiSigner");
                return this.PcscSigner.Verified;
            }
        }

        /// <summary>
        /// Indicates if this signer is allowed to sign only invoices.
        /// </summary>
        public bool SignOnlyInvoices
        {
            get
            {
                return this.i_OnlyInvoices;
            }
            set
            {
                this.i_OnlyInvoices = value;
            }
        }

        /// <summary>
        /// Name of the person that is signed for using this certificate.
        /// </summary>
        public string SigningFor
        {
            get
            {
                return this.i_SigningFor;
            }
            set
            {
                this.i_SigningFor = value;
            }
        }

        /// <summary>
        /// The parameters the signer was created with.
        /// </summary>
        public SignParameters SignParams
        {
            get
            {
                return this.i_SignParams;
            }
        }

        /// <summary>
        /// Returns the binary signature data.
        /// </summary>
        /// <param name="data">Data to be signed.</param>
        /// <param name="documentName">Name of the file or document.</param>
        /// <returns>NULL if no signing provider was given.</returns>
        public byte[] SignUsingDefaults(byte[] data, string documentName)
        {
            // Returns null when no SignParameters were given.
            if (this.i_SignParams == null)
                return null;

            return GetSignProvider().Sign(documentName, data);
        }

        /// <summary>
        /// Returns the signature.
        /// </summary>
        /// <param name="data">Data to be signed.</param>
        /// <param name="documentName">Name of the file or document.</param>
        /// <returns>The structure of the signature object.</returns>
        public Signature Sign(byte[] data, string documentName)
        {
            // documentName is checked here as well, because the auto-select loop would otherwise
            // turn the null argument into retry failures.
            if (documentName == null)
                throw new ArgumentNullException("documentName");
            if (i_SignParams != null && i_SignParams.AutoSelectCertificate)
            {
                Exception originalException = null;
                // Auto-select mode tries each qualified certificate in turn, starting with one
                // picked at random. The first success is returned. Each failure before the last is
                // chained into originalException, so the final exception carries the history of
                // every attempt.
                Certificate[] qualifiedCerts = GetRandomQualifiedCertificateList();
                for (int i = 0; i < qualifiedCerts.Length; i++)
                {
                    try
                    {
                        return Sign(qualifiedCerts[i], data, documentName);
                    }
                    catch (Exception ex)
                    {
                        // On the last certificate the loop rethrows. With earlier failures, the
                        // last error message wraps the chain; with a single certificate, the
                        // original exception goes out unchanged.
                        if (i + 1 == qualifiedCerts.Length)
                        {
                            if (originalException != null)
                                throw new ApplicationException(EventLogger.GetErrorMessage(ex), originalException);
                            throw ex;
                        }

                        if (originalException == null)
                            originalException = new ApplicationException( "Signaturversuch " + i.ToString() + " mit Zertifikat " + qualifiedCerts[i].ToString() + " fehlgeschlagen."
                                + EventLogger.GetErrorMessage(ex) );
                        else
                            originalException = new ApplicationException("Signaturversuch " + i.ToString() + " mit Zertifikat " + qualifiedCerts[i].ToString() + " fehlgeschlagen."
                                + EventLogger.GetErrorMessage(ex), originalException);
                    }
                }
                // This is reached only if the loop never runs. That cannot happen, because
                // GetRandomQualifiedCertificateList throws on an empty list.
                throw new Exception("CompilerZuDummException");
            }
            return Sign(this.Certificate, data, documentName);
        }

        /// <summary>
        /// Returns the signature.
        /// </summary>
        /// <param name="data">Data to be signed.</param>
        /// <param name="documentName">Name of the file or document.</param>
        /// <returns>The structure of the signature object.</returns>
        private Signature Sign( Certificate certificate, byte[] data, string documentName )
        {
            if (certificate == null)
                throw new ArgumentNullException("certificate");
            if (data == null)
                throw new ArgumentNullException("data");
            if (documentName == null)
                throw new ArgumentNullException("documentName");
            // Init runs only when there is no signer or the signer holds a different certificate.
            // Init replaces the signer, the certificate and the issuer chain of this instance.
            if (Signer == null || !certificate.Equals(Signer.Certificate))
                Init(certificate);
            if (Signer == null)
                throw new Exception("The Signer is not connected to a Cryptographic Service Provider.");

            try
            {
                return SignBinary( data, documentName );
            }
            catch (Exception ex)
            {
                throw new Exception("Signatur fehlgeschlagen! " + ex.Message);
            }
        }


        /// <summary>
        /// Returns the Pkcs#1 signature.
        /// </summary>
        /// <param name="data">Data to be signed.</param>
        /// <param name="name">Name of the file or document.</param>
        /// <returns>The structure of the signature object.</returns>
        public byte[] SignPkcs1(byte[] data, string name)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            if (Signer == null)
                throw new Exception("Es steht kein privater Schlüssel für die Signatur zur Verfügung. (0x2005120800)");
            try
            {
                return i_Signer.SignBinary(data, name);
            }
            catch (Exception ex)
            {
                throw new Exception("Signatur fehlgeschlagen! " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the signature of a given file.
        /// </summary>
        /// <param name="fileName">Name of the file to sign.</param>
        /// <returns>The structure of the signature object.</returns>
		public Signature SignFile( String fileName )
		{
            if (Signer == null)
                throw new Exception("The Signer is not connected to a Cryptographic Service Provider.");
			if ( this.Certificate == null )
				throw new Exception("Certificate of the Signer has to be set first!");

            try
            {
                byte[] data = AlleLio.IO.File.GetContent( fileName );
                
                byte[] hash = this.ComputeHash( data );

                byte[] hashToDigest;
                Signature signature = PrepareSignature(hash, out hashToDigest);

                // The signer receives the full data together with the authenticated attributes.
                // The digest placed in the attributes was computed from the same bytes.
                byte[] signed = i_Signer.SignBinary(data, fileName, signature.SignerInfo[0].AuthenticatedAttributes);

				signature.SignerInfo[0].EncryptedDigest = new AsnOctetString( signed );

				return signature;
			}
			catch( Exception ex ) 
			{
				throw new Exception("Signatur fehlgeschlagen! " + ex.Message );
			}
		}

        /// <summary>
        /// An asynchron call for SignFile.
        /// </summary>
        /// <param name="fileName">Name of the file to sign.</param>
        /// <returns>An IAsyncResult object to determine when the result object is finished and to get the result.</returns>
        public IAsyncResult SignFileAsync(string fileName)
        {
            return i_SignFileAsync.BeginInvoke( fileName, null, null );
        }

        /// <summary>
        /// This method resumes an asychron call by SignFile.
        /// </summary>
        /// <param name="result">IAsyncResult to get the finished call.</param>
        /// <returns>The result object of the aSync SignFile call.</returns>
        public Signature EndSignFile(IAsyncResult result)
        {
            // Blocks until the async call finishes. EndInvoke rethrows any exception from
            // SignFile.
            result.AsyncWaitHandle.WaitOne();
            return i_SignFileAsync.EndInvoke(result);
        }


        /// <summary>
        /// Signs a given hash.
        /// But notice: The Hash must be the hash, which shoul be signed. not a hash of the hash!
        /// </summary>
        /// <param name="hash">Hash to sign.</param>
        /// <returns>The structure of the signature object.</returns>
        public Signature SignHash( Byte [] hash )
		{
            if(Signer == null)
                throw new Exception("Der Cryptographic Service Provider steht nicht zur Verfügung. Die Signatur ist fehlgeschlagen.");
			if ( hash == null )
				throw new ArgumentNullException("hash");
            // An empty hash is rejected before anything is built.
            if (hash.Length == 0)
                throw new Exception("Der Hash darf nicht leer sein.");
			if ( this.Certificate == null )
				throw new InvalidOperationException("Es steht kein Zertifikat zur Verfügung!");
            
			try 
			{
                byte[] hashToDigest;
                Signature signature = PrepareSignature(hash, out hashToDigest);

                // The hash is passed where other methods pass the data.
                byte[] signed = i_Signer.SignBinary(hash, "Unbekannte Daten (Hashsignatur)", signature.SignerInfo[0].AuthenticatedAttributes);

				signature.SignerInfo[0].EncryptedDigest = new AsnOctetString(signed);
				return signature;
			}
			catch (Exception ex) 
			{
				throw new Exception("Signatur fehlgeschlagen!",ex);
			}
		}


        /// <summary>
        /// Signs a binary raw data steam.
        /// </summary>
        /// <param name="data">Data to sign.</param>
        /// <param name="documentName">The name of the File or Document.</param>
        /// <returns>The structure of the signature object.</returns>
		public Signature SignBinary( byte[] data, string documentName )
		{
            if (Signer == null)
                throw new Exception("Der Cryptographic Service Provider steht nicht zur Verfügung. Die Signatur ist fehlgeschlagen.");
			if (data == null)
				throw new ArgumentNullException("data");
            // Empty data is rejected, so a zero-length document is never signed.
            if (data.Length == 0)
                throw new Exception("Die Datei ist leer. Sie kann deshalb nicht signiert werden.");
			if ( Signer.Certificate == null )
				throw new InvalidOperationException("Certificate of the Signer has to be set first!");

			try
			{
				byte[] hash = this.ComputeHash( data );
                
                byte[] hashToDigest;
                Signature signature = PrepareSignature(hash, out hashToDigest);

                byte[] signed = i_Signer.SignBinary(data, documentName, signature.SignerInfo[0].AuthenticatedAttributes);

				signature.SignerInfo[0].EncryptedDigest = new AsnOctetString( signed );
				
				return signature;
			}
			catch (Exception ex)
			{
				throw new Exception("Signatur fehlgeschlagen! " + ex.Message );
			}
		}

        /// <summary>
        /// Asychronous call of SignBinary.
        /// </summary>
        /// <param name="data">Data to sign.</param>
        /// <param name="documentName">The name of the File or Document.</param>
        /// <returns>An IAsyncResult object to determine when the result object is finished and to get the result.</returns>
        public IAsyncResult SignBinaryAsync(byte[] data, string documentName)
        {
            return i_SignBinaryAsync.BeginInvoke( data, documentName, null, null );            
        }

        /// <summary>
        /// This method resumes an asychron call by SignBinary.
        /// </summary>
        /// <param name="result">IAsyncResult to get the finished call.</param>
        /// <returns>The result object of the aSync SignBinary call.</returns>
        public Signature EndSignBinary(IAsyncResult result)
        {
            result.AsyncWaitHandle.WaitOne();
            return i_SignBinaryAsync.EndInvoke(result);
        }


       /// <summary>
        /// Signs the given data in pdf format.
        /// </summary>
        /// <param name="data">The data to be signed in pdf format.</param>
        /// <param name="documentName">The name of the document.</param>
        /// <param name="signaturePosition">The point x or y of the signature, where it should be set in the pdf document.</param>
        /// <param name="signatureLength">The length (or height) of the signature picture, which will be drawn into the document.</param>
        /// <returns>Returns a signature object.</returns>
        public Signature SignPdf(byte[] data, String documentName, int signaturePosition, int signatureLength)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            if (documentName == null)
                throw new ArgumentNullException("documentName");
            if (i_SignParams == null)
            {
                if(Signer == null)
                    throw new Exception("The Signer is not connected to a Cryptographic Service Provider.");
                if (Signer.Certificate == null)
                    throw new InvalidOperationException("Certificate of the Signer has to be set first!");
            }

            try
            {
                Exception originalException = null;
                // Auto-select for PDF re-initialises the instance with each candidate before
                // signing. After a success, this instance stays bound to the certificate that
                // worked.
                if (i_SignParams != null && i_SignParams.AutoSelectCertificate)
                {
                    Certificate[] qualifiedCerts = GetRandomQualifiedCertificateList();
                    for (int i = 0; i < qualifiedCerts.Length; i++)
                    {
                        try
                        {
                            this.Init(qualifiedCerts[i]);
                            return this.SignPdfBySmartcard(data, documentName, signaturePosition, signatureLength);
                        }
                        catch (Exception ex)
                        {
                            if (i + 1 == qualifiedCerts.Length)
                            {
                                if (originalException != null)
                                    throw new ApplicationException(EventLogger.GetErrorMessage(ex), originalException);
                                throw ex;
                            }

                            if (originalException == null)
                                originalException = new ApplicationException("Signaturversuch " + i.ToString() + " mit Zertifikat " + qualifiedCerts[i].ToString() + " fehlgeschlagen."
                                    + EventLogger.GetErrorMessage(ex));
                            else
                                originalException = new ApplicationException("Signaturversuch " + i.ToString() + " mit Zertifikat " + qualifiedCerts[i].ToString() + " fehlgeschlagen."
                                    + EventLogger.GetErrorMessage(ex), originalException);
                        }
                    }
                    throw new Exception("CompilerZuDummException");
                }


                // Without a PC/SC signer, for example with the CAPICOM signer, the PDF is signed
                // as plain binary data. In that case the position and length are ignored.
                if(this.PcscSigner == null)
                    return this.SignBinary(data, documentName);
                return this.SignPdfBySmartcard(data, documentName, signaturePosition, signatureLength);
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
                throw new Exception("Signatur fehlgeschlagen! " + ex.Message);
            }
        }

        private Signature SignPdfBySmartcard(byte[] data, String documentName, int signaturePosition, int signatureLength)
        {
            if (this.PcscSigner == null)
                throw new ApplicationException("Smartcard based signature provider missing.");

            byte[] hash = this.ComputeHash(data);

            byte[] hashToDigest;
            Signature signature = PrepareSignature(hash, out hashToDigest);

            byte[] signed = this.PcscSigner.SignPdf(data, documentName, signature.SignerInfo[0].AuthenticatedAttributes, signaturePosition, signatureLength);

            signature.SignerInfo[0].EncryptedDigest = new AsnOctetString(signed);

            return signature;
        }

        /// <summary>
        /// Prepares the signature structure.
        /// </summary>
        /// <param name="hash">Message Digest</param>
        /// <param name="authenticatedAttributesHash">Returns the Hash of the AuthenticatedAttributes as Hash String, with wich the Cardreader wants to create the DSI Hash. It has to be used for CTAPI-Signing </param>
        /// <returns>The Signature object.</returns>
        private Signature PrepareSignature(byte[] hash, out byte[] authenticatedAttributesHash)
        {
            Signature signature = new Signature();


            // The array is sized to the issuer certificates, minus each one that is a root, plus
            // the attribute certificates, plus one slot for the signer certificate. For example, 3
            // issuers with 1 root and 2 attribute certificates give 3 - 1 + 2 + 1 = 5 slots.
            int additionalCertificates = 0;
            if (i_IssuerCertificates != null)
            {
                additionalCertificates = i_IssuerCertificates.Length;
                foreach (Certificate cert in i_IssuerCertificates)
                {
                    if (cert.IsRoot)
                        additionalCertificates -= 1;
                }
            }
            if (i_AttributeCertificates != null)
                additionalCertificates += i_AttributeCertificates.Length;

            signature.ExtendedCertificateOrCertificate
                = new TLVNode[additionalCertificates+1];

            int j = 0;
            if (i_IssuerCertificates != null)
            {
                foreach (Certificate cert in i_IssuerCertificates)
                    if (!cert.IsRoot)
                        signature.ExtendedCertificateOrCertificate[j++] = cert;
            }
            if (i_AttributeCertificates != null)
            {
                for( int i = 0; i < i_AttributeCertificates.Length; i++ )
                    signature.ExtendedCertificateOrCertificate[j++] = i_AttributeCertificates[i];
            }
            // The signer's own certificate always goes into the last slot, at index
            // additionalCertificates. Earlier writes must therefore stay below that index.
            signature.ExtendedCertificateOrCertificate[additionalCertificates] = this.Certificate;

            SignerInfo signerInfo = new SignerInfo();
            signerInfo.IssuerAndSerialNumber = new IssuerAndSerialNumber(
                this.Certificate.IssuerName, this.Certificate.SerialNumber );

            // The digest encryption algorithm is taken from the first child of the first child of
            // the certificate's SubjectPublicKeyInfo. This throws if that node is not an
            // AsnObjectIdentifier.
            string oid = (this.Certificate.SubjectPublicKeyInfo.ChildNodes[0].ChildNodes[0] as AsnObjectIdentifier).OidString;
            signerInfo.DigestEncryptionAlgorithm = new AsnSequence(
                new AsnObjectIdentifier( oid ),
                new AsnNull() );

            signerInfo.AuthenticatedAttributes = new AuthenticatedAttributes();
            signerInfo.AuthenticatedAttributes.MessageDigest = hash;
            // SigningTime uses local time, so two signatures over the same data differ, and so
            // does the hash of the authenticated attributes.
            signerInfo.AuthenticatedAttributes.SigningTime = DateTime.Now;
            // The invoice restriction text is added as an authenticated attribute. It therefore
            // becomes part of what is signed and changes the attributes hash.
            if (this.SignOnlyInvoices)
            {
                signerInfo.AuthenticatedAttributes.AddSignRestriction("Der Zertifikatsinhaber setzt seinen Signaturschlüssel ausschließlich zur Erstellung elektronischer Rechnungen mit qualifizierter elektronischer Signatur ein. Die qualifizierte Signatur der elektronischen Rechnung erfolgt im Auftrag des aus den signierten Rechnungsdaten hervorgehenden Leistungserbringers. Die signierten Rechnungen gelten nur für und gegen den Leistungserbringer. Dieser allein ist für den Inhalt und die Richtigkeit der Rechnungs- und Vertragsdaten verantwortlich. Bei Beanstandungen ist direkt der Leistungserbringer zu kontaktieren.");
            }
            // An empty string is still added here, because only null is skipped.
            // SignParameters.SigningFor, by contrast, treats empty as not set.
            if (this.SigningFor != null)
            {
                signerInfo.AuthenticatedAttributes.AddSigningFor(SigningFor);
            }

            // The authenticated attributes hash is read only after every attribute has been added.
            // Adding an attribute after this line would leave the returned hash out of step with
            // the attributes.
            authenticatedAttributesHash = signerInfo.AuthenticatedAttributes.HashToDigest;

            // Exactly one SignerInfo is created. The signing methods rely on index 0 to carry the
            // attributes and to receive the encrypted digest.
            signature.SignerInfo = new SignerInfo[1] { signerInfo };
            
            return signature;
        }

        /// <summary>
        /// Returns the length of the Signature to be created.
        /// This call need some performance, therfore
        /// do not call it too often.
        /// </summary>
        /// <returns></returns>
        public int GetSignatureLength()
        {
            int signatureLength;
            try
            {
                byte[] authenticatedAttributesHash;
                // The length is measured on a trial structure built over a dummy 20-byte digest,
                // so the result depends on the issuer, attribute and signer certificates and the
                // authenticated attributes, not on the document. The encoded structure length plus
                // the public key info length gives the estimate. For example, a 3,200-byte
                // structure with a 294-byte key info gives 3,494.
                Signature signature = PrepareSignature(new byte[20], out authenticatedAttributesHash);
                int publicKeyLength = this.Certificate.SubjectPublicKeyInfo.Binary.Length;
                signatureLength = signature.Binary.Length + publicKeyLength;
            }
            catch
            {
                // If building the trial structure throws, the estimate falls back to 4000 bytes.
                // The length of each attribute certificate is added to that, so two 600-byte
                // attribute certificates give 5,200.
                signatureLength = 4000;
                if (i_AttributeCertificates != null)
                {
                    for (int i = 0; i < i_AttributeCertificates.Length; i++)
                        signatureLength += i_AttributeCertificates[i].Binary.Length;
                }     

            }

            return signatureLength;
        }

        #region Delegates

        private SignFileAsyncDelegate i_SignFileAsync = null;
        private SignBinaryAsyncDelegate i_SignBinaryAsync = null;

        private delegate Signature SignFileAsyncDelegate(String fileName);
        private delegate Signature SignBinaryAsyncDelegate(byte[] data, String documentName);

        #endregion

                
        #region Public Properties

        /// <summary>
        /// Set a list of attribute certificates.
        /// </summary>
        public AttributeCertificate[] AttributeCertificates
        {
            get
            {
                return this.i_AttributeCertificates;
            }
            set
            {
                this.i_AttributeCertificates = value;
            }
        }
                
        /// <summary>
        /// Certificate the Signatur is created with.
        /// </summary>
        public Certificate Certificate
        {
            get
            {
                return this.i_Certificate;
            }
        }

        /// <summary>
        /// Protected memeber which contains the IXiSigner interface.
        /// </summary>
        public IXiSigner Signer
        {
            get
            {
                return this.i_Signer;
            }
        }

		/// <summary>
		/// Returns the smartcard signer's public interface. So you can view
        /// some informations about the used card.
		/// </summary>
		public IXiPcscSigner PcscSigner
		{
			get
			{
				return this.i_Signer as IXiPcscSigner;
			}
		}

        /// <summary>
        /// Gets a value indicating whether the used System is ready to work with a CTAPI device.
        /// </summary>
        /// <value>
        /// If the System could be initialized with a ctapi device, this property is set to true.
        /// </value>
        public bool IsCtapiReady
        {
            get
            {
                if (this.PcscSigner == null)
                    return false;
                return this.PcscSigner.IsCtapiReady;
            }
        }

        /// <summary>
        /// Provides a provider to sign data with the settings given by i_SignParams.
        /// </summary>
        /// <returns>An ISignProvider, that should be used to sign data.</returns>
        /// <exception cref="NotSupportedException">If no SignParams were defined.</exception>
        /// <exception cref="ApplicationException">If the Signature type is not supported.</exception>
        public ISignProvider GetSignProvider()
        {
            if (this.SignParams == null)
                throw new NotSupportedException("XiSigner has no SignParams");

            // The comparison ignores case. "binary" and an unset type are handled by this
            // instance; other types go to the registered providers.
            if (String.Compare(this.SignParams.SignatureType, "binary", true) == 0)
                return this;
            return XiSigner.CreateSignProvider(this);
        }

        /// <summary>
        /// Creates a provider to sign data with the settings given by i_SignParams.
        /// </summary>
        /// <param name="signer">The signer, which the provider should work with.</param>
        /// <returns>An ISignProvider, that should be used to sign data.</returns>
        /// <exception cref="ArgumentNullException">If the signer is null.</exception>
        /// <exception cref="ApplicationException">If the Signature type is not supported.</exception>
        /// <exception cref="NotSupportedException">If no SignParams were defined.</exception>
        public static ISignProvider CreateSignProvider(XiSigner signer)
        {
            if (signer == null)
                throw new ArgumentNullException("signer");
            if (signer.SignParams == null)
                throw new NotSupportedException("Signer has no SignParams.");

            SignParameters signParams = signer.SignParams;

            // Type names are matched as registered. Creation depends on the provider having been
            // registered beforehand, and the new provider is initialised with this signer.
            if (s_Providers.Contains(signParams.SignatureType))
            {
                ISignProvider provider = UniversalFactory.CreateObject(s_Providers[signParams.SignatureType] as Type) as ISignProvider;
                provider.Initialize(signer);
                return provider;
            }
            throw new ApplicationException("Signature type not supported.");
        }

        /// <summary>
        /// Registers a specific signature provider, so this is used to sign data.
        /// </summary>
        /// <param name="signatureType">The signature type.</param>
        /// <param name="type">The provider type.</param>
        public static void RegisterSignProvider(string signatureType, Type type)
        {
            // A second registration for the same type is ignored, and the first registration stays
            // in effect.
            if (!s_Providers.Contains(signatureType))
                s_Providers.Add(signatureType, type);
        }

        /// <summary>
        /// Unregisteres a signature provider.
        /// </summary>
        /// <param name="signatureType">The signature type.</param>
        public static void UnregisterSignProvider(string signatureType)
        {
            try
            {
                if (s_Providers.Contains(signatureType))
                    s_Providers.Remove(signatureType);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Not supported, only included to satisfy the interface!
        /// </summary>
        /// <param name="signer">The signer to initialize the provider with.</param>
        public void Initialize(XiSigner signer)
        {
            // As a provider, this class serves only its own instance.
            if (signer != this)
                throw new NotSupportedException("For this provider the initialize method can hold only this XiSigner.");
        }

        /// <summary>
        /// Returns a signature.
        /// </summary>
        /// <param name="data">Data to be signed.</param>
        /// <param name="name">Name of the file or document.</param>
        public byte[] Sign(string name, byte[] data)
        {
            if (this.i_SignParams == null)
                return null;
            // Signs as Sign(data, name) does: with auto-select, each qualified certificate is tried.
            return Sign(data, name).Binary;
        }

        /// <summary>
        /// Returns the binary signature data.
        /// </summary>
        /// <param name="data">Data to be signed.</param>
        /// <param name="name">Name of the file or document.</param>
        /// <param name="hashMethod">The used MD.</param>
        /// <returns>The structure of the signature object.</returns>
        public byte[] SignPkcs1(byte[] data, string name, string hashMethod)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            if (Signer == null)
                throw new Exception("Es steht kein privater Schlüssel für die Signatur zur Verfügung. (0x2005120800)");
            try
            {
                return i_Signer.SignBinary(data, name, hashMethod);
            }
            catch (Exception ex)
            {
                throw new Exception("Signatur fehlgeschlagen! " + ex.Message);
            }
        }

        #endregion


        #region ISignProvider Members

        /// <summary>
        /// HybridDictionary() is case-sensitive, so registered type names must match exactly. The
        /// issuer cache, by contrast, is created with caseInsensitive set to false.
        /// </summary>
        private static HybridDictionary s_Providers = new HybridDictionary();

        #endregion
    }

    /// <summary>
    /// The Exception used when the certificate is not found in the Windows-Certificate-Store.
    /// </summary>
    [Serializable]
    public class CertificateNotInStoreException : System.Exception
    {
        /// <summary>
        /// Constructor used by deserialization.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected CertificateNotInStoreException( System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context ) : base (info, context) { }

        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="msg">The message</param>
        public CertificateNotInStoreException( string msg ) : base (msg) {}

        /// <summary>
        /// Contructor
        /// </summary>            
        public CertificateNotInStoreException()
        {
        }
    }

    /// <summary>
    /// Exception used by the signing classes when the private key for the certificate is not found.
    /// </summary>
    [Serializable]
    public class NoPrivateKeyException : System.Exception
    {
        /// <summary>
        /// Constructor used by deserialization.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected NoPrivateKeyException( System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context ) : base (info, context) { }

        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="msg">The message to use.</param>
        public NoPrivateKeyException( string msg ) : base (msg) {}
        
        /// <summary>
        /// Contructor
        /// </summary>
        public NoPrivateKeyException()
        {
        }
    }

    /// <summary>
    /// Passed by AlleLio to create the XiSigner instance.
    /// </summary>
    public class SignParameters
    {
        private bool i_AutoSelectCertificate;
        private Certificate i_Certificate = null;
        private string i_SigningFor = null;
        private bool i_OnlyInvoices;
        private bool i_Retry;
        private AttributeCertificate[] i_AttributeCertificates = null;
        private string i_SignatureType = "binary";
        private AsnSequence i_TypeSpecificParameters = null;

        /// <summary>
        /// Initializes a new instance of SignParameters.
        /// </summary>
        /// <param name="certificate">Certificate to use. If it is null the list of certificates present in the system will be used.</param>
        /// <param name="signingFor">Name of the person that is signed for using this certificate. Can be null.</param>
        /// <param name="onlyInvoices">If the signature should be used for invoices only, this is true.</param>
        public SignParameters( Certificate certificate,
            string signingFor,
            bool onlyInvoices )
        {
            this.i_Certificate = certificate;
            this.i_AutoSelectCertificate = false;
            this.i_SigningFor = signingFor;
            this.i_OnlyInvoices = onlyInvoices;
            this.i_Retry = false;
        }

        /// <summary>
        /// Initializes a new instance of SignParameters.
        /// </summary>
        /// <param name="retry">If the signature process should be tried until a valid signature is done, this is true, otherwise the first error will be taken.</param>
        /// <param name="signingFor">Name of the person that is signed for using this certificate. Can be null.</param>
        /// <param name="onlyInvoices">If the signature should be used for invoices only, this is true.</param>
        public SignParameters(bool retry, string signingFor, bool onlyInvoices)
        {
            this.i_Certificate = null;
            this.i_AutoSelectCertificate = true;
            this.i_Retry = retry;
            this.i_SigningFor = signingFor;
            this.i_OnlyInvoices = onlyInvoices;
        }

        /// <summary>
        /// Initializes a new instance of SignParameters.
        /// </summary>
        /// <param name="certificate">Certificate to use. If it is null the list of certificates present in the system will be used.</param>
        /// <param name="retry">If the signature process should be tried until a valid signature is done, this is true, otherwise the first error will be taken.</param>
        /// <param name="signingFor">Name of the person that is signed for using this certificate. Can be null.</param>
        /// <param name="onlyInvoices">If the signature should be used for invoices only, this is true.</param>
        public SignParameters(Certificate certificate, bool retry, string signingFor, bool onlyInvoices)
        {
            this.i_Certificate = certificate;
            // Auto-select follows from a null certificate. The AutoSelectCertificate property also
            // derives it from that null, not from the stored flag.
            this.i_AutoSelectCertificate = (this.i_Certificate == null);
            this.i_Retry = retry;
            this.i_SigningFor = signingFor;
            this.i_OnlyInvoices = onlyInvoices;
        }

        /// <summary>
        /// Initializes a new instance of SignParameters.
        /// </summary>
        /// <param name="certificate">Certificate to use. If it is null the list of certificates present in the system will be used.</param>
        /// <param name="retry">If the signature process should be tried until a valid signature is done, this is true, otherwise the first error will be taken.</param>
        /// <param name="signingFor">Name of the person that is signed for using this certificate. Can be null.</param>
        /// <param name="onlyInvoices">If the signature should be used for invoices only, this is true.</param>
        /// <param name="attributeCertificates"><i>optional! attributeCertificates for special signatures, e.g. verifyID</i>.</param>
        /// <param name="signatureType"><i>Optional! Set null, if no signature type configured!</i> Determines which signature type the signature provider should use.</param>
        /// <param name="typeSpecificParameters"><i>optional! Additional data that are only used for special filetypes!</i></param>
        public SignParameters(Certificate certificate, bool retry, string signingFor, bool onlyInvoices, AsnSet attributeCertificates, string signatureType, AsnSequence typeSpecificParameters)
        {
            this.i_Certificate = certificate;
            this.i_AutoSelectCertificate = (this.i_Certificate == null);
            this.i_Retry = retry;
            this.i_SigningFor = signingFor;
            this.i_OnlyInvoices = onlyInvoices;

            if (attributeCertificates != null)
            {
                // Each child node of the set becomes one attribute certificate, in order.
                this.i_AttributeCertificates = new AttributeCertificate[attributeCertificates.ChildCount];
                for (int i = 0; i < this.i_AttributeCertificates.Length; i++)
                    this.i_AttributeCertificates[i] = new AttributeCertificate(attributeCertificates.ChildNodes[i]);
            }
            // A null signature type keeps "binary". The SignatureType property also maps an empty
            // string to "binary".
            if (signatureType != null)
                this.i_SignatureType = signatureType;
            this.i_TypeSpecificParameters = typeSpecificParameters;
        }

        /// <summary>
        /// Initializes an empty instance of the SignParameters object.
        /// </summary>
        public SignParameters()
        {
            this.i_Certificate = null;
            this.i_AutoSelectCertificate = false;
        }

        #region Properties

        /// <summary>
        /// Indicates if the signature to be created should be used for invoices only.
        /// </summary>
        public bool OnlyInvoices
        {
            get
            {
                return this.i_OnlyInvoices;
            }
        }

        /// <summary>
        /// A textual representation of the name of the person that the signature will be used for.
        /// </summary>
        public string SigningForName
        {
            get
            {
                return this.i_SigningFor;
            }
        }

        /// <summary>
        /// Certificate to use.
        /// </summary>
        public Certificate Certificate
        {
            get
            {
                return this.i_Certificate;
            }
        }

        /// <summary>
        /// If this parameter true, the least certificate doesn't matter, because the system's smartcard will be used with the certificate installed on the card.
        /// </summary>
        public bool AutoSelectCertificate
        {
            get
            {
                return this.i_Certificate == null;
            }
        }

        /// <summary>
        /// If this signature parameter is definied, the name of the person is determined and will be used for the signature.
        /// </summary>
        public bool SigningFor
        {
            get
            {
                // True only for a non-empty name.
                return this.i_SigningFor != null && this.i_SigningFor.Length != 0;
            }
        }

        /// <summary>
        /// In this mode, if the signature was created erroneous, the signature process is started again with the next certificate, until a signature can be done,
        /// or the process gets canceled.
        /// </summary>
        public bool Retry
        {
            get
            {
                return this.i_Retry;
            }
        }

        /// <summary>
        /// If this is true, the client has to sign, otherwise no signature is needed; only a createSignature call is necessary to get things right.
        /// </summary>
        public bool Sign
        {
            get
            {
                // True when a certificate is set or auto-select was requested.
                return this.i_Certificate != null || this.i_AutoSelectCertificate;
            }
        }

        /// <summary>
        /// Additional certificates for special purposes.
        /// </summary>
        public AttributeCertificate[] AttributeCertificates
        {
            get
            {
                return this.i_AttributeCertificates;
            }
        }

        /// <summary>
        /// Additional data, that are used for special filetypes.
        /// </summary>
        public AsnSequence TypeSpecificParameters
        {
            get
            {
                return this.i_TypeSpecificParameters;
            }
        }

        /// <summary>
        /// Determines which signature type the signature provider should use.
        /// </summary>
        public string SignatureType
        {
            get
            {
                if (this.i_SignatureType == null || i_SignatureType == String.Empty)
                    return "binary";
                return this.i_SignatureType;
            }
        }

        #endregion
    }
}
