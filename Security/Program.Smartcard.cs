/*
 * Implements smartcard commands: listing readers and cards, checking a PIN, signing with a card,
 * sending requests to the smartcard service, and checking the installation. Every command except
 * check-install runs inside WithSmartcards. That wrapper initialises XiSigner, turns errors that
 * wrap a cause into a printed message with status 1, and always closes XiSigner and disposes
 * SessionManager afterwards. CardCertificate chooses the card to use, taking the first certificate
 * XiSigner reports. check-install uses InstallationTester only and folds its checks into one exit
 * status.
 */
using System;
using System.Collections;
using System.IO;
using AlleLio.Cryptography;
using AlleLio.Cryptography.SmartCard;
using AlleLio.Cryptography.SmartCard.PcSc;
using AlleLio.SignService;

namespace Security
{
    public static partial class Program
    {
        static partial void AddSmartcardCommands()
        {
            Add("cards", "  readers, cards (ATR, operating system), certificates and PIN tries left (PC/SC)", Cards);
            Add("card-pin", "PIN  check the card's PIN (tries left before and after)", CardPin);
            Add("card-sign", "DATAFILE PIN OUTFILE  sign a file with the card (CMS)", CardSign);
            Add("card-service", "status | reset | pin | sign DATAFILE OUTFILE [TYPE]  requests to the smartcard service", CardService);
            Add("check-install", "  check the smartcard service and the root certificates (InstallationTester)", CheckInstall);
        }

        /// <summary>
        /// Starts the smartcard system as the configuration (section SmartcardService) says, runs the job, ends the
        /// monitor thread and removes the session key file (.xikey) a request wrote. A refusal is printed with its
        /// causes, e.g. the Session's strong-name check behind a PIN request.
        /// </summary>
        static int WithSmartcards(Func<int> job)
        {
            try
            {
                // Each command initialises XiSigner afresh here, and the finally below ends it
                // again.
                XiSigner.Initialize(false);
                return job();
            }
            catch (Exception e) when (e.InnerException != null && !(e is System.Reflection.TargetInvocationException) && !(e is TypeInitializationException))
            {
                // Only exceptions with an inner exception reach this handler, and
                // TargetInvocationException and TypeInitializationException are excluded; all
                // other exceptions pass to the caller.
                Console.Error.WriteLine("error: " + MessageChain(e));
                return 1;
            }
            finally
            {
                XiSigner.Close();
                // SessionManager.Dispose runs after XiSigner.Close, on both success and failure.
                SessionManager.Dispose();
            }
        }

        /// <summary>The certificate of the (first) card; without a card the code's own message.</summary>
        static Certificate CardCertificate()
        {
            Certificate[] certificates = XiSigner.Certificates;
            // With several cards, the first entry in XiSigner.Certificates is used; with none,
            // GetRandomQualifiedCertificate decides the outcome.
            return certificates.Length > 0 ? certificates[0] : XiSigner.GetRandomQualifiedCertificate();
        }

        static int Cards(string[] args)
        {
            return WithSmartcards(() =>
            {
                ArrayList readers = new ArrayList();
                // Readers are listed only when the resource manager exists; otherwise the list
                // stays empty and no reader line is printed.
                if (SmartcardManager.ScardResMgr != null)
                    SmartcardManager.ScardResMgr.ListReaders(readers);
                foreach (string reader in readers)
                    Console.WriteLine("reader: " + reader);
                foreach (Certificate certificate in XiSigner.Certificates)
                {
                    // Expects every card's signer to be an XiPcscSigner. Another type ends the
                    // listing with an InvalidCastException, which has no inner exception and so
                    // passes WithSmartcards' filter uncaught.
                    XiPcscSigner signer = (XiPcscSigner)SmartcardManager.GetSigner(certificate);
                    byte[] atr = signer.Reader.GetAtr();
                    Console.WriteLine("card in " + signer.ReaderName + ": " + SmartcardManager.GetOperatingSystem(atr) + ", ATR " + AlleLio.Base.XiBinary.ToHexString(atr).ToUpper());
                    Console.WriteLine("  certificate: " + certificate.SubjectName.ValueRepresentationString);
                    Console.WriteLine("  serial number: " + certificate.SerialNumber.ValueHexString);
                    Console.WriteLine("  issuer: " + certificate.IssuerName.ValueRepresentationString);
                    Console.WriteLine("  valid: " + certificate.ValidNotBefore.ToString("yyyy-MM-dd") + " - " + certificate.ValidNotAfter.ToString("yyyy-MM-dd"));
                    Console.WriteLine("  qualified: " + certificate.QualifiedCertificateCompliance);
                    Console.WriteLine("  PIN verified: " + signer.Verified);
                    Console.WriteLine("  tries left: " + signer.PossibleFaultsCount);
                }
                // The result is discarded; the call matters only when no card was found.
                CardCertificate();
                return 0;
            });
        }

