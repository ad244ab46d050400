/*
 * Tests the `eric` commands and the native bindings beneath them. Each test instance copies
 * ericapi.dll from the program's folder into a fresh temporary folder and writes a tax-office
 * list, a small schema and a sample case there; Dispose deletes the folder. Command tests go
 * through Run, which puts "eric" and the folder before every argument list and checks the exit
 * code. Binding tests open EricNativeBindings on the folder, initialize it, make their calls and
 * end with EricBeende.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lannetra.Components.ElsterUtilities;
using Lannetra.Components.EricWrapper.NativeBindings;
using Lannetra.Components.EricWrapper.NativeBindings.EricTypes;
using Xunit;

namespace Security.Tests
{
    /// <summary>`eric LIBDIR ...`, on the ERiC stand-in copied into a folder of its own.</summary>
    public class EricTests : IDisposable
    {
        /// <summary>
        /// STNR is a marker: the constructor writes case.xml with a valid tax number, and tests
        /// make faulty copies by replacing text.
        /// </summary>
        const string Case = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Elster xmlns=\"http://www.elster.de/elsterxml/schema/v11\"><TransferHeader version=\"11\">"
            + "<Verfahren>ElsterAnmeldung</Verfahren><DatenArt>UStVA</DatenArt><Vorgang>send-Auth</Vorgang><Testmerker>700000004</Testmerker><HerstellerID>74931</HerstellerID>"
            + "<DatenLieferant>Müller</DatenLieferant></TransferHeader><DatenTeil><Nutzdatenblock><NutzdatenHeader version=\"11\"><NutzdatenTicket>7</NutzdatenTicket>"
            + "<Empfaenger id=\"F\">9198</Empfaenger></NutzdatenHeader><Nutzdaten><Steuerfall><Zeitraum>01</Zeitraum><Steuernummer>STNR</Steuernummer></Steuerfall></Nutzdaten>"
            + "</Nutzdatenblock></DatenTeil></Elster>";

        readonly string dir = Path.Combine(Path.GetTempPath(), "eric-" + Guid.NewGuid().ToString("N"));

        public EricTests()
        {
            Directory.CreateDirectory(dir);
            // CodeBase is a URI, so LocalPath turns it into a file path before the folder is
            // taken.
            File.Copy(Path.Combine(Path.GetDirectoryName(new Uri(typeof(Program).Assembly.CodeBase).LocalPath), "ericapi.dll"), Path.Combine(dir, "ericapi.dll"));
            // Two offices, 9198 marked as test and 2801; the test filter in TaxOffices must leave
            // out 2801.
            File.WriteAllText(Path.Combine(dir, "finanzaemter.xml"), "<Finanzaemter><Finanzamt><BuFaNummer>9198</BuFaNummer><Name>Testfinanzamt München</Name><Test>1</Test></Finanzamt>"
                + "<Finanzamt><BuFaNummer>2801</BuFaNummer><Name>Finanzamt Achern</Name></Finanzamt></Finanzaemter>");
            // The schema accepts any content under Elster but limits Zeitraum to 01 and 41. That
            // gives both the selection list and the validation error used in
            // XmlCheckAndSelectionLists.
            File.WriteAllText(Path.Combine(dir, "UStVA_2024.xsd"), "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" targetNamespace=\"http://www.elster.de/elsterxml/schema/v11\" elementFormDefault=\"qualified\">"
                + "<xs:element name=\"Elster\"><xs:complexType><xs:sequence><xs:any processContents=\"lax\" maxOccurs=\"unbounded\"/></xs:sequence></xs:complexType></xs:element>"
                + "<xs:element name=\"Zeitraum\"><xs:simpleType><xs:restriction base=\"xs:string\"><xs:enumeration value=\"01\"/><xs:enumeration value=\"41\"/></xs:restriction></xs:simpleType></xs:element></xs:schema>");
            File.WriteAllText(Path.Combine(dir, "case.xml"), Case.Replace("STNR", "9198011310010"));
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        string Run(int exit, params string[] args)
        {
            // Every command names the library folder right after "eric", then the test's own
            // arguments.
            var all = new List<string> { "eric", dir };
            all.AddRange(args);
            return TestSupport.Run(exit, all.ToArray());
        }

        EricNativeBindings Bindings()
        {
            var eric = new EricNativeBindings(dir);
            // Initialization must return ERIC_OK before any other call; the caller ends the
            // session with EricBeende.
            Assert.Equal(EricFehlerCode.ERIC_OK, eric.EricInitialisiere(dir, null));
            return eric;
        }

        [Fact]
        public void VersionAndSettings()
        {
            // name=value sets a setting, and -name clears it so it prints empty. The invalid
            // fehler_max value is reported with its code while the command still exits 0.
            var output = Run(0, "version", "http.proxy_port=3128", "-http.proxy_port", "validieren.fehler_max=x", "--reset");
            Assert.Contains("<Name>ericapi.dll</Name>", output);
            Assert.Contains("http.proxy_port = 3128", output);
            Assert.Contains("http.proxy_port = \n", output.Replace("\r", ""));
            Assert.Contains("EricEinstellungSetzen validieren.fehler_max: ERIC_GLOBAL_EINSTELLUNG_WERT_UNGUELTIG", output);
        }

        [Theory]
        [InlineData("iban", "DE89370400440532013000", "ERIC_OK")]
        [InlineData("iban", "DE89370400440532013001", "ERIC_GLOBAL_IBAN_PRUEFZIFFER_FEHLER")]
        [InlineData("iban", "DE8937040044053201300", "ERIC_GLOBAL_IBAN_LANDESFORMAT_FEHLER")]
        [InlineData("iban", "QQ89370400440532013000", "ERIC_GLOBAL_IBAN_LAENDERCODE_FEHLER")]
        [InlineData("id", "86095742719", "ERIC_OK")]
        [InlineData("id", "86095742718", "ERIC_GLOBAL_IDNUMMER_UNGUELTIG")]
        [InlineData("id", "11915742682", "ERIC_OK")]
        [InlineData("id", "11195742689", "ERIC_GLOBAL_IDNUMMER_UNGUELTIG")]
        [InlineData("stnr", "919801131001", "ERIC_GLOBAL_STEUERNUMMER_FALSCHE_LAENGE")]
        [InlineData("stnr", "9198111310010", "ERIC_GLOBAL_STEUERNUMMER_UNGUELTIG")]
        [InlineData("bic", "COBADEFFXXX", "ERIC_OK")]
        [InlineData("bic", "COBA1EFF", "ERIC_GLOBAL_BIC_FORMALER_FEHLER")]
        [InlineData("bufa", "9198", "ERIC_OK")]
        [InlineData("bufa", "9199", "ERIC_GLOBAL_BUFANR_UNBEKANNT")]
        public void Checks(string kind, string value, string expected)
        {
            // ERIC_OK rows expect exit 0 and all others exit 1. Matching ": CODE (" checks the
            // whole code name, not a prefix of a longer one.
            var output = Run(expected == "ERIC_OK" ? 0 : 1, "check", kind, value);
            Assert.Contains(": " + expected + " (", output);
        }

        [Fact]
        public void XmlCheckAndSelectionLists()
        {
            // Zeitraum 99 breaks only the schema enumeration, so the check exits 1.
            File.WriteAllText(Path.Combine(dir, "bad.xml"), Case.Replace("<Zeitraum>01", "<Zeitraum>99"));
            Assert.Contains("EricCheckXml", Run(0, "check", "xml", Path.Combine(dir, "case.xml"), "UStVA_2024"));
            Assert.Contains("ERIC_IO_READER_SCHEMA_VALIDIERUNGSFEHLER", Run(1, "check", "xml", Path.Combine(dir, "bad.xml"), "UStVA_2024"));
            Assert.Contains("<Eintrag>01</Eintrag><Eintrag>41</Eintrag>", Run(0, "lists", "UStVA_2024", "Zeitraum"));
        }

        [Theory]
        [InlineData("9198011310010", null, "198/113/10010")]
        [InlineData("5133081508159", null, "133/8150/8159")]
        [InlineData("93815/08152", "28", "2893081508152")]
        public void TaxNumbers(string stnr, string land, string expected)
        {
            // Without a state number, the thirteen-digit form is printed in the state layout, so
            // 9198011310010 gives 198/113/10010. With state 28, 93815/08152 becomes 2893081508152.
            var output = land == null ? Run(0, "stnr", stnr) : Run(0, "stnr", stnr, land);
            Assert.Contains(expected, output);
        }

        [Fact]
        public void TaxOffices()
        {
            Assert.Contains("<FinanzamtLandNummer>28</FinanzamtLandNummer><Name>Baden-Württemberg</Name>", Run(0, "offices"));
            Assert.Contains("<Name>Finanzamt Achern</Name>", Run(0, "offices", "28"));
            Assert.DoesNotContain("Achern", Run(0, "offices", "test"));
            // An unknown state number exits 1 and prints its code.
            Assert.Contains("ERIC_GLOBAL_LANDESNUMMER_UNBEKANNT", Run(1, "offices", "77"));
        }

        [Fact]
        public void ErrorTexts()
        {
            Assert.Contains("ERIC_CRYPT_E_PIN_WRONG (610201106): eSigner: Es wurde ein falsches Passwort", Run(0, "error-text", "610201106"));
            // 42 has no message text, so the command exits 1.
            Assert.Contains("ERIC_GLOBAL_FEHLERMELDUNG_NICHT_VORHANDEN", Run(1, "error-text", "42"));
        }

        [Fact]
        public void CertificateKeyAndPin()
        {
            Run(0, "cert", "create", dir, "geheim1", "Jörg Müller");
            // A second create in the same folder fails because the certificate file already
            // exists.
            Assert.Contains("ERIC_CRYPT_ZERTIFIKATSDATEI_EXISTIERT_BEREITS", Run(1, "cert", "create", dir, "geheim1", "X"));
            var output = Run(0, "cert", "show", dir, "geheim1");
            Assert.Contains("<Inhaber>CN=Jörg Müller</Inhaber>", output);
            Assert.Contains("public key MIIB", output);
            // A wrong PIN exits 1 and prints PIN status 1. After the change and the convert, show
            // prints status 0.
            output = Run(1, "cert", "show", dir, "falsch");
            Assert.Contains("EricPruefeZertifikatPin: ERIC_CRYPT_E_PIN_WRONG", output);
            Assert.Contains("PIN status 1", output);
            Run(0, "cert", "change", dir, "geheim1", "neu12345");
            Run(0, "cert", "convert", dir, "neu12345");
            Assert.Contains("PIN status 0", Run(0, "cert", "show", dir, "neu12345"));
        }

        [Fact]
        public void ProcessCaseWithCallbacks()
        {
            var pdf = Path.Combine(dir, "p.pdf");
            // validate and print together give progress lines, a print log entry, the transfer
            // summary and a PDF, which is checked by its header.
            var output = Run(0, "process", Path.Combine(dir, "case.xml"), "UStVA_2024", "validate", "print", "--pdf", pdf);
            Assert.Contains("global progress 30: 2/2", output);
            Assert.Contains("progress 50: 1/1", output);
            Assert.Contains("log Info eric.print", output);
            Assert.Contains("<NutzdatenTicket>7</NutzdatenTicket><Empfaenger>9198</Empfaenger>", output);
            Assert.StartsWith("%PDF", File.ReadAllText(pdf));
            // A letter in the tax number turns into a content error with its id, and the command
            // exits 1.
            File.WriteAllText(Path.Combine(dir, "bad.xml"), Case.Replace("STNR", "9198011310x10"));
            Assert.Contains("<FachlicheFehlerId>610001036</FachlicheFehlerId>", Run(1, "process", Path.Combine(dir, "bad.xml"), "UStVA_2024", "validate"));
            // send needs a certificate, so one is created first. The send then ends with the
            // connect error.
            Run(0, "cert", "create", dir, "geheim1", "Test");
            Assert.Contains("EricBearbeiteVorgang: ERIC_TRANSFER_ERR_CONNECTSERVER", Run(1, "process", Path.Combine(dir, "case.xml"), "UStVA_2024", "send", "--cert", dir, "geheim1"));
        }

        [Fact]
        public void DecodeTransferHeaderAndAnswer()
        {
            // The answer is stored as base64 of UTF-8 bytes, so decode must restore the umlauts.
            File.WriteAllText(Path.Combine(dir, "data.b64"), Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("<Antwort>Grüße</Antwort>")));
            Assert.Contains("<Antwort>Grüße</Antwort>", Run(0, "decode", Path.Combine(dir, "data.b64")));
            // The header fields are passed by position and must come out in element order.
            var output = Run(0, "th", Path.Combine(dir, "case.xml"), "ElsterAnmeldung", "UStVA", "send-Auth", "-", "74931", "Müller");
            Assert.Contains("<DatenArt>UStVA</DatenArt><Vorgang>send-Auth</Vorgang><HerstellerID>74931</HerstellerID><DatenLieferant>Müller</DatenLieferant>", output);
            File.WriteAllText(Path.Combine(dir, "answer.xml"), "<Elster><TransferHeader><TransferTicket>t1</TransferTicket><RC><Rueckgabe><Code>0</Code><Text>ok</Text></Rueckgabe></RC></TransferHeader>"
                + "<DatenTeil><Nutzdatenblock><NutzdatenHeader><RC><Rueckgabe><Code>571003</Code><Text>unbekannt</Text></Rueckgabe></RC></NutzdatenHeader></Nutzdatenblock></DatenTeil></Elster>");
            // The transfer header and the data header each carry a return code. The data header's
            // 571003 is printed as a Fehler element with its text as Meldung.
            output = Run(0, "answer", Path.Combine(dir, "answer.xml"));
            Assert.Contains("transfer ticket: t1", output);
            Assert.Contains("<Fehler><Code>571003</Code><Meldung>unbekannt</Meldung></Fehler>", output);
        }

        [Fact]
        public void BuffersCarryUmlautsAsUtf8()
        {
            var eric = Bindings();
            string value;
            // ö and ß take two UTF-8 bytes and € takes three, so the round trip checks that
            // multi-byte values come back intact.
            Assert.Equal(EricFehlerCode.ERIC_OK, eric.EricEinstellungSetzen("http.proxy_username", "Jörg Weiß €"));
            Assert.Equal(EricFehlerCode.ERIC_OK, eric.EricEinstellungLesen("http.proxy_username", out value));
            Assert.Equal("Jörg Weiß €", value);
            // Freeing a handle the library never issued is answered with
            // ERIC_GLOBAL_UNGUELTIGER_PARAMETER.
            Assert.Equal(EricFehlerCode.ERIC_GLOBAL_UNGUELTIGER_PARAMETER, eric.EricRueckgabepufferFreigeben(new IntPtr(8)));
            eric.EricBeende();
        }

        [Fact]
        public void CallbacksAreCalledUntilUnregistered()
        {
            var eric = Bindings();
            var steps = new List<uint>();
            var logData = new List<object>();
            // The delegates live in locals used again at unregistering, so the same instances are
            // registered and removed.
            EricProgressCallback progress = (id, pos, max, data) => steps.Add(id);
            EricLogCallback log = (category, level, message, data) => logData.Add(data);
            eric.EricRegisterFortschrittCallback(progress, null);
            // The log callback must receive "mine" as its data on every call.
            eric.EricRegisterLogCallback(log, false, "mine");
            string result, answer;
            var xml = File.ReadAllText(Path.Combine(dir, "case.xml"));
            Assert.Equal(EricFehlerCode.ERIC_OK, eric.EricBearbeiteVorgang(xml, "UStVA_2024", EricBearbeitung.Validiere, null, null, null, out result, out answer));
            // One validation reports progress ids 10, 10, 30, 30, 30 in that order.
            Assert.Equal(new uint[] { 10, 10, 30, 30, 30 }, steps);
            Assert.All(logData, d => Assert.Equal("mine", d));
            Assert.NotEmpty(logData);
            eric.EricUnregisterFortschrittCallback(progress);
            eric.EricUnregisterLogCallback(log);
            steps.Clear();
            logData.Clear();
            GC.Collect();
            // The same validation again, after unregistering and a collection, must reach neither
            // list.
            eric.EricBearbeiteVorgang(xml, "UStVA_2024", EricBearbeitung.Validiere, null, null, null, out result, out answer);
            Assert.Empty(steps);
            Assert.Empty(logData);
            eric.EricBeende();
        }

        /// <summary>
        /// Binds the library by file name. Missing asks for an export the library lacks: loading
        /// succeeds, and the lookup fails only at the call.
        /// </summary>
        class Probe : NativeLibrary
        {
            public Probe(string dir) : base(dir, "ericapi.dll") { }
            public int Missing() { return Call<int, EricBeende>("EricGibtEsNicht", null); }
        }

        [Fact]
        public void MissingExportFailsOnlyWhenCalled()
        {
            var probe = new Probe(dir);
            Assert.Throws<EntryPointNotFoundException>(() => probe.Missing());
            // A folder without the library fails already in the constructor, with
            // DllNotFoundException.
            Assert.Throws<DllNotFoundException>(() => new Probe(Path.Combine(dir, "nowhere")));
        }
    }
}
