using System;
using System.IO;
using System.Linq;
using AlleLio.Base;
using AlleLio.Cryptography;
using AlleLio.Cryptography.X509;

namespace Security
{
    public static partial class Program
    {
        static partial void AddVerifyCommands()
        {
            Add("verify", "SIGFILE DATAFILE  verify a detached CMS signature: document, signer path, OCSP, SigG/SigV rules", Verify);
            Add("verify-cert", "CERT [MORECERTS...]  verify a certificate path: trust, key usage, basic constraints, path length, OCSP", VerifyCert);
            Add("ocsp", "CERT ISSUER [URL]  ask an OCSP responder (URL: default the certificate's AIA)", Ocsp);
            Add("attr-cert", "FILE [HOLDERCERT]  read and verify an attribute certificate", AttrCert);
            Add("trust", "CERT  trust store: trusted root or CA, issuers, certificate chain", Trust);
            Add("create-cert", "NAME FIRSTNAME PASSWORD OUTDIR  make a self-signed certificate and PKCS#12 (OUTDIR/NAME.cer, .p12)", CreateCert);
            Add("hash", "[ALG] FILE  hash a file with the configured (XiHashAlgorithm) or named algorithm", Hash);
        }

        static int Verify(string[] args)
        {
            Need(args, 2, "verify SIGFILE DATAFILE");
            byte[] data = File.ReadAllBytes(args[1]);
            byte[] binary = File.ReadAllBytes(args[0]);
            Signature signature = new Signature(binary);
            VerifySignatureResult result = XiVerifier.VerifySignatureSync(signature, data);
            VerifiedSignature verified = new VerifiedSignature(data, binary, null);
            Console.WriteLine("signers:       " + result.SignersCount);
            for (int i = 0; i < result.SignersCount; i++)
            {
                VerifiedSignerInfo signer = verified.VerifiedSignerInfos[i];
                Certificate certificate = signature.GetSignerCertificate(i);
                Console.WriteLine("signer " + (i + 1) + ":      " + (certificate == null ? "certificate not in the signature" : certificate.ToString()));
                Console.WriteLine("  signing time: " + (signer.SignatureTime == null ? "none" : signer.SignatureTime.Value.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss") + " UTC"));
                Console.WriteLine("  hash:         " + (result.HashValue[i] == null ? "not computed" : result.HashValue[i] + (Equals(result.HashEqual[i], true) ? " (equal)" : " (not equal)")));
                Console.WriteLine("  trustable:    " + (certificate == null ? "not checked" : Trustable(certificate.VerificationResult)));
                foreach (string error in result.ErrorList[i])
                    Console.WriteLine("    error: " + error);
                Console.WriteLine("  document:     " + signer.IsUnchanged + (signer.UnchangedErrorMessage == null ? "" : " (" + signer.UnchangedErrorMessage + ")"));
                Console.WriteLine("  authentication: " + signer.AuthenticationStatus);
                if (signer.VerifiedCertificate == null)
                    continue;
                PrintPath(signer.VerifiedCertificate);
                Console.WriteLine("  certificates: " + signer.CertificateStatus);
                Console.WriteLine("  overall:      " + signer.OverallStatus);
            }
            foreach (string error in result.Errors)
                Console.WriteLine("error: " + error);
            // OverallStatus needs each signer's certificate
            bool certificates = Enumerable.Range(0, result.SignersCount).All(i => verified.VerifiedSignerInfos[i].VerifiedCertificate != null);
            OverallStatusEnum overall = certificates ? verified.OverallStatus : OverallStatusEnum.NotOK;
            Console.WriteLine("result:        " + overall);
            return overall == OverallStatusEnum.OK ? 0 : 1;
        }

        static int VerifyCert(string[] args)
        {
            Need(args, 1, "verify-cert CERT [MORECERTS...]");
            Certificate certificate = ReadCertificate(args[0]);
            Certificate[] more = args.Skip(1).Select(ReadCertificate).ToArray();
            VerifyCertificateResult result = XiVerifier.VerifyCertificateSync(certificate, more, false);
            Console.WriteLine("certificate:   " + certificate);
            Console.WriteLine("trustable:     " + Trustable(result));
            foreach (string error in result.Errors)
                Console.WriteLine("  error: " + error);
            OverallStatusEnum status = PrintPath(new VerifiedCertificate(certificate, true, LocationEnum.Certificate, more, DateTime.MinValue, null, null));
            Console.WriteLine("path:          " + status);
            return Equals(result.CertificateTrustable, true) && status == OverallStatusEnum.OK ? 0 : 1;
        }

        static int Ocsp(string[] args)
        {
            Need(args, 2, "ocsp CERT ISSUER [URL]");
            Certificate certificate = ReadCertificate(args[0]);
            Certificate issuer = ReadCertificate(args[1]);
            string url = args.Length > 2 ? args[2] : certificate.HttpOcspUrl;
            if (url == null)
                throw new ArgumentException(certificate + " names no OCSP responder; give the URL.");
            OcspResponse response = VerifiedOCSPResponse.GetOcspResponse(certificate.SerialNumber.IntValue, issuer, url, null);
            Console.WriteLine("responder:     " + url);
            Console.WriteLine("status:        " + response.ResponseStatusEnum + " (" + response.ResponseStatusDescription + ")");
            if (response.BasicResponse == null)
                return 1;
            Console.WriteLine("produced at:   " + response.ProducedAt.DateTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss") + " UTC");
            Console.WriteLine("signed by:     " + response.SignerCertificate);
            Console.WriteLine("answer:        " + response.ResponseValidity + " (" + response.ResponseValidityDescription + ")");
            Console.WriteLine("certificate:   " + response.CertificateStatus + " (" + response.CertificateStatusDescription + ")");
            if (response.CertificateStatus == OcspCertificateStatus.OcspCertRevoked)
                Console.WriteLine("revoked:       " + response.RevocationTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss") + " UTC, " + response.RevocationReasonString);
            return response.ResponseValidity == OcspResponseValidity.OcspResponseValid && response.CertificateStatus == OcspCertificateStatus.OcspCertGood ? 0 : 1;
        }

        static int AttrCert(string[] args)
        {
            Need(args, 1, "attr-cert FILE [HOLDERCERT]");
            AttributeCertificate attributeCertificate = new AttributeCertificate(File.ReadAllBytes(args[0]));
            IssuerSerial holderId = attributeCertificate.BaseCertificateID;
            Console.WriteLine("holder:        " + (holderId != null
                ? holderId.Issuer.X509Name.ValueRepresentationString + ", serial " + holderId.CertificateSerialNumber.ValueRepresentationString
                : attributeCertificate.SubjectName == null ? "?" : attributeCertificate.SubjectName.ValueRepresentationString));
            Console.WriteLine("issuer:        " + attributeCertificate.IssuerName.ValueRepresentationString);
            Console.WriteLine("serial:        " + attributeCertificate.SerialNumber.ValueRepresentationString);
            Console.WriteLine("valid:         " + attributeCertificate.ValidNotBefore.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss")
                + " - " + attributeCertificate.ValidNotAfter.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss") + " UTC");
            foreach (TLVNode attribute in attributeCertificate.Attributes.ChildNodes)
                Console.WriteLine("attribute:     " + attribute.RepresentationString);
            Certificate holder = args.Length > 1 ? ReadCertificate(args[1]) : null;
            VerifiedCertificate verifiedHolder = holder == null ? null : new VerifiedCertificate(holder, true, LocationEnum.Certificate, null, DateTime.MinValue, null, null);
            VerifiedAttributeCertificate verified = new VerifiedAttributeCertificate(attributeCertificate, true, LocationEnum.Certificate,
                holder == null ? null : new[] { holder }, verifiedHolder, DateTime.MinValue);
            Console.WriteLine("holder match:  " + verified.BaseCertificate);
            OverallStatusEnum status = PrintPath(verified);
            Console.WriteLine("result:        " + status);
            return status == OverallStatusEnum.OK ? 0 : 1;
        }

        static int Trust(string[] args)
        {
            Need(args, 1, "trust CERT");
            Certificate certificate = ReadCertificate(args[0]);
            Certificate trustedCa = CertificateStore.GetTrustedCa(certificate.SubjectName);
            Console.WriteLine("certificate:   " + certificate);
            Console.WriteLine("trusted root:  " + YesNo(CertificateStore.IsTrustedRoot(certificate, true)));
            Console.WriteLine("trusted CA:    " + YesNo(trustedCa != null && trustedCa.Equals(certificate)));
            foreach (Certificate issuer in CertificateStore.GetIssuers(certificate, true))
                Console.WriteLine("issuer known:  " + issuer + " (" + issuer.SubjectName.ValueRepresentationString + ")");
            Certificate[] chain = CertificateStore.FindCertificateChain(certificate, true);
            Console.WriteLine("chain:         " + (chain.Length == 0 ? "none, a root" : string.Join(" <- ", chain.Select(c => c.ToString()))));
            return 0;
        }

        static int CreateCert(string[] args)
        {
            Need(args, 4, "create-cert NAME FIRSTNAME PASSWORD OUTDIR");
            CertificateStore.CertificateAndKey created = CertificateStore.CreateCertificate(args[0], args[1], args[2]);
            string cer = Path.Combine(args[3], args[0] + ".cer");
            string p12 = Path.Combine(args[3], args[0] + ".p12");
            File.WriteAllBytes(cer, created.Certificate);
            File.WriteAllBytes(p12, created.PKCS12);
            Certificate certificate = new Certificate(created.Certificate);
            Console.WriteLine("certificate:   " + cer);
            PrintCertificate(certificate, "");
            Console.WriteLine("self-signed:   " + YesNo(certificate.Verify(certificate)));
            Console.WriteLine("PKCS#12:       " + p12 + " (" + created.PKCS12.Length + " bytes)");
            return 0;
        }

        static int Hash(string[] args)
        {
            Need(args, 1, "hash [ALG] FILE");
            XiHashAlgorithm algorithm = args.Length > 1 ? new XiHashAlgorithm(args[0]) : new XiHashAlgorithm();
            byte[] data = File.ReadAllBytes(args[args.Length - 1]);
            byte[] hash = algorithm.ComputeHash(data);
            Console.WriteLine("configured:    " + XiHashAlgorithm.DefaultHashAlgorithm + " (" + XiHashAlgorithm.HashIdentifier.OidString + ")");
            Console.WriteLine("algorithm:     " + algorithm.HashAlgorithm);
            Console.WriteLine("hash:          " + XiBinary.ToHexString(hash));
            Console.WriteLine("XiVerifier:    " + (XiBinary.IsEqual(hash, XiVerifier.ComputeHash(data, algorithm.HashAlgorithm.ToString())) ? "same" : "different"));
            return 0;
        }

        static Certificate ReadCertificate(string file)
        {
            try
            {
                return new Certificate(file);
            }
            catch (Exception e) when (!(e is FileNotFoundException))
            {
                throw new FormatException(file + " is not a certificate (DER or PEM).", e);
            }
        }

        static string Trustable(VerifyCertificateResult result)
        {
            return result.CertificateTrustable == null ? "not decided" : (bool)result.CertificateTrustable ? "yes" : "no";
        }

        /// <summary>Prints a verified certificate and its issuers up to the root; returns the worst status.</summary>
        static OverallStatusEnum PrintPath(AbstractCertificateVerification verified)
        {
            OverallStatusEnum worst = OverallStatusEnum.OK;
            for (AbstractCertificateVerification v = verified; v != null; v = v.IsSelfSignedRoot ? null : v.VerifiedIssuer)
            {
                OverallStatusEnum status = v.CertificateStatus;
                if (status > worst)
                    worst = status;
                if (v.IsSelfSignedRoot && !v.IsTrusted)
                    worst = OverallStatusEnum.NotOK;
                Console.WriteLine("  " + v + ": " + status + (v.IsSelfSignedRoot ? (v.IsTrusted ? ", trusted root" : ", untrusted root") : "")
                    + "; hash " + v.HashOK + ", in validity " + YesNo(v.IsInValidityPeriod) + ", key usage " + v.KeyUsageStatus
                    + ", basic constraints " + v.BasicConstraintsStatus + ", path length " + v.PathLengthStatus + ", " + v.AuthenticationStatus);
                foreach (string error in v.Errors)
                    Console.WriteLine("    error: " + error);
                foreach (string warning in v.Warnings)
                    Console.WriteLine("    warning: " + warning);
            }
            return worst;
        }
    }
}
