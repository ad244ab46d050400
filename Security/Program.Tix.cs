using System;
using System.Data;
using System.IO;

using AlleLio.Cryptography;
using AlleLio.Net;
using AlleLio.Tix;
using AlleLio.Tix.Exceptions;
using AlleLio.Tix.XiTixService;

using Org.BouncyCastle.Pkcs;

namespace Security
{
    public static partial class Program
    {
        static partial void AddTixCommands()
        {
            Add("tix-account", "ACCOUNT EMAIL PASSWORD OUTDIR  create a Tix account certificate and PKCS#12, check that it signs", TixAccount);
            Add("tix", "URL ACCOUNT CERT withdraw N | session open|close | switch on|off  call the Tix service", Tix);
            Add("tix-bookings", "ACCOUNT  read an account's Tix bookings (OLE DB)", TixBookings);
        }

        static int TixAccount(string[] args)
        {
            Need(args, 4, "tix-account ACCOUNT EMAIL PASSWORD OUTDIR");
            AccountClient client = new AccountClient();
            Certificate certificate;
            Pkcs12Store store = client.GenerateTixCertificate(args[0], args[1], out certificate);
            Directory.CreateDirectory(args[3]);
            string p12 = Path.Combine(args[3], args[0] + ".p12");
            string cer = Path.Combine(args[3], args[0] + ".cer");
            client.SavePKCS12(p12, args[2], store);
            File.WriteAllBytes(cer, certificate.Binary);
            Console.WriteLine("certificate: " + cer + " (" + certificate.SubjectName.ValueRepresentationString + ", valid until " + certificate.ValidNotAfter + ")");
            Console.WriteLine("PKCS#12:     " + p12);
            try
            {
                // the product's installer with the password (the one without asks in a dialog)
                CertificateStore.InstallP12(File.ReadAllBytes(p12), args[2]);
                AlleLio.Cryptography.XiSigner.Initialize(true);
                AccountClient.TestCertificate(certificate, null);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("error: " + e.GetType().Name + ": " + Tools.GetErrorMessage(e).Replace("\n", " "));
                return 1;
            }
            finally
            {
                AlleLio.Cryptography.XiSigner.Close();
            }
            Console.WriteLine("signing test: the certificate's key in the store signs");
            return 0;
        }

        static int Tix(string[] args)
        {
            const string usage = "tix URL ACCOUNT CERT withdraw N | session open|close | switch on|off";
            Need(args, 5, usage);
            TixService service = new TixService();
            service.Url = args[0];
            LoginData login = new LoginData();
            login.AccountID = args[1];
            login.AccountCertificate = new Certificate(args[2]);
            AlleLio.Cryptography.XiSigner.Initialize(true);
            try
            {
                switch (args[3] + " " + (args[3] == "withdraw" ? "" : args[4]))
                {
                    case "withdraw ":
                        TixRequest withdraw = new TixRequest();
                        withdraw.AccountID = login.AccountID;
                        withdraw.TixNumber = double.Parse(args[4], System.Globalization.CultureInfo.InvariantCulture);
                        withdraw.Ticks = DateTime.Now.Ticks;
                        TixResponse tix = (TixResponse)new ValidatedResponseNetworkDataPackageAsnXml(
                            service.TixWithdraw(new SignedRequestNetworkDataPackageAsnXml(withdraw, login, null, false).SignedData.Binary),
                            typeof(TixResponse)).Userdata;
                        if (tix.Validation != ValidationResult.OK)
                            throw ValidationExceptionFactory.Create(tix);
                        Console.WriteLine("withdrawn " + withdraw.TixNumber + " Tix, balance " + tix.Tix);
                        return 0;
                    case "session open":
                    case "session close":
                        SessionRequest session = new SessionRequest();
                        session.Open = args[4] == "open";
                        session.SessionID = Guid.NewGuid();
                        SessionResponse state = (SessionResponse)new ValidatedResponseNetworkDataPackageAsnXml(
                            service.TixSession(new SignedRequestNetworkDataPackageAsnXml(session, login, null, false).SignedData.Binary),
                            typeof(SessionResponse)).Userdata;
                        Console.WriteLine("session " + session.SessionID + " " + args[4] + ": balance " + state.Tix + ", postpaid " + state.Postpaid);
                        return 0;
                    case "switch on":
                    case "switch off":
                        SwitchRequest fallback = new SwitchRequest();
                        fallback.FallbackActive = args[4] == "on";
                        fallback.TimeTicks = DateTime.Now.Ticks;
                        SwitchResponse switched = (SwitchResponse)new ValidatedResponseNetworkDataPackageAsnXml(
                            service.Switch(new SignedRequestNetworkDataPackageAsnXml(fallback, login, null, false).SignedData.Binary),
                            typeof(SwitchResponse)).Userdata;
                        Console.WriteLine("fallback " + args[4] + ": " + (switched.Success ? "accepted" : "refused"));
                        return 0;
                    default:
                        throw new ArgumentException("usage: " + usage);
                }
            }
            catch (ArgumentException)
            {
                throw;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("error: " + e.GetType().Name + ": " + Tools.GetErrorMessage(e).Replace("\n", " "));
                return 1;
            }
            finally
            {
                AlleLio.Cryptography.XiSigner.Close();
            }
        }

        static int TixBookings(string[] args)
        {
            Need(args, 1, "tix-bookings ACCOUNT");
            TixBookingsDataSet bookings = new TixDataAdapter().GetTixBookings(args[0]);
            foreach (DataTable table in bookings.Tables)
            {
                Console.WriteLine(table.TableName + ": " + table.Rows.Count + " rows");
                foreach (DataRow row in table.Rows)
                    Console.WriteLine("  " + string.Join(", ", row.ItemArray));
            }
            return 0;
        }
    }
}
