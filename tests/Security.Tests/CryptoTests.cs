/*
 * Checks the `cert`, `asn1` and `cms` commands and the ASN.1 classes behind them. CryptoData makes
 * one set of keys, certificates and signatures with openssl, and xUnit shares it with every
 * CryptoTests test as a class fixture. Its indexer turns a file name into a path inside its
 * folder. Command tests call TestSupport's Run, which returns the exit code and passes back
 * standard output and error. The DER tests call TLVNode, AsnInteger, AsnObjectIdentifier and the
 * time classes directly, checking both parsing and re-encoding.
 */
using System;
using System.IO;
using System.Text;
using AlleLio;
using AlleLio.Base;
using AlleLio.Cryptography;
using Xunit;
using static Security.Tests.TestSupport;

namespace Security.Tests
{
    /// <summary>Certificates and CMS signatures made once with openssl for CryptoTests.</summary>
    public class CryptoData : TestFolder
    {
        public CryptoData() : base("crypto")
        {
            // Extensions for the end-entity certificate, which CertReadsDerAndPem checks for:
            // critical non-repudiation key usage, critical non-CA basic constraints, the
            // alternative name, the OCSP URL, the CRL point and the policy OID.
            File.WriteAllText(this["ee.ext"], "keyUsage=critical,nonRepudiation\nbasicConstraints=critical,CA:FALSE\n"
                + "subjectAltName=email:max.muster@example.de\nauthorityInfoAccess=caIssuers;URI:http://127.0.0.1/ca.cer,OCSP;URI:http://127.0.0.1:18888/ocsp\n"
                + "crlDistributionPoints=URI:http://127.0.0.1/ca.crl\ncertificatePolicies=1.3.6.1.4.1.99999.1.1\n"
                + "1.3.6.1.5.5.7.1.3=DER:30:0a:30:08:06:06:04:00:8e:46:01:01\n");
            // The signed content. CmsReadsSignerCertificatesAndAttributes hashes the same ASCII
            // text to check the message digest attribute.
            File.WriteAllText(this["data.txt"], "Rechnung 4711");
            MakeCertificate("ca", "/C=DE/O=Test-CA/CN=Test-CA");
            // `cert` prints this serial as "4711 (1267)": the decimal value, then its hex form
            // (4096 + 512 + 96 + 7 = 4711).
            MakeCertificate("ee", "/C=DE/O=Muster-AG/CN=Max-Muster", "-set_serial 4711 -extfile ee.ext", "ca");
            Run(0, "openssl", "x509 -in ee.pem -outform DER -out ee.der");
            // Three signatures over the same data. This one keeps the signed attributes and adds
            // the CA certificate, so it holds two certificates. noattr drops the attributes and
            // keeps only the signer certificate. nocerts keeps the attributes but embeds no
            // certificate.
            Run(0, "openssl", "cms -sign -binary -md sha256 -outform DER -in data.txt -signer ee.pem -inkey ee.key -certfile ca.pem -out attr.p7s");
            Run(0, "openssl", "cms -sign -binary -md sha256 -outform DER -in data.txt -signer ee.pem -inkey ee.key -noattr -out noattr.p7s");
            Run(0, "openssl", "cms -sign -binary -md sha256 -outform DER -in data.txt -signer ee.pem -inkey ee.key -nocerts -out nocerts.p7s");
            // A 1024-bit key and the end-entity key, both exported as SubjectPublicKeyInfo DER for
            // KeyLengthFollowsTheCatalogue.
            Run(0, "openssl", "genpkey -algorithm RSA -pkeyopt rsa_keygen_bits:1024 -out small.key");
            Run(0, "openssl", "pkey -in small.key -pubout -outform DER -out small.spki");
            Run(0, "openssl", "pkey -in ee.key -pubout -outform DER -out ee.spki");
        }
    }

    /// <summary>`cert`, `asn1`, `cms` and the DER rules they rest on.</summary>
    public class CryptoTests : IClassFixture<CryptoData>
    {
        readonly CryptoData data;

        public CryptoTests(CryptoData data)
        {
            this.data = data;
        }

