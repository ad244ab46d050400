/*
 * Runs the ELSTER data server commands, transmissions and ELStAM requests on a fresh data folder
 * for each test; xUnit creates one ElsterTests per test, and Dispose removes the folder. Helpers
 * write the XML the commands read (config with key store, company lists, tax data, send cases) and
 * read back what they change. The code under test shows modal dialogs on the test thread.
 * WithDriver therefore runs it there while another thread waits for each dialog, fills fields and
 * presses buttons through Invoke. Tests then check output, return codes and rewritten files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using Lannetra.Components.Elster.DataProvider;
using Lannetra.Components.Elster.DataServer;
using Lannetra.Components.Elster.Transmission.Dialog.View;
using Lannetra.Components.ElsterController;
using Lannetra.Components.ElsterDataServerUtilities;
using Lannetra.Components.ElsterInternals;
using Lannetra.Components.ElsterUiLibrary;
using Xunit;
using static Security.Tests.TestSupport;

namespace Security.Tests
{
    /// <summary>
    /// The data server, transmission and ELStAM commands on a data path made here (key store by openssl), sending through the ERiC
    /// stand-in; the dialogs are driven from a second thread (fields set, buttons pressed).
    /// </summary>
    public class ElsterTests : IDisposable
    {
        /// <summary>
        /// Pin is both the key store's export password and the PIN the dialogs accept. A different
        /// value, as in the transmit test, makes the PIN dialog show an error.
        /// </summary>
        const string G1 = "11111111-1111-1111-1111-111111111111";
        const string G2 = "22222222-2222-2222-2222-222222222222";
        const string Pin = "123456";

        readonly TestFolder folder = new TestFolder("elster");
        readonly string data;

        public ElsterTests()
        {
            // Options is static and outlives a test, so both settings are reset here. The ELStAM
            // test sets the temporary-PIN flag, so it must start false.
            data = folder.Dir;
            Directory.CreateDirectory(Path.Combine(data, "Elster"));
            Options.EricPath = Path.GetDirectoryName(new Uri(typeof(Program).Assembly.CodeBase).LocalPath);
            Options.IsElstamPinSetTemporarily = false;
        }

        public void Dispose()
        {
            folder.Dispose();
        }

        // ---------------------------------------------------------------- data

        void Write(string file, string xml)
        {
            // Paths are relative to the Elster folder. Missing subfolders such as SendCases or
            // TaxData/lg are created first.
            var path = Path.Combine(data, "Elster", file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, xml);
        }

        void Config(string extra = "")
        {
            // The key store is made only once per folder, so Config can be called again.
            // CertificateIsSetUpWhenNoneIsConfigured calls it just to get the file before
            // overwriting the config. extra is inserted as raw XML, for example a Proxy element.
            var keyStore = Path.Combine(data, "cert.pfx");
            if (!File.Exists(keyStore))
            {
                folder.MakeCertificate("cert", "/CN=Muster");
                folder.Run(0, "openssl", "pkcs12 -export -in cert.pem -inkey cert.key -out cert.pfx -passout pass:" + Pin);
            }
            Write("Config/Elster.xml", "<ElsterConfig><SoftwareCertificate>" + keyStore + "</SoftwareCertificate>" + extra + "</ElsterConfig>");
        }

        /// <summary>A waiting send case; nutzdaten go into the ELSTER XML.</summary>
        void SendCase(string key, string taxType, string nutzdaten)
        {
            // The case waits with Status Outbox. Its Description is "Fall " plus the key's first
            // four characters, the prefix the result lines are matched on (for example "Fall
            // aaaa"). The key therefore needs at least four characters.
            Write("SendCases/" + key + ".xml", "<SendCase TaxType=\"" + taxType + "\" Status=\"Outbox\" DatenartVersion=\"UStVA_2024\" Description=\"Fall " + key.Substring(0, 4) + "\"><Data>"
                + "<Elster xmlns=\"http://www.elster.de/elsterxml/schema/v11\"><TransferHeader version=\"11\"><Verfahren>ElsterAnmeldung</Verfahren><DatenArt>UStVA</DatenArt>"
                + "<Vorgang>send-Auth</Vorgang><Testmerker>700000004</Testmerker></TransferHeader><DatenTeil><Nutzdatenblock><NutzdatenHeader version=\"11\">"
                + "<NutzdatenTicket>1</NutzdatenTicket><Empfaenger id=\"F\">9198</Empfaenger></NutzdatenHeader><Nutzdaten>" + nutzdaten + "</Nutzdaten></Nutzdatenblock>"
                + "</DatenTeil></Elster></Data></SendCase>");
        }

        XElement Row(string file)
        {
            return XElement.Load(Path.Combine(data, "Elster", file));
        }

        // ---------------------------------------------------------------- driving the dialogs

        static T WaitFor<T>(Func<T, bool> match = null) where T : Form
        {
            // Polls every 100 ms for up to 30 seconds. Only visible forms with a handle count.
            // match runs on the form's own thread via Invoke because it reads controls.
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                try
                {
                    var form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && f.IsHandleCreated && (match == null || (bool)f.Invoke(new Func<bool>(() => match(f)))));
                    if (form != null)
                        return form;
                }
                catch (InvalidOperationException)
                {
                    // the list changed meanwhile
                }
                Thread.Sleep(100);
            }
            // Reached when nothing matched in time, so a stuck driver fails instead of hanging.
            throw new TimeoutException("no " + typeof(T).Name);
        }

        static Form WaitForMessage(string caption)
        {
            // Message boxes have no type of their own, so they are found by caption.
            return WaitFor<Form>(f => f.Text == caption);
        }

        static TControl Find<TControl>(Form form, string name) where TControl : Control
        {
            // Searches children at any depth. Single throws if the name is missing or appears
            // twice, which fails the driver.
            return (TControl)form.Controls.Find(name, true).Single();
        }

        static void OnForm(Form form, Action action)
        {
            form.Invoke(action);
        }

        static void Press(Form form, string buttonName)
        {
            OnForm(form, () => Find<Button>(form, buttonName).PerformClick());
        }

        static void PressMessageButton(Form form, string text)
        {
            // Message box buttons are direct children and are chosen by their text.
            OnForm(form, () => form.Controls.OfType<Button>().First(b => b.Text == text).PerformClick());
        }

        static void EnterPin(string pin, bool save = false)
        {
            var dialog = WaitFor<PinDialog>();
            // PIN and save flag are set in one call on the dialog's thread, and only then is OK
            // pressed.
            OnForm(dialog, () =>
                {
                    Find<TextBox>(dialog, "pinTextBox").Text = pin;
                    Find<CheckBox>(dialog, "savePinCheckBox").Checked = save;
                });
            Press(dialog, "okButton");
        }

        /// <summary>Waits for the end of the run, returns the result lines and closes the dialog.</summary>
        static string CloseTransmission()
        {
            // The close button is enabled only once the run ends, so the result list is complete
            // when it is read.
            var dialog = WaitFor<TransmissionDialog>(d => Find<Button>(d, "closeButton").Enabled);
            var lines = (string)dialog.Invoke(new Func<string>(() => string.Join("\n", Find<ListBox>(dialog, "resultListBox").Items.Cast<string>())));
            Press(dialog, "closeButton");
            return lines;
        }

        /// <summary>Runs the job on this thread while the driver answers its dialogs.</summary>
        static TResult WithDriver<TResult>(Func<TResult> job, Action driver)
        {
            // If the driver fails, it closes every open form again and again for about five
            // seconds (20 passes, 250 ms apart). This lets the job's modal dialogs return and
            // job() finish, and the driver then rethrows, so Wait surfaces the failure. Calling
            // Wait before job would deadlock, since no dialog would ever appear.
            var driving = Task.Run(() =>
                {
                    try
                    {
                        driver();
                    }
                    catch
                    {
                        for (var i = 0; i < 20; i++, Thread.Sleep(250))
                            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                                form.BeginInvoke(new Action(form.Close));
                        throw;
                    }
                });
            var result = job();
            driving.Wait();
            return result;
        }

        // ---------------------------------------------------------------- data server

        [Fact]
        public void DataServerCommandsReadAndWriteTheCompanyData()
        {
            Config();
            Write("ElsterInfo.xml", "<ElsterInfo TaxType=\"Lohn\"><Company Nr=\"1\" Guid=\"" + G1 + "\"/></ElsterInfo>");
            Write("TaxData/lg/" + G1 + ".xml", "<ElsterTaxData><RealData><Steuernummer>9198011310010</Steuernummer></RealData></ElsterTaxData>");

            Assert.Equal("1 companies\n" + G1 + "\n", Run(0, "elster-companies", data, "lg").Replace("\r", ""));
            // The tax type is given as LG here and lg elsewhere, and both must find the company.
            Assert.Contains("Steuernummer = 9198011310010", Run(0, "elster-field", data, "LG", G1, "Steuernummer"));
            // Giving a value writes the field. elster-taxdata then shows it after the existing
            // field.
            Assert.Contains("Kz81 = 1000", Run(0, "elster-field", data, "lg", G1, "Kz81", "1000"));
            Assert.Equal("<Steuernummer>9198011310010</Steuernummer><Kz81>1000</Kz81>", Run(0, "elster-taxdata", data, "lg", G1).Trim());
            // a company file that can't be written (here a folder in its place): the write fails, not silently
            Directory.CreateDirectory(Path.Combine(data, "Elster", "TaxData", "lg", G2 + ".xml"));
            Run(1, "elster-field", data, "lg", G2, "Kz81", "1000");
            Assert.Contains(": valid", Run(0, "elster-cert-valid", data, "lg"));
        }

        /// <summary>Null only when neither list exists; unparsable entries are skipped, duplicates kept.</summary>
        [Theory]
        [InlineData(null, null, null)]
        [InlineData("Lohn:", null, "")]
        [InlineData("Lohn:G1,kaputt", "Umsatzsteuer:G2,G1", "G1,G2,G1")]
        [InlineData("Umsatzsteuer:G1", null, null)]
        public void KnownCompanyGuids(string payroll, string vat, string expected)
        {
            // Info turns "TaxType:list" into an ElsterInfo document. The part before the colon
            // becomes TaxType, and each comma-separated entry becomes a Company numbered from 0,
            // with G1 and G2 expanded to full GUIDs. "Lohn:" gives a document with no companies.
            string Info(string list) => "<ElsterInfo TaxType=\"" + list.Split(':')[0] + "\">"
                + string.Concat(list.Split(':')[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select((g, i) => "<Company Nr=\"" + i + "\" Guid=\"" + g.Replace("G1", G1).Replace("G2", G2) + "\"/>"))
                + "</ElsterInfo>";
            if (payroll != null)
                Write("ElsterInfo.xml", Info(payroll));
            if (vat != null)
                Write("ElsterInfoBh.xml", Info(vat));

            using (var dataServer = DataServerProvider.GetInitializedDataServer(data, "lg"))
            {
                var guids = DataServerTools.GetKnownCompanyGuids(dataServer);
                // GUIDs are mapped back to G1/G2 for comparison. The last row, an Umsatzsteuer
                // list written to ElsterInfo.xml, is expected to give null, as if no file existed.
                Assert.Equal(expected, guids == null ? null : string.Join(",", guids).Replace(G1, "G1").Replace(G2, "G2"));
            }
        }

        [Theory]
        [InlineData("ElsterBasisZertifikat", true, true)]
        [InlineData("ElsterBasisZertifikat", false, false)]
        [InlineData("ElsterSpezialZertifikat", false, true)]
        [InlineData("None", true, false)]
        public void CertificateTypeIsValid(string type, bool softwareCertificate, bool expected)
        {
            // Only the basic certificate type depends on a SoftwareCertificate entry. The special
            // type passes without one, and None fails even with one.
            Write("Config/Elster.xml", "<ElsterConfig><ActiveCertificateType>" + type + "</ActiveCertificateType>"
                + (softwareCertificate ? "<SoftwareCertificate>cert.pfx</SoftwareCertificate>" : "") + "</ElsterConfig>");
            using (var dataServer = DataServerProvider.GetInitializedDataServer(data, "lg"))
                Assert.Equal(expected, DataServerTools.CertificateTypeIsValid(ConfigDataProvider.Create(dataServer)));
        }

        // ---------------------------------------------------------------- transmission

        [Fact]
        public void TransmitAsksThePinAndReportsTheFailedSend()
        {
            Config();
            SendCase("aaaaaaaa-0000-0000-0000-000000000001", "Umsatzsteuer", "<Steuernummer>9198011310010</Steuernummer>");
            string lines = null;

            var output = WithDriver(() => Run(0, "elster-transmit", "lg", data), () =>
                {
                    EnterPin("654321");
                    WaitFor<PinDialog>(d => Find<Label>(d, "errorLabel").Text != "");
                    EnterPin(Pin);
                    lines = CloseTransmission();
                });

            Assert.Contains("TransmitAllSendCases: -1", output);
            Assert.Contains("Fall aaaa: Fehler 610101278", lines);
            var row = Row("SendCases/aaaaaaaa-0000-0000-0000-000000000001.xml");
            Assert.Equal("Error", (string)row.Attribute("Status"));
            Assert.Equal("610101278", (string)row.Element("Result").Attribute("Code"));
            // The save box was left unchecked, so no Pin may be stored.
            Assert.Null(Row("Config/Elster.xml").Element("Pin"));
        }

        /// <summary>A failed login must not count as authenticated on the next call (mended slip).</summary>
        [Fact]
        public void FailedLoginAsksAgainOnTheNextCall()
        {
            Config();
            SendCase("aaaaaaaa-0000-0000-0000-000000000001", "Umsatzsteuer", "");
            // Both calls share one controller. If the first cancelled login were kept as
            // authenticated, the second call would show no PIN dialog and WaitFor would time out.
            using (var controller = new ElsterController("lg", data))
            {
                Assert.Equal(-1, WithDriver(controller.TransmitAllSendCases, () =>
                    {
                        Press(WaitFor<PinDialog>(), "cancelButton");
                        PressMessageButton(WaitForMessage("ELSTER"), "OK");
                    }));
                Assert.Equal(-1, WithDriver(controller.TransmitAllSendCases, () =>
                    {
                        Press(WaitFor<PinDialog>(), "cancelButton");
                        PressMessageButton(WaitForMessage("ELSTER"), "OK");
                    }));
            }
        }

        [Fact]
        public void CancelledProxyDialogLeavesTheCaseInTheOutbox()
        {
            // With Authentication set, a proxy dialog follows the PIN. Cancelling it ends the run
            // with -1 and must leave the case in the Outbox.
            Config("<Proxy Host=\"127.0.0.1\" Port=\"9\" Authentication=\"true\"/>");
            SendCase("aaaaaaaa-0000-0000-0000-000000000001", "Umsatzsteuer", "");

            // the message box's caption is the embedded resource string
            var output = WithDriver(() => Run(0, "elster-transmit", "lg", data), () =>
                {
                    EnterPin(Pin);
                    Press(WaitFor<ProxyDialog>(), "cancelButton");
                    PressMessageButton(WaitForMessage("Tallatix ELSTER-Steuerdatenübertragung"), "OK");
                });

            Assert.Contains("TransmitAllSendCases: -1", output);
            Assert.Equal("Outbox", (string)Row("SendCases/aaaaaaaa-0000-0000-0000-000000000001.xml").Attribute("Status"));
        }

        [Fact]
        public void CertificateIsSetUpWhenNoneIsConfigured()
        {
            // Config runs only to make the key store. The empty config then forces the
            // configuration dialog, whose key store path must be saved.
            Config();
            Write("Config/Elster.xml", "<ElsterConfig/>");
            SendCase("aaaaaaaa-0000-0000-0000-000000000001", "Umsatzsteuer", "");

            WithDriver(() => Run(0, "elster-transmit", "lg", data), () =>
                {
                    var config = WaitFor<ElsterConfigDialog>();
                    OnForm(config, () => Find<TextBox>(config, "keyStoreTextBox").Text = Path.Combine(data, "cert.pfx"));
                    Press(config, "okButton");
                    EnterPin(Pin);
                    CloseTransmission();
                });

            Assert.Equal(Path.Combine(data, "cert.pfx"), (string)Row("Config/Elster.xml").Element("SoftwareCertificate"));
        }

        [Fact]
        public void SavedPinIsStoredAndUsedWithoutAsking()
        {
            Config();
            SendCase("aaaaaaaa-0000-0000-0000-000000000001", "Umsatzsteuer", "");
            WithDriver(() => Run(0, "elster-transmit", "lg", data), () =>
                {
                    EnterPin(Pin, true);
                    CloseTransmission();
                });
            Assert.Equal(Pin, (string)Row("Config/Elster.xml").Element("Pin"));

            // the failed case stays failed; the window counts the outbox's one case and sends it alone
            SendCase("bbbbbbbb-0000-0000-0000-000000000001", "Umsatzsteuer", "");
            // No PIN dialog is answered here, so a second prompt would time out the driver. Every
            // "Fall " line must be the new case failing, as many times as the progress bar's
            // Maximum.
            var output = WithDriver(() => Run(0, "elster-transmit", "lg", data, "--outbox"), () =>
                {
                    var dialog = WaitFor<TransmissionDialog>(d => Find<Button>(d, "closeButton").Enabled);
                    var counted = (int)dialog.Invoke(new Func<int>(() => Find<ProgressBar>(dialog, "progressBar").Maximum));
                    Assert.Equal(Enumerable.Repeat("Fall bbbb: Fehler 610101278", counted), CloseTransmission().Split('\n').Where(l => l.StartsWith("Fall ")));
                });
            Assert.Contains("from the outbox", output);
        }

        // ---------------------------------------------------------------- ELStAM

        const string Ticket = "<AenderungslistenAbholung><Anforderungsticket>T-4711</Anforderungsticket></AenderungslistenAbholung>";
        /// <summary>
        /// Ticket carries a request ticket and Employer an employer tax number. The next test uses
        /// the first to store the PIN and the second to remove it.
        /// </summary>
        const string Employer = "<AenderungslistenAbholung><Arbeitgebersteuernummer>9198011310010</Arbeitgebersteuernummer></AenderungslistenAbholung>";

        [Fact]
        public void ElstamStoresThePinForTheTicketAndRemovesItAtTheEmployerTaxNumber()
        {
            Config();
            Write("Falcon.xml", "<Falcon><Material>alt</Material></Falcon>");
            SendCase("bbbbbbbb-0000-0000-0000-000000000001", "ElsterRequestMaterial", Ticket);

            // With a ticket, the entered PIN is saved and flagged as temporary, and the old
            // material in Falcon.xml is cleared.
            var output = WithDriver(() => Run(0, "elstam", "lg", data, "bbbbbbbb-0000-0000-0000-000000000001"), () =>
                {
                    EnterPin(Pin);
                    CloseTransmission();
                });
            Assert.Contains("TransmitElstam: -7", output);
            Assert.Equal(Pin, (string)Row("Config/Elster.xml").Element("Pin"));
            Assert.True(Options.IsElstamPinSetTemporarily);
            Assert.False(Row("Falcon.xml").HasElements);

            SendCase("bbbbbbbb-0000-0000-0000-000000000002", "ElsterRequestMaterial", Employer);
            // The driver only closes the transmission, so the stored PIN must be used without
            // asking. Afterwards the Pin is removed and the flag reset.
            using (var controller = new ElsterController("lg", data))
                Assert.Equal(-7, WithDriver(() => controller.TransmitElstam("bbbbbbbb-0000-0000-0000-000000000002"), () => CloseTransmission()));
            Assert.Null(Row("Config/Elster.xml").Element("Pin"));
            Assert.False(Options.IsElstamPinSetTemporarily);
        }

        /// <summary>Connection failures give -7, other ERiC codes come back as they are, a cancel gives -1.</summary>
        [Theory]
        [InlineData("connect", -7)]
        [InlineData("proxy", -7)]
        [InlineData("check", 610001002)]
        [InlineData("cancel", -1)]
        [InlineData("nothing-to-send", -1)]
        public void ElstamReturnCodes(string scenario, int expected)
        {
            // The proxy here has no Authentication, so no proxy dialog appears. nothing-to-send
            // rewrites the case's Status from Outbox to Sent, so no case waits.
            Config(scenario == "proxy" ? "<Proxy Host=\"127.0.0.1\" Port=\"9\"/>" : "");
            SendCase("cccccccc-0000-0000-0000-000000000001", "ElsterRequestMaterial", scenario == "check" ? "<Steuernummer>123</Steuernummer>" : Ticket);
            if (scenario == "nothing-to-send")
                File.WriteAllText(Path.Combine(data, "Elster", "SendCases", "cccccccc-0000-0000-0000-000000000001.xml"),
                                  File.ReadAllText(Path.Combine(data, "Elster", "SendCases", "cccccccc-0000-0000-0000-000000000001.xml")).Replace("Outbox", "Sent"));

            using (var controller = new ElsterController("lg", data))
                Assert.Equal(expected, WithDriver(() => controller.TransmitElstam("cccccccc-0000-0000-0000-000000000001"), () =>
                    {
                        // For nothing-to-send, the PIN is still asked, but no transmission dialog
                        // appears, so the driver must not wait for one.
                        if (scenario == "cancel")
                        {
                            Press(WaitFor<PinDialog>(), "cancelButton");
                            return;
                        }
                        EnterPin(Pin);
                        if (scenario != "nothing-to-send")
                            CloseTransmission();
                    }));
        }
    }
}
