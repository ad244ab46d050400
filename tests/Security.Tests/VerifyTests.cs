/*
 * Builds a test PKI once for the whole test class and checks the verification commands and classes
 * against it. VerifyData runs make-pki.sh in its own temp folder, writes a tampered copy of
 * data.txt, writes signed root and CA trust lists into the certificate store's data path, forces
 * the store to reload them, and starts two openssl ocsp responders. xUnit hands that one fixture
 * to VerifyTests through IClassFixture, then calls Dispose after the last test. Dispose stops the
 * responders, restores the earlier lists, resets the store again and deletes the folder. Some
 * tests run Security.exe commands in-process and check exit codes and output lines. Others build
 * VerifiedCertificate objects directly and check their status enums.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using AlleLio;
using AlleLio.Base;
using AlleLio.Cryptography;
using Xunit;
using Xunit.Abstractions;
using static Security.Tests.TestSupport;

namespace Security.Tests
{
    /// <summary>
    /// The test PKI of Data/Verify/make-pki.sh (openssl, faketime), the trust lists signed with the test master key
    /// in the store's data path, and two OCSP responders on 127.0.0.1: the sub CA and a foreign one.
    /// </summary>
    public class VerifyData : TestFolder
    {
        /// <summary>
        /// The sub CA's responder listens on Port and the foreign one on Port + 1. make-pki.sh also
        /// receives Port as an argument.
        /// </summary>
        public const int Port = 18931;
        static readonly string Source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Verify");
        /// <summary>
        /// A field initializer runs before the constructor body, so StoreLists keeps the existing
        /// list files before any are overwritten. The \ separator is the one the in-process store
        /// reads with.
        /// </summary>
        readonly StoreLists lists = new StoreLists(AppManager.GetCustomAllUsersApplicationDataPath("AlleLio", "Certificates") + @"\");
        readonly Process[] responders;

        public VerifyData() : base("verify")
        {
            // The script gets its path quoted, then the unquoted target folder and the port. It
            // runs with Dir as its working directory.
            Run(0, "sh", "\"" + Path.Combine(Source, "make-pki.sh") + "\" " + Dir + " " + Port);
            // If data.txt held no "119", this copy would equal the original and the
            // tampered-document tests would fail.
            File.WriteAllText(this["tampered.txt"], File.ReadAllText(this["data.txt"]).Replace("119", "911"));
            // The root list trusts only root.pem and the CA list only sub.pem. Any other root,
            // such as the foreign one, stays untrusted.
            lists.Write(this, "xiroots.xic", "root.pem");
            lists.Write(this, "xicas.xic", "sub.pem");
            // The store may already have read the lists earlier in this process, and it rereads
            // them at most once a day. Resetting the timestamps makes it read the lists just
            // written.
            ReloadStore();
            // Both responders answer from the same index.txt about certificates of sub.pem. The
            // first signs with the sub CA's own key, the second with responder.pem and other.key.
            responders = new[] { Responder(Port, "sub.pem", "sub.key"), Responder(Port + 1, "responder.pem", "other.key") };
        }

        /// <summary>The lists are read at most once a day: let the next store call read them again.</summary>
        public static void ReloadStore()
        {
            // DateTime.MinValue makes the last update look older than a day. If CertificateStore
            // renames these private fields, GetField returns null and this line throws.
            foreach (string field in new[] { "s_LastRootUpdate", "s_LastCaUpdate" })
                typeof(CertificateStore).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, DateTime.MinValue);
        }

        Process Responder(int port, string signer, string key)
        {
            // index.txt is resolved against the working directory Dir.
            var info = new ProcessStartInfo("openssl", "ocsp -port " + port + " -index index.txt -CA sub.pem -rsigner " + signer + " -rkey " + key)
            { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            Process process = Process.Start(info);
            // Reading stderr in the background keeps that pipe from filling up and stalling the
            // responder.
            process.BeginErrorReadLine();
            // "ACCEPT [::]:PORT PID=..." once it listens
            string line = process.StandardOutput.ReadLine();
            if (line == null || !line.StartsWith("ACCEPT"))
                throw new Exception("openssl ocsp did not start on port " + port + ": " + line);
            return process;
        }

        /// <summary>
        /// The order matters. Responders stop first, the lists go back next, and the store is reset
        /// so later store calls in this process read the restored lists. The folder goes last.
        /// </summary>
        public override void Dispose()
        {
            foreach (Process responder in responders)
            {
                // Kill on a process that has already exited would throw.
                if (!responder.HasExited)
                    responder.Kill();
                responder.WaitForExit();
            }
            lists.Dispose();
            ReloadStore();
            base.Dispose();
        }
    }

    /// <summary>`verify`, `verify-cert`, `ocsp`, `attr-cert`, `trust`, `create-cert`, `hash` and the rules they rest on.</summary>
    public class VerifyTests : IClassFixture<VerifyData>
    {
        readonly VerifyData data;
        readonly ITestOutputHelper log;

        public VerifyTests(VerifyData data, ITestOutputHelper log)
        {
            this.data = data;
            this.log = log;
        }

        /// <summary>TestSupport.Run, with the command and its whole output in the test's log, shown when an assert fails.</summary>
        int Run(out string output, params string[] args)
        {
            // The combined text is what the log shows and what the assertions search.
            int result = TestSupport.Run(out output, args);
            log.WriteLine("$ Security.exe " + string.Join(" ", args) + "\n" + output + "(exit " + result + ")");
            return result;
        }

        /// <summary>The end-entity certificate's path, with all test CAs offered as further certificates.</summary>
        VerifiedCertificate Verified(string file)
        {
            // badca.pem, subpl.pem and rootpl.pem are offered alongside sub.pem so the path
            // builder can find the issuers of eebad.pem, eeca.pem and eepl.pem.
            Certificate[] cas = new[] { "sub.pem", "badca.pem", "subpl.pem", "rootpl.pem" }.Select(f => new Certificate(data[f])).ToArray();
            return new VerifiedCertificate(new Certificate(data[file]), true, LocationEnum.Certificate, cas, DateTime.MinValue, null, null);
        }

        [Fact]
        public void VerifyAcceptsAGoodSignature()
        {
            string output;
            // Exit code 0 only when every check passes. The lines that follow cover the signing
            // time, hash comparison, trust, document, chain, OCSP and overall result.
            Assert.Equal(0, Run(out output, "verify", data["good.p7s"], data["data.txt"]));
            Assert.Contains("signing time: 2014-06-02 12:00:00 UTC", output);
            Assert.Contains("(equal)", output);
            Assert.Contains("trustable:    yes", output);
            Assert.Contains("document:     OK", output);
            Assert.Contains("Verify Root CA: OK, trusted root", output);
            Assert.Contains("authentication: OCSPResponseResultGood", output);
            Assert.Contains("result:        OK", output);
        }

        [Theory]
        [InlineData("good.p7s")]
        [InlineData("dsa.p7s")]
        public void VerifyFindsATamperedDocument(string signature)
        {
            string output;
            // The same tampered text must fail for both an RSA and a DSA signature, each with exit
            // code 1.
            Assert.Equal(1, Run(out output, "verify", data[signature], data["tampered.txt"]));
            Assert.Contains("document:     NotOK (Das Dokument wurde nach der Signatur verändert.)", output);
        }

        [Theory]
        [InlineData("dsa.p7s", "document:     OK")]
        [InlineData("sha1.p7s", "document:     NotVerified (Das Hashverfahren der Signatur ist zum Signaturzeitpunkt nicht mehr geeignet.")]
        [InlineData("now.p7s", "document:     NotVerified (Die Eignung der Verfahren ist nur bis Ende 2015 bekannt.")]
        public void VerifyFollowsTheSigGSigVCatalogue(string signature, string document)
        {
            string output;
            // The exit code is ignored here because only the document line is in question.
            Run(out output, "verify", data[signature], data["data.txt"]);
            Assert.Contains(document, output);
        }

        [Fact]
        public void VerifyRejectsAForeignSignerWhoseChainItCarries()
        {
            string output;
            // other.p7s carries its full chain, yet the foreign root is in neither signed list, so
            // trust fails and the exit code is 1.
            Assert.Equal(1, Run(out output, "verify", data["other.p7s"], data["data.txt"]));
            Assert.Contains("trustable:    no", output);
            Assert.Contains("error: Das Ausstellerzertifikat Fremde Root ist nicht vertrauenswürdig.", output);
            Assert.Contains("Fremde Root: YetToBeVerified, untrusted root", output);
            Assert.Contains("result:        NotOK", output);
        }

        [Theory]
        [InlineData("ee.pem", 0, "trustable:     yes", "path:          OK")]
        [InlineData("expired.pem", 1, "error: Das Zertifikat ist nicht mehr gültig.", "Anna Abgelaufen: NotOK; hash OK, in validity no")]
        [InlineData("eebad.pem", 1, "error: Das Zertifikat des Ausstellers hat nicht die Berechtigung Zertifikate auszustellen.", "trustable:     no")]
        [InlineData("eenoca.pem", 1, "error: Das Zertifikat des Ausstellers hat nicht die Berechtigung Zertifikate auszustellen.", "trustable:     no")]
        public void VerifyCertChecksThePath(string file, int result, params string[] expected)
        {
            string output;
            // badca.pem and noca.pem are passed as extra certificates so the two bad CAs can be
            // found as issuers.
            Assert.Equal(result, Run(out output, "verify-cert", data[file], data["badca.pem"], data["noca.pem"]));
            foreach (string text in expected)
                Assert.Contains(text, output);
        }

        [Theory]
        [InlineData("ee.pem", true, KeyUsageStatusEnum.OK, BasicConstraintsStatusEnum.OK)]
        [InlineData("eeca.pem", false, KeyUsageStatusEnum.OK, BasicConstraintsStatusEnum.ForEndUserCAFlagSet)]
        [InlineData("eeku.pem", false, KeyUsageStatusEnum.EndUserNonRepudationBitNotSet, BasicConstraintsStatusEnum.OK)]
        [InlineData("eebad.pem", true, KeyUsageStatusEnum.CAcRLSignBitNotSet, BasicConstraintsStatusEnum.ForCACAFlagNotSet)]
        public void KeyUsageAndBasicConstraintsOfEndEntityAndCa(string file, bool ofIssuer, KeyUsageStatusEnum keyUsage, BasicConstraintsStatusEnum basicConstraints)
        {
            AbstractCertificateVerification verified = Verified(file);
            // For eebad.pem the faults sit in the issuing CA, so that row checks the issuer's
            // statuses instead of the end entity's.
            if (ofIssuer)
                verified = verified.VerifiedIssuer;
            Assert.Equal(keyUsage, verified.KeyUsageStatus);
            Assert.Equal(basicConstraints, verified.BasicConstraintsStatus);
            // Errors must be empty exactly when both statuses are OK. For example, eeku.pem must
            // report one or more errors.
            Assert.Equal(keyUsage == KeyUsageStatusEnum.OK && basicConstraints == BasicConstraintsStatusEnum.OK, verified.Errors.Length == 0);
        }

        [Fact]
        public void PathLengthOfTheRootLimitsTheCasBelow()
        {
            // In the eepl.pem chain the CA below the root breaks the root's path length. The CA
            // reports NotOk, and the root reports that its limit is below the CA count.
            VerifiedCertificate sub = Verified("eepl.pem").VerifiedIssuer;
            Assert.Equal(PathLengthStatusEnum.NotOk, sub.PathLengthStatus);
            Assert.Equal(BasicConstraintsStatusEnum.CAPathLengthLessThanCACount, sub.VerifiedIssuer.BasicConstraintsStatus);
            // The regular chain of ee.pem serves as the passing case.
            Assert.Equal(PathLengthStatusEnum.Ok, Verified("ee.pem").VerifiedIssuer.PathLengthStatus);
        }

        [Theory]
        [InlineData("ee.pem", AuthenticationStatusEnum.OCSPResponseResultGood)]
        [InlineData("revoked.pem", AuthenticationStatusEnum.OCSPResponseResultRevoked)]
        [InlineData("unknown.pem", AuthenticationStatusEnum.OCSPResponseResultUnknown)]
        [InlineData("foreign.pem", AuthenticationStatusEnum.OCSPResponseInvalid)]
        public void OcspAnswerDecidesTheAuthentication(string file, AuthenticationStatusEnum status)
        {
            // foreign.pem's answer is signed in a way the verifier does not accept, so the result
            // is Invalid rather than one of the three certificate states.
            Assert.Equal(status, Verified(file).AuthenticationStatus);
        }

        [Fact]
        public void OcspAsksTheResponder()
        {
            string output;
            // With sub.pem as issuer the responder reports the revocation, with time and reason. A
            // revoked certificate gives exit code 1.
            Assert.Equal(1, Run(out output, "ocsp", data["revoked.pem"], data["sub.pem"]));
            Assert.Contains("answer:        OcspResponseValid", output);
            Assert.Contains("certificate:   OcspCertRevoked", output);
            Assert.Contains("revoked:       2014-06-01 13:00:00 UTC, KeyCompromise", output);
            // With the wrong issuer, root.pem, the certificate is not found and the status is
            // unknown, again exit code 1.
            Assert.Equal(1, Run(out output, "ocsp", data["ee.pem"], data["root.pem"]));
            Assert.Contains("certificate:   OcspCertStatusUnknow", output);
        }

        [Theory]
        [InlineData("ee.pem", 0, "holder match:  OK")]
        [InlineData("revoked.pem", 1, "holder match:  MisMatch")]
        public void AttrCertChecksIssuerAndHolder(string holder, int result, string match)
        {
            string output;
            // The attribute certificate is checked against a holder. Only ee.pem matches, and the
            // mismatch with revoked.pem gives exit code 1.
            Assert.Equal(result, Run(out output, "attr-cert", data["ac.der"], data[holder]));
            Assert.Contains("holder:        Land: DE; Organisation: Verify; Name (CN): Verify Sub CA, serial 4097 (1001)", output);
            Assert.Contains("Nur für Rechnungen bis 1000 EUR", output);
            Assert.Contains(match, output);
            Assert.Contains("Attributzertifikat: " + (result == 0 ? "OK; hash OK" : "YetToBeVerified; hash OK"), output);
        }

        [Theory]
        [InlineData("ee.pem", "chain:         Verify Sub CA <- Verify Root CA")]
        [InlineData("root.pem", "trusted root:  yes")]
        [InlineData("sub.pem", "trusted CA:    yes")]
        [InlineData("responder.pem", "trusted root:  no")]
        public void TrustUsesTheSignedLists(string file, string expected)
        {
            string output;
            // trust reports and exits 0 whether or not the certificate is trusted, as the
            // responder.pem row shows.
            Assert.Equal(0, Run(out output, "trust", data[file]));
            Assert.Contains(expected, output);
        }

        [Fact]
        public void IsTrustedRootLoadsTheListsWhenItIsTheFirstStoreCall()
        {
            // Clearing the cached roots and the timestamps puts the store back in its first-call
            // state, so IsTrustedRoot itself has to load the lists.
            typeof(CertificateStore).GetField("s_RootCertificates", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            VerifyData.ReloadStore();
            Assert.True(CertificateStore.IsTrustedRoot(new Certificate(data["root.pem"]), true));
        }

        [Fact]
        public void SignedVerifyAnswersFalseForAnotherKey()
        {
            var ee = new Certificate(data["ee.pem"]);
            // ee.pem is signed by sub.pem's key, so checking it against root.pem must return false
            // rather than throw.
            Assert.True(ee.Verify(new Certificate(data["sub.pem"])));
            Assert.False(ee.Verify(new Certificate(data["root.pem"])));
        }

        [Fact]
        public void LoadCopiesAnUncheckedResult()
        {
            var certificate = new Certificate(data["ee.pem"]);
            var result = new VerifyCertificateResult(certificate);
            // Loading from a fresh result must leave both checked flags false rather than set
            // them.
            result.Load(new VerifyCertificateResult(certificate));
            Assert.False(result.ValidityPeriodChecked);
            Assert.False(result.CertificateHashChecked);
        }

        [Fact]
        public void CreateCertWritesCertificateAndPkcs12()
        {
            string output;
            // The arguments are surname, given name, PKCS#12 password and output folder.
            Assert.Equal(0, Run(out output, "create-cert", "Muster", "Erika", "geheim", data.Dir));
            Assert.Contains("subject:       Name (CN): Muster Erika; Organisation: ERP-Kunde; Land: DE", output);
            Assert.Contains("self-signed:   yes", output);
            var store = new Org.BouncyCastle.Pkcs.Pkcs12Store(new MemoryStream(File.ReadAllBytes(data["Muster.p12"])), "geheim".ToCharArray());
            // Single throws unless the store holds exactly one key entry.
            string alias = store.Aliases.Cast<string>().Single(store.IsKeyEntry);
            // The certificate inside the PKCS#12 file must be byte-for-byte the one written to
            // Muster.cer.
            Assert.Equal(File.ReadAllBytes(data["Muster.cer"]), store.GetCertificate(alias).Certificate.GetEncoded());
            // An output folder that does not exist makes the command exit with 1.
            Assert.Equal(1, Run(out output, "create-cert", "Muster", "Erika", "geheim", data["missing"]));
        }

        [Fact]
        public void HashUsesTheConfiguredOrNamedAlgorithm()
        {
            byte[] content = File.ReadAllBytes(data["data.txt"]);
            string output;
            Assert.Equal(0, Run(out output, "hash", data["data.txt"]));
            Assert.Contains("configured:    Sha256 (2.16.840.1.101.3.4.2.1)", output);
            Assert.Contains("hash:          " + XiBinary.ToHexString(new SHA256Managed().ComputeHash(content)), output);
            // The SHA-1 OID is given explicitly here, so the output is compared with a SHA1Managed
            // hash of the same bytes.
            Assert.Equal(0, Run(out output, "hash", "1.3.14.3.2.26", data["data.txt"]));
            Assert.Contains("hash:          " + XiBinary.ToHexString(new SHA1Managed().ComputeHash(content)), output);
            Assert.Contains("XiVerifier:    same", output);
            // md5 is not supported, so the command exits with 1 and prints the exception.
            Assert.Equal(1, Run(out output, "hash", "md5", data["data.txt"]));
            Assert.Contains("AlgorithmTypeException: Wird nicht unterstützt.", output);
        }
    }
}
