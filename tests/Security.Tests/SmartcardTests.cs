/*
 * Puts a card into a PC/SC reader for the program and the smartcard classes to use. SmartcardHost,
 * made once for the class, creates the card's certificate and key with openssl, compiles the
 * SeccosCard program with mcs and makes sure pcscd lists the virtual reader. InsertCard and
 * RemoveCard start or kill the card process and block until PC/SC reports the new reader state;
 * both do nothing if the reader is already in that state, so each test first sets the state it
 * needs instead of relying on test order. Tests run the program through TestSupport.Run, or call
 * the PC/SC and SmartcardManager classes directly.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using AlleLio.Base;
using AlleLio.Cryptography.SmartCard.PcSc;
using Xunit;
using static Security.Tests.TestSupport;

namespace Security.Tests
{
    /// <summary>
    /// The smartcard host for SmartcardTests: Debian's pcscd with the virtual reader of vsmartcard-vpcd
    /// ("Virtual PCD 00 00"), and the SECCOS card stand-in stubs/SeccosCard (built here with mcs) holding a
    /// certificate and RSA key made with openssl, PIN 123456. pcscd runs as root; a pcscd already running is used
    /// and left running.
    /// </summary>
    public class SmartcardHost : TestFolder
    {
        public const string Reader = "Virtual PCD 00 00";
        public const string Pin = "123456";
        /// <summary>
        /// pcscd stays null when a daemon was already running, so Dispose stops only one this
        /// fixture started; card is null while no card process runs.
        /// </summary>
        Process pcscd, card;

        public SmartcardHost() : base("smartcard")
        {
            // The serial 0x5EC0C05 is printed by the cards command as the eight hex digits
            // 05EC0C05.
            MakeCertificate("card", "/C=DE/O=Test/CN=Erika-Mustermann", "-set_serial 0x5EC0C05 -addext keyUsage=critical,nonRepudiation");
            // The source path is quoted in case the repository path holds blanks.
            Run(0, "mcs", "-out:SeccosCard.exe -r:System.Numerics.dll \"" + Path.Combine(RepositoryRoot(), "stubs", "SeccosCard", "SeccosCard.cs") + "\"");
            File.WriteAllText(this["data.txt"], "Rechnung 4711");
            if (!ReaderListed())
            {
                Assert.True(Environment.UserName == "root", "pcscd (Debian package pcscd, with vsmartcard-vpcd) must run as root: start the tests as root or start pcscd first");
                // exec replaces the shell with pcscd, so pcscd.Id is the daemon's own id and the
                // TERM sent in Dispose reaches it.
                pcscd = Process.Start(new ProcessStartInfo("/bin/sh", "-c \"exec pcscd -f > /dev/null 2>&1\"") { UseShellExecute = false });
            }
            // Also runs when pcscd was already up, then ending at once; otherwise it polls 50
            // times every 100 ms, about five seconds, before giving up.
            for (int i = 0; !ReaderListed(); i++)
            {
                if (i == 50)
                    throw new TimeoutException("pcscd does not offer the reader " + Reader + " (Debian packages pcscd and vsmartcard-vpcd)");
                Thread.Sleep(100);
            }
        }

        /// <summary>pcscd is up when its context lists the virtual reader.</summary>
        static bool ReaderListed()
        {
            // Any failure, such as no daemon to connect to yet, counts as not listed, so the
            // polling loop keeps waiting.
            try
            {
                using (SmallSCardResourceManager manager = new SmallSCardResourceManager())
                {
                    ArrayList readers = new ArrayList();
                    manager.EstablishContext(SCardContextScope.System);
                    manager.ListReaders(readers);
                    return readers.Contains(Reader);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// CallerFilePath fills in this source file's path at compile time; two levels up from its
        /// folder tests/Security.Tests is the repository root.
        /// </summary>
        static string RepositoryRoot([CallerFilePath] string source = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "..", ".."));
        }

        /// <summary>Starts the card process and waits until PC/SC reports the card in the reader.</summary>
        public void InsertCard()
        {
            if (card != null)
                return;
            card = Process.Start(new ProcessStartInfo("mono", "SeccosCard.exe --cert card.pem --key card.key --pin " + Pin)
                { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardOutput = true });
            // The card program must announce the insertion on its first output line before the
            // reader is checked.
            string line = card.StandardOutput.ReadLine();
            Assert.True(line != null && line.StartsWith("SeccosCard: inserted"), "card: " + line);
            // The rest of its output is read in the background so a full pipe cannot stall the
            // card process.
            card.StandardOutput.ReadToEndAsync();
            WaitForReader(SCStates.Present);
        }

        /// <summary>Ends the card process (the card leaves the reader) and waits until PC/SC reports the reader empty.</summary>
        public void RemoveCard()
        {
            if (card == null)
                return;
            // card is set to null only after the process has exited, and the wait for an empty
            // reader follows, so the next InsertCard starts a new process.
            card.Kill();
            card.WaitForExit();
            card = null;
            WaitForReader(SCStates.Empty);
        }

        static void WaitForReader(SCStates state)
        {
            using (SmallSCardResourceManager manager = new SmallSCardResourceManager())
            {
                manager.EstablishContext(SCardContextScope.System);
                SCStates eventState;
                for (int i = 0; i < 50; i++)
                {
                    // A zero timeout with Unaware as the known state returns the current state at
                    // once; the loop polls up to 50 times, 100 ms apart, for the wanted flag.
                    if (manager.GetStatusChange(0, Reader, SCStates.Unaware, out eventState) && (eventState & state) != 0)
                        return;
                    Thread.Sleep(100);
                }
                throw new TimeoutException(Reader + " is not " + state);
            }
        }

        public override void Dispose()
        {
            if (card != null)
            {
                card.Kill();
                card.WaitForExit();
            }
            if (pcscd != null)
            {
                // The TERM goes to the daemon itself, which then gets up to five seconds to exit.
                Process.Start("kill", "-TERM " + pcscd.Id).WaitForExit();
                pcscd.WaitForExit(5000);
            }
            // The folder is handed back last, after the card process that worked in it is gone.
            base.Dispose();
        }
    }

    /// <summary>`cards`, `card-pin`, `card-sign`, `card-service`, `check-install` and the rules they rest on.</summary>
    public class SmartcardTests : IClassFixture<SmartcardHost>
    {
        readonly SmartcardHost host;

        public SmartcardTests(SmartcardHost host)
        {
            this.host = host;
        }

        [Fact]
        public void CardsShowsReaderCardCertificateAndTries()
        {
            // Another test may have left the reader empty.
            host.InsertCard();
            string output;
            Assert.Equal(0, Run(out output, "cards"));
            Assert.Contains("reader: " + SmartcardHost.Reader, output);
            Assert.Contains("card in " + SmartcardHost.Reader + ": Seccos, ATR 3BFF1800FF8131FE4565631106400250001005EC0C050500", output);
            Assert.Contains("certificate: Land: DE; Organisation: Test; Name (CN): Erika-Mustermann", output);
            Assert.Contains("serial number: 05EC0C05", output);
            // 3 tries means no wrong PIN has reached this card process.
            Assert.Contains("tries left: 3", output);
        }

        [Fact]
        public void CardsWithoutCardGivesTheCodesMessage()
        {
            // The reader stays listed even with no card, while the command fails with exit code 1.
            host.RemoveCard();
            string output;
            Assert.Equal(1, Run(out output, "cards"));
            Assert.Contains("reader: " + SmartcardHost.Reader, output);
            Assert.Contains("error: Exception: Es steht kein Qualifiziertes Zertifikat zur Verfügung.", output);
        }

        /// <summary>PIN entry and signing are open only to callers signed with the maker's key: each job runs to its gate.</summary>
        [Theory]
        [InlineData("Diese Methode darf nur von AlleLio verwendet werden.", "card-pin", SmartcardHost.Pin)]
        [InlineData("Die Freischaltung ist fehlgeschlagen.", "card-sign", "data.txt", SmartcardHost.Pin, "data.p7s")]
        [InlineData("Die Session wurde nicht akzeptiert, da als Aufrufer eine AlleLio-signierte Software gefordert wird.", "card-service", "pin")]
        [InlineData("Die Session wurde nicht akzeptiert, da als Aufrufer eine AlleLio-signierte Software gefordert wird.", "card-service", "sign", "data.txt", "data.sig")]
        public void PinAndSigningRunToTheRefusal(string refusal, params string[] args)
        {
            host.InsertCard();
            // args[0] is the command; later arguments with a '.' are file names and become paths
            // in the host folder, while the PIN has none and stays as it is.
            for (int i = 1; i < args.Length; i++)
                if (args[i].Contains("."))
                    args[i] = host[args[i]];
            string output;
            Assert.Equal(1, Run(out output, args));
            Assert.True(output.Contains(refusal), output);
            // No job may leave an output file behind.
            Assert.False(File.Exists(host["data.p7s"]) || File.Exists(host["data.sig"]));
            // The card still reports 3 tries, so each refusal came before any PIN reached the
            // card.
            Assert.Equal(0, Run(out output, "cards"));
            Assert.Contains("tries left: 3", output);
        }

        [Theory]
        [InlineData("status")]
        [InlineData("reset")]
        public void CardServiceStatusNeedsNoPin(string request)
        {
            host.InsertCard();
            string output;
            // status and reset run without a PIN and report the one card, its certificate subject
            // and that no PIN was verified.
            Assert.Equal(0, Run(out output, "card-service", request));
            Assert.Contains("cards: 1", output);
            Assert.Contains(SmartcardHost.Reader + ": Land: DE; Organisation: Test; Name (CN): Erika-Mustermann, PIN verified: False", output);
        }

        [Fact]
        public void CheckInstallReportsWhatMonoAnswers()
        {
            string output;
            // Under Mono the service is reported not running both before and after the start
            // attempt, and the command exits with 1.
            Assert.Equal(1, Run(out output, "check-install"));
            Assert.Contains("smartcard service running: False", output);
            Assert.Contains("smartcard service running after start: False", output);
        }

        /// <summary>
        /// The Unknown rows are near misses: the fourth lacks one byte of the first Seccos row, the
        /// fifth differs from it in one digit, and the last is the NetKey3 row with one byte more,
        /// so both length and content decide.
        /// </summary>
        [Theory]
        [InlineData("3BFF1800FF8131FE45656311064002500010A1B2C3D40500C3", "Seccos")]
        [InlineData("3BFF1800FF8131FE4565630D08650764000D0102030406160B", "Seccos")]
        [InlineData("3BFF9600FF8131FE4565631901500280000F0A0B0C0D5012AA", "Seccos")]
        [InlineData("3BFF1800FF8131FE45656311064002500010A1B2C30500C3", "Unknown")]
        [InlineData("3BFF1800FF8131FE45656311064002500011A1B2C3D40500C3", "Unknown")]
        [InlineData("4A86CB259E38854579753903187C38D673DC39B362E6176D", "NetKey3")]
        [InlineData("4A86CB259E38854579753903187C38D673DC39B362E6176D00", "Unknown")]
        public void AtrPicksTheCardOperatingSystem(string atr, string operatingSystem)
        {
            Assert.Equal(operatingSystem, SmartcardManager.GetOperatingSystem(XiBinary.FromHexString(atr)));
        }

        /// <summary>The card counts wrong PINs; PossibleFaultsCount reads the counter from EF 0016.</summary>
        [Fact]
        public void RetryCounterCountsWrongPins()
        {
            // Removing and inserting gives a new card process, so wrong PINs from earlier tests
            // cannot count here and the counter starts at 3.
            host.RemoveCard();
            host.InsertCard();
            try
            {
                SmartcardManager.Initialize(SmartcardManagerMode.PcscEnabled);
                // The first certificate is the card's, as only one card is in the reader.
                XiPcscSigner signer = (XiPcscSigner)SmartcardManager.GetSigner(SmartcardManager.Certificates[0]);
                Assert.Equal(3, signer.PossibleFaultsCount);
                byte[] answer;
                foreach (string expected in new[] { "63C2", "63C1", "63C0", "6983" })
                {
                    // VERIFY with a wrong PIN (format-2 block)
                    signer.Reader.Transmit(XiBinary.FromHexString("002000810826999999FFFFFFFF"), out answer);
                    // The answers run 63C2, 63C1, 63C0 as the three tries are used up, and the
                    // fourth attempt meets the blocked card with a different status.
                    Assert.Equal(expected, XiBinary.ToHexString(answer).ToUpper());
                }
                // Read from the card again, the counter is now 0.
                Assert.Equal(0, signer.PossibleFaultsCount);
            }
            finally
            {
                // The blocked card is removed in any case, so the next InsertCard starts a new
                // card with three tries, which other tests expect.
                SmartcardManager.Dispose();
                host.RemoveCard();
            }
        }

        [Fact]
        public void ReaderReportsCardOutAndIn()
        {
            host.InsertCard();
            using (SmallSCardResourceManager manager = new SmallSCardResourceManager())
            {
                manager.EstablishContext(SCardContextScope.System);
                ArrayList readers = new ArrayList();
                manager.ListReaders(readers);
                Assert.Contains(SmartcardHost.Reader, readers.ToArray());

                // Unaware as the known state makes the first GetStatusChange report the current
                // state straight away.
                SCStateInfo state = new SCStateInfo(SmartcardHost.Reader, SCStates.Unaware);
                Assert.True(manager.GetStatusChange(1000, ref state));
                // Only the Present and Empty flags are compared; other bits of EventState are
                // masked out.
                Assert.Equal(SCStates.Present, state.EventState & (SCStates.Present | SCStates.Empty));
                Assert.Equal("Seccos", SmartcardManager.GetOperatingSystem(state.Atr));
                // The state just seen becomes the known state, so the next wait returns on the
                // removal and reports Changed.
                state.UpdateState();

                host.RemoveCard();
                Assert.True(manager.GetStatusChange(5000, ref state));
                Assert.Equal(SCStates.Changed | SCStates.Empty, state.EventState & (SCStates.Changed | SCStates.Present | SCStates.Empty));
                // With the card gone the ATR is empty.
                Assert.Empty(state.Atr);
                state.UpdateState();

                host.InsertCard();
                Assert.True(manager.GetStatusChange(5000, ref state));
                // The test ends with a card in the reader.
                Assert.Equal(SCStates.Changed | SCStates.Present, state.EventState & (SCStates.Changed | SCStates.Present | SCStates.Empty));
            }
        }
    }
}
