/*
 * Drives the Tix client through the program's tix commands against the services fixture, whose
 * server keeps its last reply in base64 and a Tix ledger that tests can credit. Besides the
 * commands, the tests build and read the signed envelopes directly, in their XML-in-ASN and binary
 * forms, check replies against the service certificate, and map each ValidationResult to its
 * exception. The Collection attribute shares one ServicesFixture with the other tests of the
 * Services collection and keeps them from running in parallel, so LastAnswer belongs to the
 * command just run.
 */
using System;
using System.IO;
using System.Linq;
using AlleLio.Cryptography;
using AlleLio.Cryptography.X509;
using AlleLio.Tix;
using AlleLio.Tix.Exceptions;
using Org.BouncyCastle.Pkcs;
using Xunit;

namespace Security.Tests
{
    /// <summary>`tix-account`, `tix`, `tix-bookings` and the rules of the Tix envelope, the reply check and the client's helpers.</summary>
    [Collection("Services")]
    public class TixTests
    {
        readonly ServicesFixture f;
        readonly string tixUrl;

        public TixTests(ServicesFixture fixture)
        {
            f = fixture;
            tixUrl = f.Url + "TixService/TixService.asmx";
        }

        /// <summary>Certificate and PKCS#12 are made; Mono's btls cannot read the certificate (its country is a GeneralString), so the install is refused.</summary>
        [Fact]
        public void TixAccountMakesCertificateAndPkcs12()
        {
            string dir = f["account"];
            // Exit code 1 comes from the refused install; the certificate and PKCS#12 files are
            // written before it.
            string output = f.Security(1, "tix-account", "kunde4711", "kunde@example.org", "geheim", dir);
            Assert.Contains("(Name (CN): kunde4711; Organisation: AlleLio GmbH - Private Zertifikate (www.allelio.example); Land: DE; E-Mail: kunde@example.org", output);
            Assert.Contains("error: ApplicationException: Der private Schlüssel des Zertifikats konnte nicht installiert werden. >> Unable to decode certificate.", output);
            var certificate = new Certificate(Path.Combine(dir, "kunde4711.cer"));
            // The certificate is self-signed: it verifies with its own key.
            Assert.True(certificate.Verify(certificate));
            var p12 = new Pkcs12Store(File.OpenRead(Path.Combine(dir, "kunde4711.p12")), "geheim".ToCharArray());
            // Single fails unless the file holds exactly one key entry.
            string alias = p12.Aliases.Cast<string>().Single(a => p12.IsKeyEntry(a));
            // Its certificate is byte for byte the one in the .cer file.
            Assert.Equal(certificate.Binary, p12.GetCertificate(alias).Certificate.GetEncoded());
        }

        [Fact]
        public void TixRepliesOfTheStandInEndInTheSignatureError()
        {
            // Withdraw and switch both reach the server and fail at the check of its reply's
            // signature.
            Assert.Contains("error: SignatureException: Signatur konnte nicht geprüft werden.", f.Security(1, "tix", tixUrl, "c1", f["client.pem"], "withdraw", "5"));
            Assert.Contains("error: SignatureException: Signatur konnte nicht geprüft werden.", f.Security(1, "tix", tixUrl, "c1", f["client.pem"], "switch", "on"));
            // a packed exception is thrown before the reply's signature is checked
            Assert.Contains("error: AccountException: Das Konto c9 ist nicht bekannt.", f.Security(1, "tix", tixUrl, "c9", f["client.pem"], "session", "open"));
        }

        [Fact]
        public void TixBookingsEndsInMonosMissingOleDb()
        {
            // after the error line Mono's finalizer of the half-made OleDbConnection ends the process
            Assert.Contains("error: NotImplementedException: OleDb is not implemented.", f.Security(-1, "tix-bookings", "c1"));
        }

