/*
 * Wraps a parsed CMS signature together with the separately held signed content and builds the
 * per-signer verification objects from them on first use. VerifiedSignerInfos creates them lazily,
 * passing stored verification data when it was given; OverallStatus combines their results and
 * Verify starts certificate verification for each signer.
 */
namespace AlleLio.Cryptography
{
	/// <summary>
	/// Baut auf der Signatur eine Hierarchie von verifizierten
	/// SignerInfoObjekten und Zertifikatsobjekten auf.
	/// </summary>
	public class VerifiedSignature : Signature
	{
		/// <summary>
		/// Optional; when null, signers are verified without stored verification data.
		/// </summary>
		private IStoredSignatureVerification i_StoredSignatureVerification;
        private VerifiedSignerInfos i_VerifiedSignerInfos;
        private byte[] i_Content;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="content">Unsigniertes Dokument.</param>
        /// <param name="binarySignature">Binäre Signatur im Format CMS/PKCS#7</param>
        /// <param name="storedSignatureVerification">Optional: gespeicherte Prüfinformationen der Signatur.</param>
        public VerifiedSignature(byte[] content, byte[] binarySignature, IStoredSignatureVerification storedSignatureVerification)
            : base(binarySignature)
        {
            // The content is kept apart from the CMS bytes because the signers' digests are
            // checked against it.
            i_Content = content;
            i_StoredSignatureVerification = storedSignatureVerification;
        }

        public VerifiedSignerInfos VerifiedSignerInfos
        {
            get
            {
                // Built once and reused, so every later read sees the same signer objects and
                // their cached results.
                if (i_VerifiedSignerInfos == null)
                {
                    if (i_StoredSignatureVerification != null)
                    {
                        i_VerifiedSignerInfos = new VerifiedSignerInfos(SignerInfo, BinaryContent, this, i_StoredSignatureVerification.StoredSignerVerifications);
                    }
                    else
                    {
                        i_VerifiedSignerInfos = new VerifiedSignerInfos(SignerInfo, BinaryContent, this, null);
                    }
                }
                return i_VerifiedSignerInfos;
            }
        }

        public byte[] BinaryContent
        {
            get
            {
                return i_Content;
            }
        }

        public OverallStatusEnum OverallStatus
        {
            get
            {
                OverallStatusEnum overallStatus;
                // Reading VerifiedSignerInfos here also creates the collection that the loop below
                // enumerates through the field.
                if (VerifiedSignerInfos.Count > 0)
                {
                    overallStatus = OverallStatusEnum.OK;
                    foreach (VerifiedSignerInfo verifiedSignerInfo in i_VerifiedSignerInfos)
                    {
                        OverallStatusEnum signerInfoOverallStatus = verifiedSignerInfo.OverallStatus;
                        // Keeps the status with the greatest enum value seen among the signers; a
                        // signature without any signer counts as NotOK.
                        if (overallStatus < signerInfoOverallStatus)
                        {
                            overallStatus = signerInfoOverallStatus;
                        }
                    }
                }
                else
                {
                    overallStatus = OverallStatusEnum.NotOK;
                }
                return overallStatus;
            }
        }

        public void Verify(IShowVerifyProgress verifyProgressControl)
        {
            // Each signer verifies its own certificate; the progress control is passed through
            // unchanged.
            foreach (VerifiedSignerInfo verifiedSignerInfo in VerifiedSignerInfos)
            {
                verifiedSignerInfo.Verify(verifyProgressControl);
            }
        }
    }
}