        [Theory]
        [InlineData("ee.der")]
        [InlineData("ee.pem")]
        public void CertReadsDerAndPem(string file)
        {
            string output, error;
            Assert.Equal(0, Run(out output, out error, "cert", data[file]));
            Assert.Contains("subject:       Land: DE; Organisation: Muster-AG; Name (CN): Max-Muster", output);
            Assert.Contains("serial:        4711 (1267)", output);
            Assert.Contains("CA:            no", output);
            Assert.Contains("qualified:     yes", output);
            Assert.Contains("OCSP URL:      http://127.0.0.1:18888/ocsp", output);
            Assert.Contains("Schlüsselverwendung (kritisch): Nichtabstreitbarkeit", output);
            Assert.Contains("Basiseinschränkungen (kritisch): Darf keine Zertifikate ausgeben.", output);
            Assert.Contains("max.muster@example.de", output);
            Assert.Contains("http://127.0.0.1/ca.crl", output);
            Assert.Contains("1.3.6.1.4.1.99999.1.1", output);
        }

        [Fact]
        public void Asn1ShowsTheTree()
        {
            string output, error;
            Assert.Equal(0, Run(out output, out error, "asn1", data["ee.der"]));
            // Removing \r first keeps the line indexes right under either newline style. Each
            // nesting level adds two spaces of indent, so the serial INTEGER, two levels below the
            // outer SEQUENCE, gets four.
            string[] lines = output.Replace("\r", "").Split('\n');
            Assert.Equal("SEQUENCE", lines[0]);
            Assert.Equal("    INTEGER: 4711", lines[4]);
            Assert.Contains("\n          OBJECT IDENTIFIER: Schlüsselverwendung\n          BOOLEAN: True\n          BIT STRING: 0b01\n", output.Replace("\r", ""));
        }

        [Theory]
        [InlineData("attr.p7s", "certificates:  2", "certificate: Max-Muster", true)]
        [InlineData("noattr.p7s", "certificates:  1", "certificate: Max-Muster", false)]
        [InlineData("nocerts.p7s", "certificates:  0", "certificate: not in the signature", true)]
        public void CmsReadsSignerCertificatesAndAttributes(string file, string certificates, string signer, bool attributes)
        {
            string output, error;
            Assert.Equal(0, Run(out output, out error, "cms", data[file]));
            Assert.Contains("content:       none (detached)", output);
            Assert.Contains(certificates, output);
            Assert.Contains("  digest:      SHA-256 (2.16.840.1.101.3.4.2.1)", output);
            Assert.Contains(signer, output);
            // The expected digest is uppercase hex with no separators: BitConverter.ToString gives
            // dash-separated pairs, and the dashes are stripped.
            string digest = BitConverter.ToString(new System.Security.Cryptography.SHA256Managed().ComputeHash(Encoding.ASCII.GetBytes("Rechnung 4711"))).Replace("-", "");
            Assert.Equal(attributes, output.Contains("message digest: " + digest));
            // Signing time is compared only by today's UTC date, so it matches a signature made
            // when the fixture ran.
            Assert.Equal(attributes, output.Contains("signing time:   " + DateTime.UtcNow.ToString("yyyy-MM-dd")));
            // When attributes are absent, the output says so instead of showing digest or time.
            // The three checks cover both directions.
            Assert.Equal(!attributes, output.Contains("signed attributes: none"));
        }

        [Theory]
        [InlineData("cert")]
        [InlineData("asn1")]
        [InlineData("cms")]
        public void NotDerGivesOneErrorLine(string command)
        {
            string output, error;
            // data.txt is plain text, not DER. Each command must exit with 1 and write exactly one
            // line to standard error.
            Assert.Equal(1, Run(out output, out error, command, data["data.txt"]));
            Assert.StartsWith("error: ", error);
            Assert.Single(error.Trim().Split('\n'));
        }

        [Theory]
        [InlineData("0101FF", "AsnBoolean", "0101FF")]
        [InlineData("0C0141", "AsnUtf8String", "0C0141")]
        [InlineData("3100", "AsnSet", "3100")]
        [InlineData("A1020500", "AsnContext", "A1020500")]
        [InlineData("800141", "AsnContextSpecific", "800141")]
        [InlineData("6100", "AsnConstructed", "6100")]
        [InlineData("C00100", "TLVNode", "C00100")]
        [InlineData("1F2200", "TLVNode", "1F2200")]
        [InlineData("3080050000000000", "AsnSequence", "30020500")]
        [InlineData("308005000000", "AsnSequence", "30020500")]
        [InlineData("04820003414243", "AsnOctetString", "0403414243")]
        public void DerTagsChooseTheClassAndReencode(string der, string type, string reencoded)
        {
            // The tag picks the TLVNode subclass, and tags with no class of their own fall back to
            // TLVNode. BinaryHexString re-encodes the node. Most rows must round-trip unchanged,
            // while the last three inputs come back shorter, in minimal length form.
            TLVNode node = TLVNode.Create(XiBinary.FromHexString(der));
            Assert.Equal(type, node.GetType().Name);
            Assert.Equal(reencoded, node.BinaryHexString);
        }

