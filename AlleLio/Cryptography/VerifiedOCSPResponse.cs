/*
 * Fetches, caches and checks OCSP responses. GetOcspResponse builds a request for a serial number
 * and certificate, looks its encoded bytes up in the static OcspCache and on a miss POSTs the
 * request to the given URL and caches the raw answer. The response is then parsed, its signer
 * certificate obtained, and the signature checked by RSA decryption and hash comparison over
 * ResponseData, each failure setting a distinct OcspResponseValidity. The constructor instead
 * takes bytes and a validity already decided and performs none of these checks.
 */
using System;
using System.IO;
using System.Net;
using AlleLio.Defines.PKIX.Ocsp;

namespace AlleLio.Cryptography
{
    /// <summary>
    /// Eine OCSP Response mit Prüfungsmethoden.
    /// </summary>
    public class VerifiedOCSPResponse : OcspResponse
    {
        /// <summary>
        /// Only stored by the constructor.
        /// </summary>
        private IVerifiedCertificate i_ocspCertificate;

        /// <summary>
        /// Constructs an OCSP Response without triggereing the automatic OCSP-Analysis.
        /// </summary>
        /// <param name="ocspResponse"></param>
        /// <param name="responseValidity"></param>
        /// <param name="ocspCertificate"></param>
        public VerifiedOCSPResponse(byte[] ocspResponse, OcspResponseValidity responseValidity,
                                    IVerifiedCertificate ocspCertificate) : base(ocspResponse)
        {
            // Stored here and not read again in this class.
            this.i_ocspCertificate = ocspCertificate;
            // Records the validity chosen by the caller, so a cached or earlier result can be
            // restored without repeating the checks.
            SetResponseValidity(responseValidity);
        }

        /// <summary>
        /// Statische Check-Methode für das Zertifikat
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="certificate"></param>
        /// <param name="url"></param>
        /// <param name="ocspCertificate"></param>
        /// <returns>Eine OCSP-Analyse als OcspResponse</returns>
        public static OcspResponse GetOcspResponse(Org.BouncyCastle.Math.BigInteger serialNumber, Certificate certificate,
                                                   string url, IVerifiedCertificate ocspCertificate)
        {
            OcspRequest ocspRequest = null;

            try
            {
                // Failure to build the request is rethrown as a plain Exception carrying only the
                // inner message.
                ocspRequest = new OcspRequest(serialNumber, certificate);
            }
            catch (Exception e)
            {
                throw new Exception("Fehler beim Erstellen der OCSP Anfrage. " + e.Message);
            }

            // The encoded request serves as cache key, so equal requests share one stored answer;
            // a cached answer still goes through all signature checks below.
            var ocspResponse = OcspCache.StaticOcspCache.GetOcspResponse(ocspRequest.Binary);
            if (ocspResponse == null)
            {
                WebRequest request;
                byte[] sendBytes = null;

                try
                {
                    request = WebRequest.Create(url);
                    try
                    {
                        // A missing or empty proxy setting leaves the request's default proxy in
                        // place.
                        var proxyUrl = AppManager.Config.Proxy;
                        if (proxyUrl != null && proxyUrl != "")
                        {
                            request.Proxy = new WebProxy(proxyUrl);
                        }
                    }
                    catch (Exception exc)
                    {
                        // A proxy failure is only logged; the request is still sent.
                        EventLogger.WriteWarning("Proxy konnte nicht gesetzt werden.", exc);
                    }
                    
                    // RFC 6960 HTTP transport: the DER request as the POST body with media type
                    // application/ocsp-request.
                    request.Method = "POST";
                    request.ContentType = "application/ocsp-request";


                    using (Stream writeStream = request.GetRequestStream())
                    {
                        sendBytes = ocspRequest.Binary;
                        writeStream.Write(sendBytes, 0, sendBytes.Length);

                        writeStream.Close();
                    }
                }
                catch (Exception e)
                {
                    // Any failure while creating the request or writing the body becomes an
                    // Exception naming the URL.
                    throw new Exception("Fehler beim Senden der OCSP Anfrage an " + url + ". " + e.Message);
                }

                try
                {
                    using (Stream readStream = request.GetResponse().GetResponseStream())
                    {
                        // At most 50000 bytes are read; a longer body is cut off at that length.
                        ocspResponse = new BinaryReader(readStream).ReadBytes(50000);
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("Fehler beim Empfang der OCSP Antwort von " + url + ". " + e.Message);
                }

                // The raw bytes are cached before parsing, so whatever the responder returned is
                // reused for later equal requests.
                OcspCache.StaticOcspCache.SetOcspRequestResponse(ocspRequest.Binary, ocspResponse);
            }

            var resp = new OcspResponse(ocspResponse);

            // Without a basic response there is no signature to check, so the response is returned
            // with its validity untouched.
            if (resp.BasicResponse == null)
                return resp;

            // A null result means no signer certificate could be found.
            VerifiedCertificate verifiedCert = resp.GetVerifiedSignerCertificate(ocspCertificate);

            if (verifiedCert == null)
            {
                resp.SetResponseValidity(OcspResponseValidity.OcspResponseIssuerCertNotSupplied);
                return resp;
            }

            var publicKeyInfo = verifiedCert.SubjectPublicKeyInfo;

            var b = false;

            try
            {
                // The signature value is RSA-decrypted with the signer's public key and parsed as
                // a TLV structure holding the signed hash.
                var hardResultData = TLVNode.Create(RsaProvider.Decrypt(resp.Signature.Value, publicKeyInfo));
                byte[] verify;
                // Compares the decrypted hash with one computed over the encoded ResponseData.
                b = XiVerifier.VerifyHash(resp.ResponseData.Binary, hardResultData, out verify);
            }
            catch (Exception )
            {
                // Entschlüsselung oder Hashvergleich ist schiefgegangen. 
                resp.SetResponseValidity(OcspResponseValidity.OcspResponseWrongPublicKey);
                // Any exception in decryption, parsing or comparison is reported as a wrong public
                // key, not thrown.
                return resp;
            }

            // Hash mismatch is checked before the signer's own status; a signer that is NotOK or
            // not yet verified gives the same IssuerCertVerificationFailed.
            if (!b)
                resp.SetResponseValidity(OcspResponseValidity.OcspResponseModified);
            else if (verifiedCert.CertificateStatus == OverallStatusEnum.NotOK)
                resp.SetResponseValidity(OcspResponseValidity.OcspResponseIssuerCertVerificationFailed);
            else if (verifiedCert.CertificateStatus == OverallStatusEnum.YetToBeVerified)
                resp.SetResponseValidity(OcspResponseValidity.OcspResponseIssuerCertVerificationFailed);

            // If every check passed, the validity set while parsing is left as it was.
            return resp;
        }
    }
}
