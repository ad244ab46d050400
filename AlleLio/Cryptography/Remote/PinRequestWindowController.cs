/*
 * Shows a maximized, top-most DocumentVerifier dialog to obtain a PIN response for a signing
 * request. RequestPin wraps the certificate and reader data in a PinSession and uses the first
 * open form to reach the UI thread. From another thread it marshals the work to
 * ShowDocumentVerifierInvoke; otherwise it shows the dialog directly. OK yields the dialog's
 * VerifyPinResponse bytes, while cancelling, or having no open form, throws
 * PinVerificationCanceledException. ShowDocumentVerifier instead exchanges its inputs and result
 * through the synchronized i_Parameters list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using AlleLio.Cryptography.Exceptions;
using AlleLio.Cryptography.SmartCard.PcSc;

namespace AlleLio.Cryptography.Remote
{
    /// <summary>
    /// Summary description for PinRequestController.
    /// </summary>
    public class PinRequestWindowController : IRequestPin
    {
        /// <summary>
        /// Shared list used by ShowDocumentVerifier; ArrayList.Synchronized routes each individual
        /// call through one lock, but a sequence of calls is not combined into one step.
        /// </summary>
        ArrayList i_Parameters = ArrayList.Synchronized(new ArrayList());
        #region constructor
        public PinRequestWindowController()
        {
        }
        #endregion

        #region IRequestPin
        delegate byte[] RequestPinDelegate(Certificate certificate, string readername,
                                      int possibleFaultsCount, TLVNode publicKeyInfo,
                                      string processId, string docName, string docType,
                                      byte[] docData, TLVNode authenticatedAttributes,
                                      TLVNode typeParams);

        /// <summary>
        /// Its parameter order must match the object array built in RequestPin, because
        /// Control.Invoke hands the array elements to the delegate by position.
        /// </summary>
        delegate byte[] ShowDocumentVerifierInvokeDelegate(PinSession l_PinSession, string l_DocName, string l_DocType,
            byte[] l_DocData, TLVNode l_AuthenticatedAttributes, TLVNode l_TypeParams);

        public byte[] RequestPin(Certificate certificate, string readername,
                                      int possibleFaultsCount, TLVNode publicKeyInfo,
                                      string processId, string docName, string docType, 
                                      byte[] docData, TLVNode authenticatedAttributes,
                                      TLVNode typeParams)
        {
            PinSession ps = new PinSession(certificate, readername, possibleFaultsCount, publicKeyInfo);
            ps.ProcessId = processId;
            // Without any open form there is no UI thread to show the dialog on, so the request is
            // treated as cancelled.
            if (Application.OpenForms.Count > 0)
            {
                Form w = Application.OpenForms[0];
                ArrayList args;
                if (w.InvokeRequired)
                {
                    args = new ArrayList();
                    args.AddRange(new object[] {ps,docName,docType,docData,authenticatedAttributes,typeParams});
                    // Control.Invoke blocks until ShowDocumentVerifierInvoke finishes on the
                    // form's thread. Its byte array comes back typed as object, and an exception
                    // thrown there, such as the cancellation, surfaces here in the calling thread.
                    return w.Invoke(new ShowDocumentVerifierInvokeDelegate(ShowDocumentVerifierInvoke), args.ToArray()) as byte[];
                }
                else
                {
                    DocumentVerifier d = new DocumentVerifier();
                    d.Initialize(ps, docName, docType, docData, authenticatedAttributes, typeParams);
                    d.WindowState = FormWindowState.Maximized;
                    d.TopMost = true;
                    // Only DialogResult.OK counts as a PIN response; any other result, including
                    // closing the window, becomes a cancellation.
                    if (d.ShowDialog() == DialogResult.OK)
                    {
                        d.Dispose();
                        return d.VerifyPinResponse;
                    }
                    else
                    {
                        d.Dispose();
                        throw new PinVerificationCanceledException();
                    }
                }
            }
            else
            {
                throw new PinVerificationCanceledException();
            }
        }

        /// <summary>
        /// Runs on the UI thread via Control.Invoke and mirrors the direct branch of RequestPin,
        /// returning the response or throwing on cancel.
        /// </summary>
        private byte[] ShowDocumentVerifierInvoke(PinSession l_PinSession, string l_DocName, string l_DocType,
            byte[] l_DocData, TLVNode l_AuthenticatedAttributes, TLVNode l_TypeParams)
        {
            DocumentVerifier d = new DocumentVerifier();
            d.Initialize(l_PinSession, l_DocName, l_DocType, l_DocData, l_AuthenticatedAttributes, l_TypeParams);

            d.WindowState = FormWindowState.Maximized;
            d.TopMost = true;
            d.Initialize(l_PinSession, l_DocName, l_DocType, l_DocData, l_AuthenticatedAttributes, l_TypeParams);

            d.WindowState = FormWindowState.Maximized;
            d.TopMost = true;
            if (d.ShowDialog() == DialogResult.OK)
            {
                d.Dispose();
                return d.VerifyPinResponse;
            }
            else
            {
                d.Dispose();
                throw new PinVerificationCanceledException();
            }
        }

        /// <summary>
        /// Expects the six request values at the front of i_Parameters, in RequestPin's argument
        /// order. On OK the response is appended and those six are removed, which leaves the
        /// response alone at index 0. Any other result empties the list.
        /// </summary>
        private void ShowDocumentVerifier()
        {
            PinSession ps = i_Parameters[0] as PinSession;
            string docName = i_Parameters[1] as string;
            string docType = i_Parameters[2] as string;
            byte[] docData = i_Parameters[3] as byte[];
            TLVNode authenticatedAttributes = i_Parameters[4] as TLVNode;
            TLVNode typeParams = i_Parameters[5] as TLVNode;
            DocumentVerifier d = new DocumentVerifier();
            d.Initialize(ps, docName, docType, docData, authenticatedAttributes, typeParams);
            d.WindowState = FormWindowState.Maximized;
            d.TopMost = true;
            if (d.ShowDialog() == DialogResult.OK)
            {
                i_Parameters.Add(d.VerifyPinResponse);
                i_Parameters.RemoveRange(0,6);
            }
            else
            {
                i_Parameters.Clear();
            }
        }
        #endregion
    }
}
