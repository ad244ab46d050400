/*
 * Runs the tool's window commands, whose output is the shown form printed as indented text, and
 * drives the PIN dialog's user controls directly. "--close" shuts the window after it has been
 * printed, and run results are compared through their output and error text. The control tests
 * reach private child controls by name through Find, then set values or click buttons and read
 * back the public or reflected results. CryptoData is the class fixture that supplies the
 * certificates and the data file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AlleLio.Cryptography.Controls;
using Xunit;
using static Security.Tests.TestSupport;

namespace Security.Tests
{
    /// <summary>`view-cert`, `view-asn1`, `pin-dialog` and the rules of the PIN dialog's controls.</summary>
    public class WindowTests : IClassFixture<CryptoData>
    {
        readonly CryptoData data;

        public WindowTests(CryptoData data)
        {
            this.data = data;
        }

        static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches all nested children and takes the first match. A missing name throws
            // IndexOutOfRangeException, and a control of another type throws InvalidCastException.
            return (T)parent.Controls.Find(name, true)[0];
        }

        [Fact]
        public void ViewCertShowsTheFieldsAndThePath()
        {
            string output, error;
            Assert.Equal(0, Run(out output, out error, "view-cert", data["ee.pem"], data["ca.pem"], "--close"));
            // The path is printed as a tree with two more spaces per level, with the issuing CA
            // above the end-entity certificate.
            Assert.Contains("path:\n  Test-CA\n    Max-Muster\n[Zertifikat]\n", output);
            Assert.Contains("  Inhaber: Land: DE; Organisation: Muster-AG; Name (CN): Max-Muster\n", output);
            Assert.Contains("  Seriennummer: 1267\n", output);
            Assert.Contains("  Qualifiziertes Zertifikat: ja\n", output);
            Assert.Contains("  OCSP-Adresse: http://127.0.0.1:18888/ocsp\n", output);
        }

        [Fact]
        public void ViewAsn1ShowsTheTree()
        {
            string output, error;
            Assert.Equal(0, Run(out output, out error, "view-asn1", data["ee.der"], "--close"));
            // StartsWith pins the exact opening of the ASN.1 tree, including the nesting depth of
            // each element.
            Assert.StartsWith("[ee.der]\n  SEQUENCE\n    SEQUENCE\n      Kontext [0]\n        INTEGER: 2\n      INTEGER: 4711\n", output);
            Assert.Contains("OBJECT IDENTIFIER: Schlüsselverwendung", output);
        }

        [Theory]
        [InlineData("", "operations left: 1\ntime left:       00:00:00")]
        [InlineData("--signatures 5", "operations left: 5\ntime left:       00:00:00")]
        [InlineData("--minutes 45", "operations left: time-limited (BOOLEAN true)\ntime left:       00:45:00")]
        [InlineData("--unlimited", "operations left: unlimited (BOOLEAN false)\ntime left:       00:00:00")]
        public void PinDialogReturnsThePinAndThePeriod(string period, string expected)
        {
            string output, error;
            // The arguments are joined with '|' and then split, so the reader name keeps its
            // spaces. The period's spaces become separators, so "--signatures 5" yields
            // "--signatures" and "5".
            string[] args = ("pin-dialog|" + data["ee.pem"] + "|" + data["data.txt"] + "|--reader|Virtual PCD 00 00|--faults|3|--pin|4711"
                + (period.Length > 0 ? "|" + period.Replace(' ', '|') : "")).Split('|');
            // error is the assert message, so a failing run shows the tool's error text.
            Assert.True(0 == Run(out output, out error, args), error);
            Assert.Contains("[Signaturanfrage bearbeiten]\n  Zu signierendes Dokument: data.txt  (binary)\n  field: Rechnung 4711\n", output);
            Assert.Contains("  [Virtual PCD 00 00]\n    Inhaber: Land: DE; Organisation: Muster-AG; Name (CN): Max-Muster\n", output);
            Assert.Contains("    Mögliche Fehlversuche:\n    3\n", output);
            // openssl dgst -r prints the hex digest first, so its first 64 characters,
            // upper-cased, are the SHA-256 value the dialog must show.
            Assert.Contains("Hashwert\n         " + data.Run(0, "openssl", "dgst -sha256 -r data.txt").Substring(0, 64).ToUpperInvariant() + "\n", output);
            Assert.Contains("button: Freischalten (disabled)\n", output);
            // Each period maps to a count and a time. For example, "--minutes 45" gives a
            // time-limited count and 00:45:00, while the default gives one operation.
            Assert.Contains("pin:             4711\n" + expected + "\n", output);
        }

        [Fact]
        public void PinDialogCancelGivesTheCancelException()
        {
            string output, error;
            // Cancelling makes the command exit 1, with the cancel exception on the error stream.
            Assert.Equal(1, Run(out output, out error, "pin-dialog", data["ee.pem"], data["data.txt"], "--cancel"));
            Assert.Contains("[Signaturanfrage bearbeiten]", output);
            Assert.Contains("error: PinVerificationCanceledException: Die Freischaltung wurde durch den Benutzer abgebrochen.", error);
        }

        [Fact]
        public void PinRequestThroughTheClientStopsAtTheStrongNameCheck()
        {
            string output, error;
            // With "--client" the request fails at the caller check before any dialog is shown, as
            // the DoesNotContain assert shows.
            Assert.Equal(1, Run(out output, out error, "pin-dialog", data["ee.pem"], data["data.txt"], "--pin", "4711", "--client"));
            Assert.DoesNotContain("[Signaturanfrage bearbeiten]", output);
            Assert.Contains("da als Aufrufer eine AlleLio-signierte Software gefordert wird.", error);
        }

        [Fact]
        public void PinControlNeedsAPinForOkay()
        {
            using (Form form = new Form())
            {
                PinControl pinControl = new PinControl();
                form.Controls.Add(pinControl);
                // PerformClick raises Click only when the button can be selected, which needs it
                // to be visible. That is why the form is shown before the digits are clicked.
                form.Show();
                Button okay = Find<Button>(pinControl, "i_OkayButton");
                TextBox pin = Find<TextBox>(pinControl, "i_PinTextBox");
                Assert.False(okay.Enabled);
                foreach (string digit in new[] { "4", "7", "1", "1" })
                    Find<Button>(pinControl, "i_" + digit + "Button").PerformClick();
                Assert.Equal("4711", pin.Text);
                Assert.Equal('*', pin.PasswordChar);
                Assert.True(okay.Enabled);
                // Clearing the text disables Okay again, so the rule follows the text rather than
                // the clicks.
                pin.Text = "";
                Assert.False(okay.Enabled);
            }
        }

        [Theory]
        [InlineData("i_OnceRadioButton", 0, 1L, 0)]
        [InlineData("i_CountRadioButton", 5, 5L, 0)]
        [InlineData("i_TimeRadioButton", 45, -2L, 45)]
        [InlineData("i_UnlimitedRadioButton", 0, -1L, 0)]
        public void VerificationPeriodChoices(string choice, int number, long operationsLeft, int minutesLeft)
        {
            // OperationsLeft encodes the choice. Once gives 1, a count gives the count (such as
            // 5), time-limited gives -2 and unlimited gives -1.
            VerificationPeriodControl period = new VerificationPeriodControl();
            Find<RadioButton>(period, choice).Checked = true;
            NumericUpDown count = Find<NumericUpDown>(period, "i_CountUpDown");
            NumericUpDown minutes = Find<NumericUpDown>(period, "i_MinutesUpDown");
            Assert.Equal(choice == "i_CountRadioButton", count.Enabled);
            Assert.Equal(choice == "i_TimeRadioButton", minutes.Enabled);
            // The number goes into whichever up-down is enabled, and for the other choices it
            // stays at 0.
            if (number > 0)
                (count.Enabled ? count : minutes).Value = number;
            Assert.Equal(operationsLeft, period.OperationsLeft);
            Assert.Equal(TimeSpan.FromMinutes(minutesLeft), period.TimeLeft);
        }

        [Theory]
        [InlineData("i_NeverRadioButton", null, "0", 0.0, false)]
        [InlineData("i_AllwaysRadioButton", null, "100", 100.0, false)]
        [InlineData("i_RandomRadioButton", "4,5", "4,5", 4.5, true)]
        [InlineData("i_RandomRadioButton", "viel", "viel", 100.0, true)]
        public void CardLimitsPercentage(string choice, string typed, string shown, double percentage, bool editable)
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Sets a culture that uses a comma as the decimal separator, so "4,5" is read as 4.5.
            // Non-numeric text such as "viel" gives 100.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                CardLimitsControl limits = new CardLimitsControl();
                // Checking Never first gives every row the same start, so checking the chosen
                // button is a real change that updates the box.
                Find<RadioButton>(limits, "i_NeverRadioButton").Checked = true;
                Find<RadioButton>(limits, choice).Checked = true;
                TextBox box = Find<TextBox>(limits, "i_RandomTestTextBox");
                if (typed != null)
                    box.Text = typed;
                Assert.Equal(shown, box.Text);
                Assert.Equal(editable, box.Enabled);
                // RandomTestPercentage is non-public and is read through reflection. A rename
                // makes GetProperty return null.
                PropertyInfo property = typeof(CardLimitsControl).GetProperty("RandomTestPercentage", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.Equal(percentage, (double)property.GetValue(limits));
            }
            finally
            {
                // Restores the thread's culture even when an assert fails, so later tests on the
                // same thread are not affected.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
