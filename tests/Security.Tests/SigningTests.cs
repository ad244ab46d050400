/*
 * Runs the security command-line program as a separate process per command and checks its exit
 * code and output, with openssl and Mono's certmgr used to build inputs and to verify what it
 * writes; the MIME, quoted-printable, encoded-word and date helpers are called directly.
 * SigningData is created once for the class and fills its folder with the mail, a data file and
 * openssl-made certificates, keys and PKCS#12 files. xUnit builds a new SigningTests for every
 * test, so each test gets an empty home directory and the program's stores never carry over from
 * one test to the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using AlleLio;
using AlleLio.Cryptography;
using AlleLio.Mail.Smime;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// A self-signed signer and a chain root - CA1 - CA2 - leaf, with their PKCS#12 files (3DES, as Mono needs), and a MIME
    /// message, made once with openssl.
    /// </summary>
    public class SigningData : TestFolder
    {
        /// <summary>
        /// Three parts, one per transfer encoding, plus an encoded-word Subject and a +0100 Date,
        /// which the mime test expects back decoded. It is pure ASCII with CRLF line ends, because
        /// the encryption test reads the decrypted file as ASCII and compares it with this string
        /// exactly. The 8 base64 characters without padding give 6 bytes, and the last part,
        /// a+b~c\d, is 7 bytes; both counts appear in the mime output.
        /// </summary>
        public const string Mail = "From: \"Max Muster\" <max@example.org>\r\nTo: erika@example.org\r\n"
            + "Subject: =?utf-8?Q?Gr=C3=BC=C3=9Fe_aus_K=C3=B6ln?=\r\nDate: Tue, 3 Mar 2015 14:05:09 +0100\r\n"
            + "MIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"XYZ\"\r\n\r\n"
            + "--XYZ\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: quoted-printable\r\n\r\n"
            + "Viele Gr=C3=BC=C3=9Fe und ein langer Satz, der =\r\nweich umbrochen wurde.\r\n"
            + "--XYZ\r\nContent-Type: application/octet-stream; name=\"a.bin\"\r\nContent-Transfer-Encoding: base64\r\n\r\nAAECAwQF\r\n"
            + "--XYZ\r\nContent-Type: text/plain\r\nContent-Transfer-Encoding: 7bit\r\n\r\na+b~c\\d\r\n--XYZ--\r\n";

        public SigningData() : base("signing")
        {
            // Files are reached through the fixture's indexer, which gives their path in the
            // fixture's folder; the openssl calls below use bare names for the same files.
            File.WriteAllText(this["mail.eml"], Mail);
            File.WriteAllText(this["data.txt"], "Rechnung 4711");
            // keyEncipherment lets the same certificate serve as recipient in the smime-encrypt
            // test, which decrypts with signer.key.
            MakeCertificate("signer", "/C=DE/O=Test/CN=Signing-Test", "-addext keyUsage=critical,digitalSignature,nonRepudiation,keyEncipherment");
            // A DER copy, so a lookup in DER form can find the certificate imported as PEM.
            Run(0, "openssl", "x509 -in signer.pem -outform DER -out signer.der");
            // signer.p12 is the file that certmgr and install-p12 read.
            Pkcs12("signer");
            // Section ca gives the two intermediates CA rights and certificate signing; section ee
            // limits the leaf to signatures. The MakeCertificate calls below pick one with
            // -extensions.
            File.WriteAllText(this["chain.ext"], "[ca]\nbasicConstraints=critical,CA:TRUE\nkeyUsage=critical,keyCertSign,cRLSign\n"
                + "[ee]\nbasicConstraints=critical,CA:FALSE\nkeyUsage=critical,digitalSignature,nonRepudiation\n");
            // The root has no issuer argument and gets its CA extensions through -addext; each
            // later call names the certificate made just before it as issuer, so these four calls
            // must keep their order.
            MakeCertificate("root", "/O=Test/CN=Signing-Root", "-addext basicConstraints=critical,CA:TRUE -addext keyUsage=critical,keyCertSign,cRLSign");
            MakeCertificate("ca1", "/O=Test/CN=Signing-ca1", "-set_serial 11 -extfile chain.ext -extensions ca", "root");
            MakeCertificate("ca2", "/O=Test/CN=Signing-ca2", "-set_serial 12 -extfile chain.ext -extensions ca", "ca1");
            MakeCertificate("leaf", "/O=Test/CN=Signing-leaf", "-set_serial 13 -extfile chain.ext -extensions ee", "ca2");
            // Only the leaf needs a key the program can sign with; the CAs are used as
            // certificates only.
            Pkcs12("leaf");
        }
    }

    /// <summary>Signing with a stored key, S/MIME, the signer store and the mail rules they rest on.</summary>
    public class SigningTests : IClassFixture<SigningData>, IDisposable
    {
        readonly SigningData data;
        /// <summary>Home of the program runs of one test: its own certificate store and signer store.</summary>
        readonly string home = Path.Combine(Path.GetTempPath(), "signing-home-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Runs before every test together with the home initializer, so each test starts with a
        /// new, empty home.
        /// </summary>
        public SigningTests(SigningData data)
        {
            this.data = data;
            Directory.CreateDirectory(home);
        }

        public void Dispose()
        {
            // Recursive, since the program and certmgr leave store folders and files under home.
            Directory.Delete(home, true);
        }

        /// <summary>Security.exe COMMAND ARGS... in its own process, as a user with the test's home; checks the exit code.</summary>
        string Security(int exitCode, params string[] args)
        {
            // Returns the program's output, which the tests search with Assert.Contains.
            return TestSupport.Spawn(exitCode, data.Dir, home, args);
        }

        /// <summary>The key as Mono keeps it (certmgr), the certificate through the product's store import.</summary>
        void InstallSignerKey()
        {
            // certmgr gets the same home as the program, so the key it stores is the one the
            // program later finds; without this step the store holds the certificate alone, as the
            // no-private-key test shows.
            data.Run(0, "certmgr", "-importKey -c -p geheim My signer.p12", home);
            Security(0, "store", "import", data["signer.pem"]);
        }

        [Fact]
        public void StoreImportFindRemove()
        {
            // The home is new, so find fails with exit code 1 before the import.
            Security(1, "store", "find", data["signer.pem"]);
            Security(0, "store", "import", data["signer.pem"]);
            // Found through its DER file after a PEM import, so the lookup does not depend on the
            // file's encoding. The subject prints in reverse order of the openssl
            // /C=DE/O=Test/CN=... string.
            Assert.Contains("found: CN=Signing-Test, O=Test, C=DE (without private key)", Security(0, "store", "find", data["signer.der"]));
            Security(0, "store", "remove", data["signer.pem"]);
            Security(1, "store", "find", data["signer.pem"]);
        }

        [Fact]
        public void InstallP12KeepsOnlyTheCertificateOnMono()
        {
            // Exit code 0 even though, under Mono, only the certificate is stored; the key arrives
            // with the certmgr call after it.
            Security(0, "install-p12", data["signer.p12"], "geheim");
            Assert.Contains("(without private key)", Security(0, "store", "find", data["signer.pem"]));
            data.Run(0, "certmgr", "-importKey -c -p geheim My signer.p12", home);
            Assert.Contains("(with private key)", Security(0, "store", "find", data["signer.pem"]));
            // A wrong password ends with exit code 1 and the program's message that the private
            // key could not be installed.
            Assert.Contains("Der private Schlüssel des Zertifikats konnte nicht installiert werden.", Security(1, "install-p12", data["signer.p12"], "falsch"));
        }

        [Fact]
        public void SignVerifiesWithOpenssl()
        {
            InstallSignerKey();
            string signature = Path.Combine(home, "data.p7s");
            Assert.Contains("digest: 2.16.840.1.101.3.4.2.1", Security(0, "sign", data["data.txt"], data["signer.pem"], signature));
            // openssl checks the detached DER signature against data.txt byte for byte (-binary)
            // with signer.pem as the only trusted certificate; -purpose any turns off its check of
            // what the certificate may be used for.
            data.Run(0, "openssl", "cms -verify -binary -inform DER -in " + signature + " -content data.txt -CAfile signer.pem -purpose any -out /dev/null");
        }

        [Fact]
        public void SignWithoutPrivateKeyGivesTheCodesError()
        {
            // Certificate without its key: sign must stop with exit code 1 and name the missing
            // key of Signing-Test.
            Security(0, "store", "import", data["signer.pem"]);
            Assert.Contains("NoPrivateKeyException: Sie sind nicht im Besitz des privaten Schlüssels von Signing-Test.",
                Security(1, "sign", data["data.txt"], data["signer.pem"], Path.Combine(home, "data.p7s")));
        }

        [Fact]
        public void MimeShowsHeadersPartsAndContents()
        {
            string output = Security(0, "mime", data["mail.eml"]);
            Assert.Contains("Subject: Grüße aus Köln", output);
            // The Date 14:05:09 +0100 is shown as 13:05:09 UTC.
            Assert.Contains("= 2015-03-03 13:05:09 UTC", output);
            Assert.Contains("multipart/mixed; 3 parts", output);
            // The soft break "=\r\n" is removed and the UTF-8 bytes =C3=BC and =C3=9F decode to ü
            // and ß, so the sentence comes back on one line.
            Assert.Contains("| Viele Grüße und ein langer Satz, der weich umbrochen wurde.", output);
            Assert.Contains("application/octet-stream; name=a.bin; base64; 6 bytes", output);
            // 7bit is ASCII: '+', '~' and '\' stay as they are
            Assert.Contains("text/plain; 7bit; 7 bytes", output);
            Assert.Contains("| a+b~c\\d", output);
        }

        [Fact]
        public void SmimeSignVerifiesWithOpenssl()
        {
            InstallSignerKey();
            string signed = Path.Combine(home, "signed.eml");
            // The output names the multipart/signed type with micalg=sha-256.
            Assert.Contains("multipart/signed; micalg=sha-256", Security(0, "smime-sign", data["mail.eml"], data["signer.pem"], signed));
            // openssl smime -verify writes the signed content to its output, so the original
            // top-level header of the mail must appear in it.
            string output = data.Run(0, "openssl", "smime -verify -in " + signed + " -CAfile signer.pem -purpose any");
            Assert.Contains("Content-Type: multipart/mixed; boundary=\"XYZ\"", output);
        }

        [Fact]
        public void SmimeEncryptDecryptsWithOpenssl()
        {
            string encrypted = Path.Combine(home, "mail.p7m");
            // Encryption needs only the recipient's certificate, so no key is installed in home
            // first.
            Assert.Contains("(application/pkcs7-mime)", Security(0, "smime-encrypt", data["mail.eml"], data["signer.pem"], encrypted));
            string decrypted = Path.Combine(home, "mail.dec");
            data.Run(0, "openssl", "smime -decrypt -in " + encrypted + " -recip signer.pem -inkey signer.key -out " + decrypted);
            // Decrypting gives back the mail byte for byte, read as ASCII like the constant.
            Assert.Equal(SigningData.Mail, File.ReadAllText(decrypted, Encoding.ASCII));
        }

        [Fact]
        public void SignerStoreKeepsCertificatesAndTixAcrossRuns()
        {
            // The certificate's subject is shown field by field, with one certificate now
            // authorised.
            Assert.Contains("added: Land: DE; Organisation: Test; Name (CN): Signing-Test (1 authorised)", Security(0, "signer-store", "add", data["signer.pem"]));
            Security(0, "signer-store", "tix");
            // Each tix run is a separate process, so the count of 2 after two runs, shown again by
            // list, is kept in home between runs.
            Assert.Contains("tix: 2", Security(0, "signer-store", "tix"));
            string output = Security(0, "signer-store", "list");
            Assert.Contains("authorised: Land: DE; Organisation: Test; Name (CN): Signing-Test", output);
            Assert.Contains("tix: 2", output);
            // After removal, list shows no authorised certificate.
            Security(0, "signer-store", "remove", data["signer.pem"]);
            Assert.DoesNotContain("authorised:", Security(0, "signer-store", "list"));
        }

        /// <summary>
        /// The trust lists of the store's data path (signed with the test master key of the verification tests) hold root, CA1
        /// and CA2: the signature carries the issuers nearest first, then the signer, and not the root.
        /// </summary>
        [Fact]
        public void SignatureCarriesTheChainNearestIssuerFirst()
        {
            // Security.exe runs with MONO_IOMAP: it reads the lists at "/"
            using (var lists = new StoreLists(AppManager.GetCustomAllUsersApplicationDataPath("AlleLio", "Certificates") + "/"))
            {
                // root.pem goes into the roots list, the two intermediates into the CA list; the
                // leaf is in neither.
                lists.Write(data, "xiroots.xic", "root.pem");
                lists.Write(data, "xicas.xic", "ca1.pem", "ca2.pem");
                // The leaf's key and certificate are installed the same way InstallSignerKey
                // installs the signer's.
                data.Run(0, "certmgr", "-importKey -c -p geheim My leaf.p12", home);
                Security(0, "store", "import", data["leaf.pem"]);
                string signature = Path.Combine(home, "data.p7s");
                Security(0, "sign", data["data.txt"], data["leaf.pem"], signature);
                // Signature reads the DER signature; its Certificates are compared by common name
                // in the order they are stored.
                Assert.Equal(new[] { "Signing-ca2", "Signing-ca1", "Signing-leaf" },
                    new Signature(File.ReadAllBytes(signature)).Certificates.Select(c => c.SubjectName.CommonNameString).ToArray());
                // Only root.pem is trusted here, so the check passes only if the embedded ca2 and
                // ca1 complete the path to it.
                data.Run(0, "openssl", "cms -verify -binary -inform DER -in " + signature + " -content data.txt -CAfile root.pem -purpose any -out /dev/null");
            }
        }

        /// <summary>No trust list holds the chain: CA1 and CA2 are in the CA store, the root in the Root (Trust) store.</summary>
        [Fact]
        public void SignTakesTheChainFromTheSystemStores()
        {
            data.Run(0, "certmgr", "-importKey -c -p geheim My leaf.p12", home);
            Security(0, "store", "import", data["leaf.pem"]);
            // certmgr adds certificates from DER files, so the three PEM files are converted to
            // .cer first.
            foreach (string name in new[] { "ca1", "ca2", "root" })
                data.Run(0, "openssl", "x509 -in " + name + ".pem -outform DER -out " + name + ".cer");
            // Intermediates go to the CA store and the root to Trust, all under this test's home;
            // no trust list is written.
            data.Run(0, "certmgr", "-add -c CA ca1.cer", home);
            data.Run(0, "certmgr", "-add -c CA ca2.cer", home);
            data.Run(0, "certmgr", "-add -c Trust root.cer", home);
            string signature = Path.Combine(home, "data.p7s");
            Security(0, "sign", data["data.txt"], data["leaf.pem"], signature);
            // Passes only if the program took ca1 and ca2 from the stores and embedded them, as
            // root.pem is the only anchor given to openssl.
            data.Run(0, "openssl", "cms -verify -binary -inform DER -in " + signature + " -content data.txt -CAfile root.pem -purpose any -out /dev/null");
        }

        /// <summary>
        /// The 56 row sets a tighter limit for Encode; EncodeFormatted takes no length, so its row
        /// checks its lines against 76.
        /// </summary>
        [Theory]
        [InlineData(76, 300, false)]
        [InlineData(56, 120, false)]
        [InlineData(76, 300, true)]
        public void QuotedPrintableLinesStayWithinTheLimitAndDecodeBack(int lineLength, int count, bool formatted)
        {
            // umlauts (=C3=xx), blanks, '=' and a blank before each hard line break
            var text = new StringBuilder();
            // i % 37 == 36 is tested first, so i = 36, 73, 110 give a blank and a hard break; of
            // the rest, multiples of 5 give ä, multiples of 7 give "= ", others x. i = 35 is a
            // multiple of both 5 and 7 and gives ä.
            for (int i = 0; i < count; i++)
                text.Append(i % 37 == 36 ? " \r\n" : i % 5 == 0 ? "ä" : i % 7 == 0 ? "= " : "x");
            byte[] bytes = Encoding.UTF8.GetBytes(text.ToString());
            string encoded = formatted ? QuotedPrintable.EncodeFormatted(bytes) : QuotedPrintable.Encode(bytes, lineLength);
            string[] lines = encoded.Split(new[] { "\r\n" }, StringSplitOptions.None);
            foreach (string line in lines)
            {
                // The length includes the trailing "=" of a soft break.
                Assert.True(line.Length <= lineLength, "too long: " + line);
                // A blank at line end could be lost in transport, and the decoder drops such
                // blanks, as the decode test's "a  \r\nb" row shows.
                Assert.False(line.EndsWith(" "), "blank at line end: " + line);
            }
            // the body form keeps line breaks (the blank before them encoded), the raw form encodes them
            Assert.Contains(formatted ? "=20\r\n" : "=20=0D=0A", encoded);
            // an "=XX" split by a soft break would not decode back
            Assert.Equal(bytes, QuotedPrintable.Decode(encoded));
        }

        /// <summary>
        /// Rows: a soft break with CRLF, with a bare LF, and with blanks and a tab after its "=";
        /// blanks before a hard break dropped; hex in either case; an "=" not followed by two hex
        /// digits kept as it is.
        /// </summary>
        [Theory]
        [InlineData("a=\r\nb", "ab")]
        [InlineData("a=\nb", "ab")]
        [InlineData("a= \t\r\nb", "ab")]
        [InlineData("a  \r\nb", "a\r\nb")]
        [InlineData("=3d=3D=e4", "==\u00e4")]
        [InlineData("a=x", "a=x")]
        public void QuotedPrintableDecodesSoftBreaksAndTransportBlanks(string encoded, string decoded)
        {
            // With ISO-8859-1, =e4 is the single byte for ä.
            Assert.Equal(decoded, QuotedPrintable.Decode(encoded, Encoding.GetEncoding("iso-8859-1")));
        }

        /// <summary>
        /// Q words use "_" for a blank and take the encoding letter in either case; B words carry
        /// base64; two B words with nothing between them join into one text; plain text and a word
        /// with an unknown charset come back unchanged.
        /// </summary>
        [Theory]
        [InlineData("=?utf-8?Q?Gr=C3=BC=C3=9Fe_aus_K=C3=B6ln?=", "Grüße aus Köln")]
        [InlineData("=?ISO-8859-1?q?Andr=E9?=", "André")]
        [InlineData("=?utf-8?B?R3LDvMOfZQ==?=", "Grüße")]
        [InlineData("=?utf-8?B?R3LDvA==?==?utf-8?B?w59l?=", "Grüße")]
        [InlineData("Plain subject", "Plain subject")]
        [InlineData("=?unknown-charset?Q?x?=", "=?unknown-charset?Q?x?=")]
        public void EncodedWordsDecode(string word, string text)
        {
            Assert.Equal(text, MimePart.FromEncodedWord(word));
        }

        [Theory]
        [InlineData("quoted-printable")]
        [InlineData("base64")]
        public void LongEncodedSubjectsFoldAndComeBack(string encoding)
        {
            // a one-byte charset: each encoded word is decoded on its own
            string subject = "Rechnung Nr. 4711 über 1.234,56 EUR für Straßenbau = bitte prüfen? Danke_und_Grüße";
            // The subject holds '=', '?', '_' and non-ASCII letters, which must all be encoded to
            // survive the round trip.
            var mail = new MimePart();
            mail.SetSubject(subject, "iso-8859-1", encoding);
            foreach (string line in mail.GetHeaderFieldValue("Subject").Split(new[] { "\r\n" }, StringSplitOptions.None))
                Assert.True(line.Length <= 75, "encoded word too long: " + line);
            // Parsing the whole serialized part must give back the original subject.
            Assert.Equal(subject, new MimePart(mail.MimePartString).Subject);
        }

        /// <summary>
        /// Rows: with a weekday, with a two-digit year read as 2015, with -0500 carrying 23:30 over
        /// midnight to 04:30 the next day, and with +0000.
        /// </summary>
        [Theory]
        [InlineData("Tue, 3 Mar 2015 14:05:09 +0100", "2015-03-03 13:05:09")]
        [InlineData("03 Mar 15 14:05:09 +0100", "2015-03-03 13:05:09")]
        [InlineData("Mon, 09 Feb 2015 23:30:00 -0500", "2015-02-10 04:30:00")]
        [InlineData("9 Feb 2015 08:00:00 +0000", "2015-02-09 08:00:00")]
        public void Rfc822DatesParse(string date, string utc)
        {
            // The static parser and the Date header must agree.
            Assert.Equal(utc, MimePart.FromRfc822Date(date).ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));
            var mail = new MimePart("Date: " + date + "\r\n\r\nx");
            Assert.Equal(utc, mail.Date.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));
        }

        [Fact]
        public void DateHeaderRoundTripsAndOtherTextIsNoDate()
        {
            DateTime time = new DateTime(2015, 3, 3, 13, 5, 9, DateTimeKind.Utc);
            var mail = new MimePart();
            mail.Date = time;
            // Written as GMT, with the day unpadded (3, not 03).
            Assert.Equal("Tue, 3 Mar 2015 13:05:09 GMT", mail.DateString);
            // Reading the header back gives the same instant.
            Assert.Equal(time, new MimePart(mail.MimePartString).Date.ToUniversalTime());
            // xUnit's Assert.Throws demands the exact type, so the parser must throw Exception
            // itself for text that is no date.
            Assert.Throws<Exception>(() => MimePart.FromRfc822Date("gestern"));
            // Through the Date header the same text gives DateTime.MinValue instead of an
            // exception.
            Assert.Equal(DateTime.MinValue, new MimePart("Date: gestern\r\n\r\nx").Date);
        }
    }
}