        /// <summary>Behind the reply check: a signed withdrawal without balance is refused, with balance it is booked.</summary>
        [Fact]
        public void SignedWithdrawalIsAnsweredByBalance()
        {
            // Runs the command, which fails at the reply check with exit code 1, then decodes the
            // server's last reply directly, without that check.
            Func<TixResponse> withdraw = () =>
            {
                f.Security(1, "tix", tixUrl, "c1", f["client.pem"], "withdraw", "5");
                return (TixResponse)new NetworkDataPackageAsnXml(NetworkDataType.RESPONSE, Convert.FromBase64String(f.Server.LastAnswer), typeof(TixResponse)).Userdata;
            };
            TixResponse refused = withdraw();
            // Before the credit, c1 has no balance to cover 5, so the withdrawal is refused.
            Assert.Equal(ValidationResult.NoMoney, refused.Validation);
            Assert.IsType<OutOfTixException>(ValidationExceptionFactory.Create(refused));
            f.Server.Tix.Credit("c1", 7);
            TixResponse booked = withdraw();
            Assert.Equal(ValidationResult.OK, booked.Validation);
            // 7 credited minus 5 withdrawn leaves 2.
            Assert.Equal(2, booked.Tix);
        }

        [Fact]
        public void XmlEnvelopeRoundTrip()
        {
            // The account name is given both as the envelope's AccountID and in the request;
            // reading back needs the payload type.
            var request = new NetworkDataPackageAsnXml(new TixRequest { AccountID = "acc", TixNumber = 2.5, Ticks = 42, AlwaysWithdraw = true }, "acc");
            var read = new NetworkDataPackageAsnXml(NetworkDataType.AccountID, request.SignedData.Binary, typeof(TixRequest));
            var tix = (TixRequest)read.Userdata;
            // 42L and 2.5 match the long and double properties: boxed values compare equal only
            // with their own type.
            Assert.Equal(new object[] { "acc", "acc", 2.5, 42L, true }, new object[] { read.AccountID, tix.AccountID, tix.TixNumber, tix.Ticks, tix.AlwaysWithdraw });

            var reply = new NetworkDataPackageAsnXml(new TixResponse { Validation = ValidationResult.Timeout, Comment = "spät", Tix = 3 }, null, "acc");
            var answer = (TixResponse)new NetworkDataPackageAsnXml(NetworkDataType.RESPONSE, reply.SignedData.Binary, typeof(TixResponse)).Userdata;
            // 3.0 is written as a double because Tix is compared as a boxed double.
            Assert.Equal(new object[] { ValidationResult.Timeout, "spät", 3.0 }, new object[] { answer.Validation, answer.Comment, answer.Tix });

            // With no payload but an exception, reading the envelope rethrows that exception type
            // with its message.
            var fault = new NetworkDataPackageAsnXml(null, new OutOfTixException("leer"), "acc");
            Assert.Equal("acc", fault.AccountID);
            Assert.Equal("leer", Assert.Throws<OutOfTixException>(() => new NetworkDataPackageAsnXml(NetworkDataType.RESPONSE, fault.SignedData.Binary, typeof(TixResponse))).Message);
        }

        [Fact]
        public void BinaryEnvelopeRoundTrip()
        {
            var request = new NetworkDataPackage(new SwitchRequest { FallbackActive = true, TimeTicks = 7 }, "acc");
            // The binary form is read without a payload type.
            var read = new NetworkDataPackage(NetworkDataType.AccountID, request.SignedData.Binary);
            Assert.Equal("acc", read.AccountID);
            Assert.Equal(7, ((SwitchRequest)read.Userdata).TimeTicks);

            var fault = new NetworkDataPackage(null, new AccountException("gesperrt"), "acc");
            Assert.Equal("acc", fault.AccountID);
            Assert.Equal("gesperrt", Assert.Throws<AccountException>(() => new NetworkDataPackage(NetworkDataType.RESPONSE, fault.SignedData.Binary)).Message);
        }

