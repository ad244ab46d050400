#region Using

using System;

using AlleLio.Processing;
using AlleLio.SignService;

#endregion

namespace AlleLio.XiMessenger
{
    /// <summary>
    /// Client für die Signaturdienste.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.Guid("a727a57d-d7ba-4e7c-8b62-8a35be99c1ff")]
    public class XiSignerClient : XiServicesClient
    {
        #region Methods
        /// <summary>
        /// Sendet ein Anforderung on einem Signaturdienst.
        /// </summary>
        /// <param name="url">XiMessenger-Url.</param>
        /// <param name="fileToSign">Zu Signierende Datei.</param>
        /// <param name="certificate">Signierungszertifikat (Base64).</param>
        /// <param name="attributeCertificate">Attributezertifikat (Base64).</param>
        /// <param name="signatureType">Signaturformat.</param>
        /// <param name="pdfAttachment">PDF-Datei, die an die Signatur hinzugefügt wird.</param>
        /// <param name="pdfAttachmentName">Quelldatei der an die Signatur hinzugefügten PDF-Datei.</param>
        /// <returns>Die Rückmeldung vom Signaturdienst.</returns>
        public AlleLio.SignService.SignResponse Sign(string url, string fileToSign, string certificate, string attributeCertificate, string signatureType, string pdfAttachment, string pdfAttachmentName)
        {
            // Building the request happens outside the try of the overload below, so its
            // exceptions reach the caller directly.
            SignRequest s = SignRequest.Create(fileToSign, certificate, attributeCertificate, signatureType, pdfAttachment, pdfAttachmentName);
            return this.Sign(url, s);
        }

        /// <summary>
        /// Sendet ein Anforderung on einem Signaturdienst.
        /// </summary>
        /// <param name="url">XiMessenger-Url.</param>
        /// <param name="request">Name der <see cref="AlleLio.SignService.SignRequest"/>-Datei.</param>
        /// <returns>Die Rückmeldung vom Signaturdienst.</returns>
        public AlleLio.SignService.SignResponse Sign(string url, SignRequest request)
        {
            try
            {
                // The action "Sign" is sent as a simple request with no prefix. The URL is not
                // checked locally.
                return AlleLio.SignService.SignResponse.Create(this.SendSimpleRequest(url, "Sign", request.GetOuterXml()));
            }
            catch (Exception e)
            {
                // Failures are returned as a SignResponse with Fault set, so callers must check
                // Fault instead of catching. A null request ends up here too.
                return new AlleLio.SignService.SignResponse { Fault = EventLogger.GetErrorMessage(e) };
            }
        }
        #endregion
    }
}
