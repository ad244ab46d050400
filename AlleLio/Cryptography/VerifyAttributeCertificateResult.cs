/*
 * Verification result that also carries an attribute certificate, on top of the fields kept by
 * VerifyCertificateResult.
 */
using AlleLio.Base;

namespace AlleLio.Cryptography
{
    public class VerifyAttributeCertificateResult : VerifyCertificateResult
    {
        private AttributeCertificate i_AttributeCertificate;

        /// <summary>
        /// Uses the protected base constructor, so Certificate stays null until SetCertificate or
        /// Load sets it.
        /// </summary>
        public VerifyAttributeCertificateResult(AttributeCertificate attributeCertificate) : base()
        {
            i_AttributeCertificate = attributeCertificate;
        }

        public AttributeCertificate AttributeCertificate
        {
            get
            {
                return i_AttributeCertificate;
            }
        }

        public  override void Load(VerifyCertificateResult result)
        {
            base.Load(result);
            // The attribute certificate is taken over only from another attribute result; a plain
            // result leaves it unchanged.
            if (result is VerifyAttributeCertificateResult)
            {
                i_AttributeCertificate = ((VerifyAttributeCertificateResult)result).AttributeCertificate;
            }
        }

        /// <summary>
        /// Sets the protected base field directly, without a change notification.
        /// </summary>
        public void SetCertificate(Certificate certificate)
        {
            i_Certificate = certificate;
        }
    }
}