        /// <summary>The stand-in's reply verifies with its own certificate, not once changed, and never with the Tix server's.</summary>
        [Fact]
        public void ReplyCheckRefusesAChangedReplyAndAnyOtherSigner()
        {
            // With other.pem as client certificate, the reply's text includes SignatureInvalid.
            f.Security(1, "tix", tixUrl, "c1", f["other.pem"], "withdraw", "1");
            byte[] reply = Convert.FromBase64String(f.Server.LastAnswer);
            Assert.True(new Signed(TLVNode.Create(reply)).Verify(f.Service));

            byte[] changed = (byte[])reply.Clone();
            // Replaces the first byte of that text, so only the content changes, not the
            // envelope's structure or lengths.
            changed[IndexOf(changed, System.Text.Encoding.UTF8.GetBytes("SignatureInvalid"))] = (byte)'X';
            Assert.False(new Signed(TLVNode.Create(changed)).Verify(f.Service));

            // The validated reader refuses even the unchanged reply, as it is not signed by the
            // Tix server's certificate.
            Assert.Throws<SignatureException>(() => new ValidatedResponseNetworkDataPackageAsnXml(reply, typeof(TixResponse)));
            // Read without the check, the reply's SignatureInvalid result maps to
            // SignatureException.
            var answer = (TixResponse)new NetworkDataPackageAsnXml(NetworkDataType.RESPONSE, reply, typeof(TixResponse)).Userdata;
            Assert.IsType<SignatureException>(ValidationExceptionFactory.Create(answer));
        }

        /// <summary>
        /// Returns the first offset where part occurs, trying each start in turn; throws if there
        /// is none.
        /// </summary>
        static int IndexOf(byte[] data, byte[] part)
        {
            for (int i = 0; i <= data.Length - part.Length; i++)
                if (data.Skip(i).Take(part.Length).SequenceEqual(part))
                    return i;
            throw new ArgumentException("not found");
        }

        /// <summary>
        /// Each result gives its exception with the Comment as message; OK and the undefined value
        /// 99 both give SessionException with a fixed generic message. GetType is compared exactly,
        /// so Other must give Exception itself.
        /// </summary>
        [Theory]
        [InlineData(ValidationResult.Exception, typeof(TixException), "c")]
        [InlineData(ValidationResult.FallbackDisabled, typeof(SessionException), "c")]
        [InlineData(ValidationResult.NoAccount, typeof(AccountException), "c")]
        [InlineData(ValidationResult.NoMoney, typeof(OutOfTixException), "c")]
        [InlineData(ValidationResult.Other, typeof(Exception), "c")]
        [InlineData(ValidationResult.SignatureInvalid, typeof(SignatureException), "c")]
        [InlineData(ValidationResult.SocketException, typeof(SessionException), "c")]
        [InlineData(ValidationResult.Timeout, typeof(AlleLio.Tix.Exceptions.TimeoutException), "c")]
        [InlineData(ValidationResult.OK, typeof(SessionException), "Es ist ein unbekannter Fehler aufgetreten.")]
        [InlineData((ValidationResult)99, typeof(SessionException), "Es ist ein unbekannter Fehler aufgetreten.")]
        public void ValidationResultBecomesItsException(ValidationResult result, Type type, string message)
        {
            Exception e = ValidationExceptionFactory.Create(new TixResponse { Validation = result, Comment = "c" });
            Assert.Equal(type, e.GetType());
            Assert.Equal(message, e.Message);
        }

        /// <summary>
        /// 1 and 32 are the ends of the allowed length range, 0 and 33 the nearest values outside
        /// it.
        /// </summary>
        [Theory]
        [InlineData(1, true)]
        [InlineData(32, true)]
        [InlineData(0, false)]
        [InlineData(33, false)]
        public void RandomPasswordHasTheLengthAskedFor(int length, bool valid)
        {
            if (!valid)
            {
                Assert.Equal("Length must be between 1 and 32", Assert.Throws<ArgumentException>(() => AccountClient.GetRandomPasswordUsingGUID(length)).Message);
                return;
            }
            string first = AccountClient.GetRandomPasswordUsingGUID(length), second = AccountClient.GetRandomPasswordUsingGUID(length);
            // Only lowercase hex digits, exactly length of them.
            Assert.Matches("^[0-9a-f]{" + length + "}$", first);
            // Only 32-digit results are compared, as short ones can repeat by chance: at length 1,
            // one pair in 16 would.
            if (length == 32)
                Assert.NotEqual(first, second);
        }
    }
}
