/*
 * Integration tests that run Security.exe in separate processes against a local HTTP router server
 * started by ServicesFixture. The fixture makes keys with openssl and imports two client keys with
 * certmgr into a store under its own home folder. It starts Servers.Server on a free loopback
 * port, and the server knows only the id "c1". The tests check each command's output and exit
 * code. They also read the server's LastRequest and Requests counter, so the Services collection
 * keeps them from running side by side.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using AlleLio.Cryptography;
using AlleLio.Cryptography.X509;
using AlleLio.Processing;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The stand-in router and Tix server (stubs/Servers) on 127.0.0.1 in this process, a home of its own for the
    /// program runs with client "c1"'s key and a second key "other" in its Mono store (certmgr, as the README says),
    /// and the service's own key. The clients run in their own processes (Security.exe).
    /// </summary>
    public class ServicesFixture : TestFolder
    {
        public readonly Servers.Server Server;
        public readonly string Url;
        /// <summary>
        /// Client and Other have keys in the program's store. Service exists only as certificate
        /// files, and its key is held by the server.
        /// </summary>
        public readonly Certificate Client, Other, Service;

        public ServicesFixture() : base("tix")
        {
            // The home folder must exist before certmgr is run against it.
            Directory.CreateDirectory(Path.Combine(Dir, "home"));
            Client = StoredKey("client", "Tix Client");
            Other = StoredKey("other", "Other Client");
            // The service key goes into no store; only the server loads it, from service.p12.
            MakeKey("service", "Signing Service");
            Service = new Certificate(this["service.cer"]);
            int port = FreePort();
            Url = "http://127.0.0.1:" + port + "/";
            // The server maps only "c1", to Client's certificate. So id "c2" gets the
            // no-certificate fault, and a request signed under c1 with Other's key fails
            // verification.
            Server = new Servers.Server(port, new Dictionary<string, Certificate> { { "c1", Client } },
                new X509Certificate2(this["service.p12"], "geheim", X509KeyStorageFlags.Exportable));
            Server.Start();
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a port. The listener is stopped so the port is free
            // again, and the router test also uses this to get a port with nothing listening.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        void MakeKey(string name, string cn)
        {
            // The subject is quoted so it stays one argument to openssl.
            MakeCertificate(name, "\"/O=Test/CN=" + cn + "\"");
            Run(0, "openssl", "x509 -in " + name + ".pem -outform DER -out " + name + ".cer");
            Pkcs12(name);
        }

        /// <summary>Key and certificate into the program's store, CurrentUser\My.</summary>
        Certificate StoredKey(string name, string cn)
        {
            MakeKey(name, cn);
            // Both certmgr runs are given the fixture's home, so the certificate and its key go
            // into that home's CurrentUser\My store.
            Run(0, "certmgr", "-add -c My " + name + ".cer", this["home"]);
            Run(0, "certmgr", "-importKey -c -p geheim My " + name + ".p12", this["home"]);
            return new Certificate(this[name + ".cer"]);
        }

        /// <summary>Security.exe COMMAND ARGS... in its own process, with the fixture's home.</summary>
        public string Security(int exitCode, params string[] args)
        {
            // Every command runs with the fixture folder and its home, so file names in arguments
            // resolve there and the client keys are found.
            return TestSupport.Spawn(exitCode, Dir, this["home"], args);
        }

        public override void Dispose()
        {
            // The server is stopped before the base class disposes the folder.
            Server.Stop();
            base.Dispose();
        }
    }

    /// <summary>One stand-in for the Processing and Tix tests; they count its requests, so they run one after the other.</summary>
    [CollectionDefinition("Services")]
    public class ServicesCollection : ICollectionFixture<ServicesFixture>
    {
    }

    /// <summary>`request`, `send-invoice`, `actions` and `remote-sign` against the stand-in router and the rules they rest on.</summary>
    [Collection("Services")]
    public class ProcessingTests
    {
        readonly ServicesFixture f;

        public ProcessingTests(ServicesFixture fixture)
        {
            f = fixture;
            // xUnit creates the test class anew for every test, so empty.xml is rewritten before
            // each one.
            File.WriteAllText(f["empty.xml"], "");
        }

        [Fact]
        public void RequestGoesSimpleOrAuthenticatedToTheRouter()
        {
            // The server does not know "Test" and answers with a SoapException, which gives exit
            // code 1.
            Assert.Contains("SoapException: System.NotSupportedException: Unbekannte Aktion: Test", f.Security(1, "request", f.Url, "Test", f["empty.xml"]));
            // A non-http URL sends nothing and still exits with 0.
            Assert.Contains("(no answer: the URL does not start with http)", f.Security(0, "request", "ftp://127.0.0.1/", "Test", f["empty.xml"]));
            // A freshly freed port has no listener, so the connection is refused.
            Assert.Contains("error: WebException: Error: ConnectFailure (Connection refused)",
                f.Security(1, "request", "http://127.0.0.1:" + ServicesFixture.FreePort() + "/", "Test", f["empty.xml"]));
            Assert.Contains("<ActionNameList", f.Security(0, "request", f.Url, "AlleLio_GetActionList", f["empty.xml"], "--auth", "c1", f["client.pem"]));
            Assert.Contains("<ActionNameList", f.Security(0, "request", f.Url, "AlleLio_GetActionList", f["empty.xml"], "--auth", "c1", f["client.pem"], "--begin"));
            // The server has no certificate for "c2".
            Assert.Contains("XmlStructException: Zur ID 'c2' ist kein Zertifikat hinterlegt.", f.Security(1, "request", f.Url, "AlleLio_GetActionList", f["empty.xml"], "--auth", "c2", f["client.pem"]));
        }

        [Fact]
        public void SendInvoiceGivesTheInvoiceBackOrAJob()
        {
            // The email names r.pdf and r.xml as attachments. The PDF is written next to it below.
            File.WriteAllText(f["email.xml"], "<Email xmlns=\"http://schemas.allelio.com/Invoice\"><Header><Attachments><PdfName>r.pdf</PdfName>"
                + "<XmlName>r.xml</XmlName></Attachments></Header><ContentType>text/plain</ContentType><Body>Anbei die Rechnung.</Body></Email>");
            File.WriteAllText(f["invoice.xml"], "<?xml version=\"1.0\"?>\r\n<Invoice><Total>119.00</Total></Invoice>");
            File.WriteAllText(f["r.pdf"], "%PDF-1.4\n%%EOF\n");
            string[] files = { f["email.xml"], f["invoice.xml"], f["r.pdf"], f["client.cer"], f["service.cer"], "Report" };
            string answer = f.Security(0, new[] { "send-invoice", f.Url }.Concat(files).ToArray());
            // The answer embeds the sent invoice XML escaped, so the total appears with
            // entity-encoded tags.
            Assert.Contains("<ResponseContent>Rechnung angenommen: Nachricht application/pkcs7-mime", answer);
            Assert.Contains("&lt;Total&gt;119.00&lt;/Total&gt;", answer);
            // With --begin the output is just a 36-character id and a newline.
            Assert.Matches("^[0-9a-f-]{36}\n$", f.Security(0, new[] { "send-invoice", f.Url }.Concat(files).Concat(new[] { "--begin" }).ToArray()));
            Assert.Matches("^batch [0-9a-f-]{36}: job [0-9a-f-]{36}\n$",
                f.Security(0, new[] { "send-invoice", f.Url }.Concat(files).Concat(new[] { "--auth", "c1", f["client.pem"], "--batch" }).ToArray()));
            // A missing email file ends with exit code 1, yet the output still contains a
            // SendInvoiceResponse element.
            Assert.Contains("<SendInvoiceResponse", f.Security(1, "send-invoice", f.Url, f["missing.xml"], f["invoice.xml"], f["r.pdf"], "", "", "All"));
        }

        [Fact]
        public void ActionsAreSetListedReadAndRemoved()
        {
            // The Step element lies in a foreign namespace and must come back from "get" with its
            // xmlns kept.
            File.WriteAllText(f["action.xml"], "<Action xmlns=\"http://schemas.allelio.com/Action\"><Name>Versand</Name><Step xmlns=\"urn:test\">1</Step></Action>");
            string[] login = { "actions", f.Url, "c1", f["client.pem"] };
            Assert.Contains("set Versand", f.Security(0, login.Concat(new[] { "set", f["action.xml"] }).ToArray()));
            // Exactly "Versand" and a newline shows that the just-set action is the only one
            // listed.
            Assert.Equal("Versand\n", f.Security(0, login.Concat(new[] { "list" }).ToArray()));
            Assert.Contains("<Step xmlns=\"urn:test\">1</Step></Action>", f.Security(0, login.Concat(new[] { "get", "Versand" }).ToArray()));
            f.Security(0, login.Concat(new[] { "remove", "Versand" }).ToArray());
            Assert.Contains("no action Versand", f.Security(1, login.Concat(new[] { "get", "Versand" }).ToArray()));
        }

        [Fact]
        public void RemoteSignatureVerifiesWithOpenssl()
        {
            File.WriteAllText(f["doc.txt"], "Vertrag 4711");
            string output = f.Security(0, "remote-sign", f.Url, f["doc.txt"], f["service.pem"], "binary");
            // The signature is taken as the Base64 text after the last ": " in the output.
            File.WriteAllBytes(f["doc.p7s"], Convert.FromBase64String(output.Substring(output.LastIndexOf(": ") + 2).Trim()));
            // openssl checks the detached binary CMS signature over doc.txt, with service.pem as
            // the trust anchor.
            f.Run(0, "openssl", "cms -verify -binary -inform DER -in doc.p7s -content doc.txt -CAfile service.pem -purpose any -out /dev/null");
            // The signing service holds no key for the client's certificate, so it answers with a
            // fault and exit code 1.
            Assert.Contains("fault: Zum angegebenen Zertifikat hat der Signaturdienst keinen Schl", f.Security(1, "remote-sign", f.Url, f["doc.txt"], f["client.pem"], "binary"));
        }

        [Fact]
        public void SimpleRequestCarriesActionBatchAndRequestWithoutXmlHeader()
        {
            File.WriteAllText(f["a.xml"], "<?xml version=\"1.0\"?>\r\n<a>x\r\ny</a>");
            f.Security(1, "request", f.Url, "Test", f["a.xml"]);
            SimpleRequest sent = SimpleRequest.Create(f.Server.LastRequest);
            // The XML declaration is dropped and CRLF becomes LF. The line break after the
            // declaration survives as a leading "\n". Batch stays null without --batch.
            Assert.Equal(new[] { "Test", null, "\n<a>x\ny</a>" }, new[] { sent.Action, sent.Batch, sent.Request });

            File.WriteAllText(f["email.xml"], "<Email xmlns=\"http://schemas.allelio.com/Invoice\"><Header /></Email>");
            string output = f.Security(0, "send-invoice", f.Url, f["email.xml"], "", "", "", "", "All", "--batch");
            // The output starts with "batch " (6 characters) followed by a 36-character id. That
            // id must be the Batch field the server received.
            Assert.Equal(output.Substring(6, 36), SimpleRequest.Create(f.Server.LastRequest).Batch);
        }

        /// <summary>Both authenticated filters sign the text from "&lt;SignedRequest" up to "&lt;Signature", no character less.</summary>
        [Theory]
        [InlineData("--auth")]
        [InlineData("--begin")]
        public void AuthenticatedRequestSignsFromSignedRequestToSignature(string option)
        {
            File.WriteAllText(f["empty.xml"], "");
            Assert.StartsWith("<ActionNameList", f.Security(0, "request", f.Url, "AlleLio_GetActionList", f["empty.xml"], "--auth", "c1", f["client.pem"], option));
            string text = f.Server.LastRequest;
            AuthenticatedRequest request = AuthenticatedRequest.Create(text);
            Assert.Equal(new[] { "c1", "AlleLio_GetActionList" }, new[] { request.SignedRequest.Id, request.SignedRequest.Action });
            // The signed span runs from the first "<SignedRequest" to the last "<Signature".
            int start = text.IndexOf("<SignedRequest"), end = text.LastIndexOf("<Signature");
            Assert.True(SignatureOver(text.Substring(start, end - start), request.Signature).Verify(f.Client));
            // One character fewer must fail, so the signature covers the span exactly, with no
            // trimming.
            Assert.False(SignatureOver(text.Substring(start, end - start - 1), request.Signature).Verify(f.Client));
        }

        /// <summary>
        /// Wraps raw text and signature bytes in a Signed, so Verify can check them against a
        /// certificate.
        /// </summary>
        static Signed SignatureOver(string text, byte[] signature)
        {
            var signed = new Signed();
            signed.ToBeSigned = new AsnOctetString(Encoding.UTF8.GetBytes(text));
            signed.EncryptedHash = new AsnBitString(signature);
            return signed;
        }

        /// <summary>A SignatureException answer is sent twice more; any other answer ends the request at once.</summary>
        [Theory]
        [InlineData("c1", "other.pem", 3, "Die Signatur des Auftrags ist ungültig.")]
        [InlineData("c2", "client.pem", 1, "Zur ID 'c2' ist kein Zertifikat hinterlegt.")]
        public void OnlyASignatureFaultIsRetried(string id, string certificate, int attempts, string message)
        {
            File.WriteAllText(f["empty.xml"], "");
            int before = f.Server.Requests;
            // Signing under c1 with other.pem gives an invalid signature, which is retried for 3
            // requests in all. The unknown id c2 stops after 1 request.
            Assert.Contains("error: XmlStructException: " + message, f.Security(1, "request", f.Url, "AlleLio_GetActionList", f["empty.xml"], "--auth", id, f[certificate]));
            Assert.Equal(attempts, f.Server.Requests - before);
        }

        [Fact]
        public void TimeoutEndsEachAttemptOfTheAuthenticatedRequest()
        {
            // a router that takes connections and never answers
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            var sockets = new List<Socket>();
            // The thread keeps accepting until Stop makes AcceptSocket throw SocketException.
            // Being a background thread, it cannot keep the test process alive.
            var accept = new Thread(() =>
            {
                try
                {
                    while (true)
                        lock (sockets)
                            sockets.Add(silent.AcceptSocket());
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true };
            accept.Start();
            File.WriteAllText(f["empty.xml"], "");
            try
            {
                // With --timeout 300, each attempt must end in a WebException timeout instead of
                // hanging.
                Assert.Contains("error: WebException: The operation has timed out", f.Security(1, "request", "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/",
                    "AlleLio_GetActionList", f["empty.xml"], "--auth", "c1", f["client.pem"], "--timeout", "300"));
            }
            finally
            {
                silent.Stop();
                // Accepted sockets are closed under the same lock the accept thread uses.
                lock (sockets)
                    sockets.ForEach(s => s.Close());
            }
            // Three accepted connections show that a timed-out attempt is tried three times in
            // all.
            Assert.Equal(3, sockets.Count);
        }
    }
}