        [Theory]
        [InlineData("0C03C3A46F", "äo")]
        [InlineData("1E0400E4006F", "äo")]
        [InlineData("1C08000000E40000006F", "äo")]
        [InlineData("1302416F", "Ao")]
        public void StringTypesDecodeTheirCharacterSet(string der, string text)
        {
            // Each row holds the same kind of text in another string type, and each must be
            // decoded with its own character width.
            Assert.Equal(text, TLVNode.Create(XiBinary.FromHexString(der)).ValueRepresentationString);
        }

        [Theory]
        [InlineData("0481034142")]
        [InlineData("30030201")]
        public void TruncatedDerIsRefused(string der)
        {
            // Each input announces more content than it holds. Any exception type passes.
            Assert.ThrowsAny<Exception>(() => TLVNode.Create(XiBinary.FromHexString(der)));
        }

        [Theory]
        [InlineData(0, "020100")]
        [InlineData(17, "020111")]
        [InlineData(127, "02017F")]
        [InlineData(128, "02020080")]
        [InlineData(5000, "02021388")]
        [InlineData(-129, "0202FF7F")]
        public void IntegerIsMinimalDer(long value, string der)
        {
            // Encoding is minimal two's complement. 127 fits one byte, but 128 needs a leading 00
            // because 80 alone reads as negative. -129 needs FF7F because 7F alone would be
            // positive.
            Assert.Equal(der, new AsnInteger(value).BinaryHexString);
        }

        [Theory]
        [InlineData("1.2.840.113549.1.1.11", "06092A864886F70D01010B", "SHA-256 mit RSA")]
        [InlineData("0.4.0.1862.1.1", "060604008E460101", "Qualifiziertes Zertifikat (QcCompliance)")]
        [InlineData("2.999.3", "0603883703", "2.999.3")]
        public void OidTextAndDer(string text, string der, string description)
        {
            // OIDs convert in both directions. A known OID gets its German description, and an
            // unknown one falls back to its dotted text.
            Assert.Equal(der, new AsnObjectIdentifier(text).BinaryHexString);
            var parsed = (AsnObjectIdentifier)TLVNode.Create(XiBinary.FromHexString(der));
            Assert.Equal(text, parsed.OidString);
            Assert.Equal(description, parsed.OidDescription);
        }

        [Theory]
        [InlineData("170D3439313233313233353935395A", "2049-12-31 23:59:59.000")]
        [InlineData("170D3530303130313030303030305A", "1950-01-01 00:00:00.000")]
        [InlineData("180F32303130303130323033303430355A", "2010-01-02 03:04:05.000")]
        [InlineData("181132303130303130323033303430352E355A", "2010-01-02 03:04:05.500")]
        public void TimeTypesAreUtc(string der, string utc)
        {
            TLVNode node = TLVNode.Create(XiBinary.FromHexString(der));
            // Each time type maps to a DateTime, checked in UTC and re-encoded to the same bytes.
            // This covers the two-digit UTCTime year window and, in the last row, fractional
            // seconds.
            DateTime time = node is AsnUtcTime ? ((AsnUtcTime)node).DateTime : ((AsnGeneralizedTime)node).DateTime;
            Assert.Equal(utc, time.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.fff"));
            Assert.Equal(der, node is AsnUtcTime ? new AsnUtcTime(time).BinaryHexString : new AsnGeneralizedTime(time).BinaryHexString);
        }

        [Theory]
        [InlineData("small.spki", 2007, BoolUnknown.OK)]
        [InlineData("small.spki", 2008, BoolUnknown.NotOK)]
        [InlineData("ee.spki", 2015, BoolUnknown.OK)]
        [InlineData("ee.spki", 2016, BoolUnknown.Unknown)]
        public void KeyLengthFollowsTheCatalogue(string spki, int year, BoolUnknown expected)
        {
            var publicKeyInfo = (AsnSequence)TLVNode.Create(File.ReadAllBytes(data[spki]));
            string message;
            // The same key may be OK for one validity date and NotOK or Unknown a year later. The
            // message must be null exactly when the result is OK.
            Assert.Equal(expected, SiggSigv.IsValidSignatureMethod(new DateTime(year, 6, 1), null, publicKeyInfo, out message));
            Assert.Equal(expected == BoolUnknown.OK, message == null);
        }
    }
}
