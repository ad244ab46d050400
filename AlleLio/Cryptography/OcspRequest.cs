/*
 * Builds an OCSP request whose encoded children come from two fields: the tbsRequest sequence and
 * an optional signature sequence. The constructor fills only tbsRequest, with a request list
 * holding a single request for one CertId, so a request built this way encodes without a
 * signature. SetChildNodes accepts one or two sequences and throws otherwise.
 */
namespace AlleLio.Cryptography
{
    using System;
    using System.Security.Cryptography.X509Certificates;
    using Org.BouncyCastle.Math;
    using AlleLio.Base;

    public class OcspRequest : AsnSequence
    {
        private AsnSequence i_TbsRequest;

        private AsnSequence i_OptionalSignature;

        public OcspRequest(BigInteger serialNumber, Certificate certificate)
        {
            AsnSequence requestList = new AsnSequence();
            AsnSequence singleRequest = new AsnSequence();
            // The certificate argument is used as the issuer: CertId takes its subject name and
            // public key hashes, while serialNumber identifies the certificate whose status is
            // requested.
            TLVNode certId = new CertId(certificate, serialNumber);
            singleRequest.ChildNodes = new TLVNode[] { certId };
            requestList.ChildNodes = new TLVNode[] { singleRequest };
            this.i_TbsRequest = new AsnSequence(new TLVNode[] { requestList });
        }

        protected override TLVNode[] GetChildNodes()
        {
            if (this.i_OptionalSignature == null)
            {
                return new TLVNode[] { this.i_TbsRequest };
            }
            return new TLVNode[] { this.i_TbsRequest, this.i_OptionalSignature };
        }

        protected override void SetChildNodes(TLVNode[] nodes)
        {
            if (nodes == null || nodes.Length < 1 || nodes.Length > 2)
            {
                throw new Exception("OcspRequest hat mindestens einen, maximal aber zwei Knoten.");
            }
            if (nodes[0] is AsnSequence)
            {
                this.i_TbsRequest = (AsnSequence)nodes[0];
            }
            else
            {
                throw new Exception("Der erste Knoten (TbsRequest) muss vom Typ AsnSequence sein.");
            }
            if (nodes.Length == 2)
            {
                if (nodes[1] is AsnSequence)
                {
                    this.i_OptionalSignature = (AsnSequence)nodes[1];
                }
                else
                {
                    throw new Exception("Der zweite Knoten (OptionalSignature) muss vom Typ AsnSequence sein.");
                }
            }
        }

        public override bool Valid
        {
            // Also requires a tbsRequest, which either the constructor or SetChildNodes supplies.
            get { return this.i_TbsRequest != null && base.Valid; }
        }
    }
}