        static int CardPin(string[] args)
        {
            Need(args, 1, "card-pin PIN");
            return WithSmartcards(() =>
            {
                Certificate certificate = CardCertificate();
                IXiPcscCtapiSigner signer = SmartcardManager.GetSigner(certificate);
                Console.WriteLine("card: " + certificate.SubjectName.ValueRepresentationString);
                // Tries left is read before and after verification, so any change the check causes
                // shows as a difference between the two numbers.
                Console.WriteLine("tries left: " + signer.PossibleFaultsCount);
                string answer = new XiSigner(certificate).AlleLiointernalVerifyPassword(args[0]);
                Console.WriteLine(answer == null ? "PIN accepted" : "PIN not accepted: " + answer);
                Console.WriteLine("tries left: " + signer.PossibleFaultsCount);
                // A null answer from AlleLiointernalVerifyPassword means the PIN was accepted; any
                // other string is printed as the reason and gives status 1.
                return answer == null ? 0 : 1;
            });
        }

        static int CardSign(string[] args)
        {
            Need(args, 3, "card-sign DATAFILE PIN OUTFILE");
            return WithSmartcards(() =>
            {
                Certificate certificate = CardCertificate();
                XiSigner signer = new XiSigner(certificate);
                Console.WriteLine("card: " + certificate.SubjectName.ValueRepresentationString);
                string answer = signer.AlleLiointernalVerifyPassword(args[1]);
                Console.WriteLine(answer == null ? "PIN accepted" : "PIN not accepted: " + answer);
                // SignFile takes the data file by path, and the status is 0 once the signature has
                // been written.
                Signature signature = signer.SignFile(args[0]);
                File.WriteAllBytes(args[2], signature.Binary);
                Console.WriteLine("signature written: " + args[2] + " (" + signature.Binary.Length + " bytes)");
                return 0;
            });
        }

        static int CardService(string[] args)
        {
            Need(args, 1, "card-service status | reset | pin | sign DATAFILE OUTFILE [TYPE]");
            return WithSmartcards(() =>
            {
                SmartcardClient client = new SmartcardClient();
                switch (args[0])
                {
                    case "status":
                        // status asks the service without naming a card, while reset, pin and sign
                        // address the card that CardCertificate picks.
                        PrintStatus(client.GetSmartcardStatus());
                        return 0;
                    case "reset":
                        PrintStatus(client.ResetAndGetStatus(CardCertificate()));
                        return 0;
                    case "pin":
                        PrintStatus(client.VerifyPinAndGetStatus(CardCertificate()));
                        return 0;
                    case "sign":
                        Need(args, 3, "card-service sign DATAFILE OUTFILE [TYPE]");
                        // TYPE defaults to "binary", and the returned bytes are written unchanged.
                        byte[] signature = client.Sign(args.Length > 3 ? args[3] : "binary", File.ReadAllBytes(args[1]), Path.GetFileName(args[1]), CardCertificate(), null, null, false, null);
                        File.WriteAllBytes(args[2], signature);
                        Console.WriteLine("signature written: " + args[2] + " (" + signature.Length + " bytes)");
                        return 0;
                    default:
                        throw new ArgumentException("usage: card-service status | reset | pin | sign DATAFILE OUTFILE [TYPE]");
                }
            });
        }

        static void PrintStatus(SmartcardInfo[] infos)
        {
            Console.WriteLine("cards: " + infos.Length);
            foreach (SmartcardInfo info in infos)
                Console.WriteLine(info.ReaderName + ": " + new Certificate(info.Certificate).SubjectName.ValueRepresentationString + ", PIN verified: " + info.Status);
        }

        static int CheckInstall(string[] args)
        {
            // Starts at 0 and becomes 1 on any failed check. Each check has its own try, so a
            // failure in one does not stop the next.
            int result = 0;
            Console.WriteLine("smartcard service running: " + InstallationTester.SmartCardServiceRunning);
            try
            {
                Console.WriteLine("root certificates installed: " + InstallationTester.CheckRootCertificates());
            }
            catch (Exception e)
            {
                Console.WriteLine("root certificates: " + Message(e));
                result = 1;
            }
            try
            {
                // A failed start is logged by the tester, so the state is read again afterwards.
                InstallationTester.StartSmartCardService();
                bool running = InstallationTester.SmartCardServiceRunning;
                Console.WriteLine("smartcard service running after start: " + running);
                // The status is 1 if the service is still not running after the start attempt.
                if (!running)
                    result = 1;
            }
            catch (Exception e)
            {
                Console.WriteLine("start smartcard service: " + Message(e));
                result = 1;
            }
            return result;
        }
    }
}
