/*
 * Checks the CT-API PIN-pad reader in two ways: through the command-line program, and by driving
 * CtapiReader directly. The end-to-end tests use the SmartcardHost fixture for the card, the
 * certificates and the PIN. They run `ctapi` and check its exit code and console text, and they
 * set environment variables only around a run, clearing them in finally blocks. The isolated tests
 * build a CtapiReader without running its constructor and plug in a scripted driver. That lets the
 * status-byte handling and the command addressing be checked against fixed replies.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using AlleLio.Base;
using AlleLio.Cryptography.SmartCard.Ctapi;
using AlleLio.Cryptography.SmartCard.PcSc;
using Xunit;
using static Security.Tests.TestSupport;

namespace Security.Tests
{
    /// <summary>
    /// `ctapi ...`: the CT-API PIN-pad reader, here the driver stand-in stubs/CtApi (CTPCSC32.DLL beside the
    /// program) on the PC/SC reader and card of SmartcardHost; and the rules CtapiReader rests on.
    /// </summary>
    public class CtapiTests : IClassFixture<SmartcardHost>
    {
        /// <summary>
        /// xUnit creates this fixture once for the class and passes the same instance to every
        /// test, so a card inserted or a certificate made by one test is still there for the next.
        /// </summary>
        readonly SmartcardHost host;

        public CtapiTests(SmartcardHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// Only this test checks the whole status report: driver, card presence, pad, ATR, card
        /// type, certificate subject and retry count.
        /// </summary>
        [Fact]
        public void StatusFindsThePinPadReaderHoldingTheCard()
        {
            // Every end-to-end test calls InsertCard before running, so none relies on an earlier
            // test having left the card in place.
            host.InsertCard();
            string output;
            // Run returns the exit code and hands back the console text through output. That text
            // is the assertion message, so a failed exit shows what the program printed.
            Assert.True(Run(out output, "ctapi", "status", host["card.pem"]) == 0, output);
            Assert.Contains("driver: SCMx32Ctapi", output);
            Assert.Contains("card inserted: yes", output);
            Assert.Contains("PIN pad: yes", output);
            // The ATR is matched as one uppercase hex substring; the split pieces are simply
            // joined.
            Assert.Contains("ATR: 3BFF1800FF8131FE45656311064002500010" + "05EC0C05" + "0500", output);
            Assert.Contains("(Seccos)", output);
            Assert.Contains("certificate: Land: DE; Organisation: Test; Name (CN): Erika-Mustermann", output);
            // Later tests compare against this same count of three to show that their runs spent
            // no PIN try.
            Assert.Contains("tries left: 3", output);
        }

        /// <summary>A reader is taken only when it holds the card of the certificate and has a PIN pad.</summary>
        [Theory]
        [InlineData("card.pem", "no")]
        [InlineData("other.pem", null)]
        public void ReaderWithoutPadOrWithAnotherCardIsNotTaken(string certificate, string pad)
        {
            host.InsertCard();
            // The second certificate is made only once, because the fixture outlives a single test
            // and both rows share it.
            if (!File.Exists(host["other.pem"]))
                host.MakeCertificate("other", "/CN=Other");
            // Setting the variable to null removes it. The card.pem row with "no" covers a reader
            // without a pad, and the other.pem row, with no variable at all, covers a reader whose
            // card does not match the certificate.
            Environment.SetEnvironmentVariable("CTAPI_PINPAD", pad);
            try
            {
                string output;
                // Both rows must fail the same way: exit code 1 and the message that no CT-API
                // reader holds the card.
                Assert.Equal(1, Run(out output, "ctapi", "status", host[certificate]));
                Assert.Contains("ist in keinem CTAPI - fähigen Kartenleser zu finden.", output);
            }
            finally
            {
                // Cleared in finally so that a failed assertion cannot leave the variable set for
                // later tests in this process.
                Environment.SetEnvironmentVariable("CTAPI_PINPAD", null);
            }
        }

        /// <summary>PIN entry on the pad and signing with it stop at the gates of `card-pin` and `card-sign`; the card is not touched.</summary>
        [Theory]
        [InlineData("Diese Methode darf nur von AlleLio verwendet werden.", "pin")]
        [InlineData("Die Freischaltung ist fehlgeschlagen.", "sign", "data.txt", "data.p7s")]
        public void PinPadEntryAndSigningRunToTheRefusal(string refusal, params string[] args)
        {
            host.InsertCard();
            // The fixture's PIN is handed over through CTAPI_PINPAD_PIN for this run only.
            Environment.SetEnvironmentVariable("CTAPI_PINPAD_PIN", SmartcardHost.Pin);
            try
            {
                string output;
                // Arguments containing a dot are file names and are resolved in the host's folder;
                // the others pass unchanged. The sign row thus becomes ctapi sign <host>/data.txt
                // <host>/data.p7s.
                Assert.Equal(1, Run(out output, new[] { "ctapi" }.Concat(args.Select(a => a.Contains(".") ? host[a] : a)).ToArray()));
                Assert.Contains("PIN pad (CT-API): yes", output);
                Assert.True(output.Contains(refusal), output);
                // No signature file may appear. The pin row never names one, so this check only
                // bites for the sign row.
                Assert.False(File.Exists(host["data.p7s"]));
                // A second status run shows the retry counter is still three, so the refusal came
                // before a PIN try was counted.
                Assert.Equal(0, Run(out output, "ctapi", "status", host["card.pem"]));
                Assert.Contains("tries left: 3", output);
            }
            finally
            {
                // Removed again in finally, whatever the assertions did.
                Environment.SetEnvironmentVariable("CTAPI_PINPAD_PIN", null);
            }
        }

        /// <summary>The drivers are probed in the order SCM, Kobil, Reiner SCT, Cherry; a missing DLL is left out.</summary>
        [Theory]
        [InlineData("CTPCSC32.DLL CT32.DLL CTRSCT32.DLL CHYCTAPISP.DLL", "SCMx32Ctapi KobilCtapi ReinerSctCtapi CherryCtapi")]
        [InlineData("CHYCTAPISP.DLL CT32.DLL", "KobilCtapi CherryCtapi")]
        public void DriversAreProbedInOrder(string present, string drivers)
        {
            // A fresh copy of the program in a folder of its own, with the stand-in under the names given, probed in
            // a domain of its own: the runtime remembers a DLL it once failed to load.
            string dir = Path.Combine(Path.GetTempPath(), "ctapi-" + Guid.NewGuid().ToString("N"));
            // A GUID-named folder keeps repeated or parallel runs from sharing driver files.
            Directory.CreateDirectory(dir);
            AppDomain domain = null;
            try
            {
                string bin = AppDomain.CurrentDomain.BaseDirectory;
                // Only the program is copied. Every driver name is a copy of the same DLL, so the
                // set of names present is the only thing that differs between rows.
                File.Copy(Path.Combine(bin, "Security.exe"), Path.Combine(dir, "Security.exe"));
                foreach (string name in present.Split(' '))
                    File.Copy(Path.Combine(bin, "CTPCSC32.DLL"), Path.Combine(dir, name));
                // The domain's ApplicationBase is the test bin folder, so the program's references
                // resolve from there. The program assembly itself is loaded by path from the
                // temporary folder.
                domain = AppDomain.CreateDomain("ctapi", null, new AppDomainSetup { ApplicationBase = bin });
                // Domain data carries plain strings across the boundary: the callback reads the
                // path from "program" and writes its answer to "drivers".
                domain.SetData("program", Path.Combine(dir, "Security.exe"));
                domain.DoCallBack(ProbeDrivers);
                Assert.Equal(drivers, (string)domain.GetData("drivers"));
            }
            finally
            {
                // The domain is null if creation failed, so it is unloaded only if it exists, and
                // always before the folder is deleted.
                if (domain != null)
                    AppDomain.Unload(domain);
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Runs inside the separate domain, so it is static and gets its input only from domain
        /// data. It loads the copied program by file path and calls the public static
        /// InitializeDrivers. It then reads the private static s_Drivers list and reports the
        /// entries' type names, space-separated and in list order: four names for the first row,
        /// two for the second.
        /// </summary>
        static void ProbeDrivers()
        {
            Assembly program = Assembly.LoadFile((string)AppDomain.CurrentDomain.GetData("program"));
            Type reader = program.GetType("AlleLio.Cryptography.SmartCard.Ctapi.CtapiReader");
            reader.GetMethod("InitializeDrivers").Invoke(null, null);
            // The field is private and static, hence NonPublic | Static; ArrayList is untyped, so
            // its items are cast to object before their types are read.
            ArrayList list = (ArrayList)reader.GetField("s_Drivers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            AppDomain.CurrentDomain.SetData("drivers", string.Join(" ", list.Cast<object>().Select(d => d.GetType().Name)));
        }

        /// <summary>A driver that answers every command with the same reply.</summary>
        class Driver : ICtapiDriver
        {
            /// <summary>
            /// Copied into the response buffer for every CtData call, whatever the command.
            /// </summary>
            public byte[] Reply;
            /// <summary>
            /// Return code of CtData: zero unless a test sets it.
            /// </summary>
            public sbyte Result;
            /// <summary>
            /// The destination address of the last CtData call, as it was on entry.
            /// </summary>
            public byte Dad;

            /// <summary>
            /// Init and close always report success; no test needs them to fail.
            /// </summary>
            public sbyte CtInit(ushort ctn, ushort pn) { return 0; }
            public sbyte CtClose(ushort ctn) { return 0; }

            /// <summary>
            /// Records the incoming destination, copies Reply into the caller's buffer and sets
            /// lenr to its length. It then sets sad to the old destination and dad to 2 before
            /// returning Result.
            /// </summary>
            public sbyte CtData(ushort ctn, ref byte dad, ref byte sad, ushort lenc, byte[] command, ref ushort lenr, byte[] response)
            {
                Dad = dad;
                // The response buffer must be at least Reply.Length long, or Array.Copy throws.
                Array.Copy(Reply, response, Reply.Length);
                lenr = (ushort)Reply.Length;
                sad = dad;
                dad = 2;
                return Result;
            }
        }

        /// <summary>
        /// Creates a CtapiReader without running any constructor, so no driver is loaded. It then
        /// writes the scripted driver into the private i_Ctapi field; every other field keeps its
        /// default value.
        /// </summary>
        static CtapiReader ReaderOn(Driver driver)
        {
            CtapiReader reader = (CtapiReader)FormatterServices.GetUninitializedObject(typeof(CtapiReader));
            typeof(CtapiReader).GetField("i_Ctapi", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(reader, driver);
            return reader;
        }

        /// <summary>How CtapiReader reads the terminal's status bytes.</summary>
        [Theory]
        [InlineData("CardInserted", "8001059000", "True")]
        [InlineData("CardInserted", "8001009000", "False")]
        [InlineData("CardInserted", "8001056200", "False")]
        [InlineData("CardInserted", "80010590", "False")]
        [InlineData("GetAtr", "3BFF18009001", "3BFF1800")]
        [InlineData("GetAtr", "6201", "-")]
        [InlineData("ResetCT", "9000", "True")]
        [InlineData("ResetCT", "9001", "False")]
        [InlineData("TestPinpad", "6900", "False")]
        [InlineData("TestPinpad", "6400", "True")]
        public void TerminalStatusBytes(string job, string reply, string expected)
        {
            // Every call gets the same reply, so each row tests one job against one answer.
            // CardInserted is true only for 8001059000; a changed middle byte, a changed trailing
            // status or a dropped last byte makes it false. GetAtr turns 3BFF18009001 into
            // 3BFF1800, dropping the last two bytes, and gives null for a two-byte reply.
            Driver driver = new Driver { Reply = XiBinary.FromHexString(reply) };
            CtapiReader reader = ReaderOn(driver);
            string result;
            switch (job)
            {
                case "CardInserted": result = reader.CardInserted.ToString(); break;
                // GetAtr is called twice here; the scripted driver replies the same both times, so
                // the two calls agree.
                case "GetAtr": result = reader.GetAtr() == null ? "-" : XiBinary.ToHexString(reader.GetAtr()); break;
                case "ResetCT": result = reader.ResetCT().ToString(); break;
                default: result = reader.TestPinpad().ToString(); break;
            }
            Assert.Equal(expected, result);
            // Every terminal job is addressed to destination 1, whatever the reply.
            Assert.Equal(1, driver.Dad);
        }

        /// <summary>Send goes to the card (dad 0); a driver error becomes an exception naming code and driver.</summary>
        [Fact]
        public void SendAddressesTheCardAndDriverErrorsThrow()
        {
            Driver driver = new Driver { Reply = XiBinary.FromHexString("9000") };
            CtapiReader reader = ReaderOn(driver);
            // Send returns the driver's reply as it came.
            Assert.Equal("9000", XiBinary.ToHexString(reader.Send(XiBinary.FromHexString("00A4040C06D27600006601"))));
            // The card is destination 0, unlike the terminal jobs above.
            Assert.Equal(0, driver.Dad);
            // A negative CtData result must surface as a plain Exception. Assert.Throws demands
            // that exact type, not a subclass.
            driver.Result = -10;
            Exception e = Assert.Throws<Exception>(() => reader.Send(XiBinary.FromHexString("00B0000000")));
            // The message carries the code and the driver's full type name, here the nested test
            // type.
            Assert.Equal("CT_data ist fehlgeschlagen. Fehlercode: -10 Treiber: " + typeof(Driver).FullName, e.Message);
        }

        /// <summary>A bare status counts as success only as 90 00 or 90 01; longer answers pass unchecked.</summary>
        [Theory]
        [InlineData("9000", true)]
        [InlineData("9001", true)]
        [InlineData("9002", false)]
        [InlineData("63C2", false)]
        [InlineData("90", false)]
        [InlineData("", false)]
        [InlineData("6F0884066A82", true)]
        public void IsSuccess(string answer, bool success)
        {
            // The provider is created without a constructor. IsSuccess is looked up on
            // XiPcscCtapiSigner and invoked on the provider, which requires the provider to be an
            // XiPcscCtapiSigner.
            object provider = FormatterServices.GetUninitializedObject(typeof(XiCtapiSeccosProvider));
            MethodInfo isSuccess = typeof(XiPcscCtapiSigner).GetMethod("IsSuccess", BindingFlags.NonPublic | BindingFlags.Instance);
            // An empty row is passed as null, and null must count as failure. Among bare answers,
            // 90 00 and 90 01 succeed; 90 02, 63 C2 and the single byte 90 fail. The six-byte row
            // succeeds.
            Assert.Equal(success, (bool)isSuccess.Invoke(provider, new object[] { answer.Length == 0 ? null : XiBinary.FromHexString(answer) }));
        }
    }
}
