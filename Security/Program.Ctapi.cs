/*
 * Adds a ctapi command for a PIN-pad card reader. The terminal commands open a CtapiReader for the
 * reader whose card holds a given certificate, run one job on it, and always reset and close it
 * afterwards. pin and sign instead find the card over PC/SC, verify the PIN on the pad and, for
 * sign, sign a file.
 */
using System;
using System.IO;
using AlleLio.Base;
using AlleLio.Cryptography;
using AlleLio.Cryptography.SmartCard.Ctapi;
using AlleLio.Cryptography.SmartCard.PcSc;

namespace Security
{
    public static partial class Program
    {
        /// <summary>
        /// Shared by the help text and every usage message, so the syntax is stated in one place.
        /// </summary>
        const string CtapiArgs = "status CERT | reset CERT | send CERT APDU... | data CERT COMMAND... | pin | sign DATAFILE OUTFILE";

        static partial void AddCtapiCommands()
        {
            Add("ctapi", CtapiArgs + "  CT-API PIN-pad reader holding the card of CERT: APDUs to the card (send) and CT-BCS"
                + " commands to the terminal (data) in hex; pin, sign: PIN entry on the pad, card found over PC/SC", Ctapi);
        }

        static int Ctapi(string[] args)
        {
            Need(args, 1, "ctapi " + CtapiArgs);
            switch (args[0])
            {
                case "pin":
                    return CtapiPinPad(null, null);
                case "sign":
                    Need(args, 3, "ctapi sign DATAFILE OUTFILE");
                    return CtapiPinPad(args[1], args[2]);
                case "status":
                case "reset":
                case "send":
                case "data":
                    Need(args, 2, "ctapi " + CtapiArgs);
                    // The reader whose card holds this certificate and which has a PIN pad; otherwise the code's message.
                    CtapiReader reader = new CtapiReader(new Certificate(args[1]));
                    // ResetCT and Close run in finally, so the terminal is reset and released even
                    // when a command fails.
                    try
                    {
                        return CtapiReaderJob(reader, args);
                    }
                    finally
                    {
                        reader.ResetCT();
                        reader.Close();
                    }
                default:
                    // Any other first word is reported together with the full usage.
                    throw new ArgumentException("usage: ctapi " + CtapiArgs);
            }
        }

        static int CtapiReaderJob(CtapiReader reader, string[] args)
        {
            Console.WriteLine("driver: " + reader.Driver.GetType().Name);
            switch (args[0])
            {
                case "status":
                    // Shows terminal and card state, resets the terminal, and shows the ATR and
                    // ICC status again; it then resets once more before reading the certificate
                    // and the remaining PIN tries.
                    Console.WriteLine("terminal: " + CtapiHex(reader.CtInfo()));
                    Console.WriteLine("ICC status: " + CtapiHex(reader.GetIccStatus()));
                    Console.WriteLine("card inserted: " + YesNo(reader.CardInserted));
                    Console.WriteLine("PIN pad: " + YesNo(reader.TestPinpad()));
                    Console.WriteLine("reset CT: " + YesNo(reader.ResetCT()));
                    byte[] atr = reader.GetAtr();
                    Console.WriteLine("ATR: " + CtapiHex(atr) + " (" + SmartcardManager.GetOperatingSystem(atr) + ")");
                    Console.WriteLine("ICC status: " + CtapiHex(reader.GetIccStatus()));
                    reader.ResetCT();
                    Certificate certificate = reader.ReadCertificate();
                    Console.WriteLine("certificate: " + certificate.SubjectName.ValueRepresentationString);
                    Console.WriteLine("  serial number: " + certificate.SerialNumber.ValueHexString);
                    XiCtapiSeccosProvider provider = new XiCtapiSeccosProvider(reader);
                    Console.WriteLine("  tries left: " + provider.PossibleFaultsCount);
                    return 0;
                case "reset":
                    // Resets the card and prints its answer, then resets the terminal and shows
                    // the resulting ICC status.
                    Console.WriteLine("reset ICC: " + CtapiHex(reader.ResetICCwithATR()));
                    Console.WriteLine("reset CT: " + YesNo(reader.ResetCT()));
                    Console.WriteLine("ICC status: " + CtapiHex(reader.GetIccStatus()));
                    return 0;
                default:
                    // send: to the card (dad 0), data: to the terminal (dad 1)
                    for (int i = 2; i < args.Length; i++)
                    {
                        // Each argument after the certificate file is one command, run in order;
                        // the echo shows it upper-cased, and the reply is printed in hex, or as a
                        // dash when null.
                        Console.WriteLine("> " + args[i].ToUpper());
                        byte[] command = XiBinary.FromHexString(args[i]);
                        Console.WriteLine("< " + CtapiHex(args[0] == "send" ? reader.Send(command) : reader.Data(true, command)));
                    }
                    return 0;
            }
        }

        /// <summary>
        /// PIN entry on the pad for the card found over PC/SC (an empty PIN takes the CT-API path when a pad is ready),
        /// then, given a DATAFILE, signing it with the card.
        /// </summary>
        static int CtapiPinPad(string dataFile, string outFile)
        {
            // The job runs inside WithSmartcards, with the certificate taken from CardCertificate.
            return WithSmartcards(() =>
            {
                Certificate certificate = CardCertificate();
                XiSigner signer = new XiSigner(certificate);
                Console.WriteLine("card: " + certificate.SubjectName.ValueRepresentationString);
                Console.WriteLine("PIN pad (CT-API): " + YesNo(signer.IsCtapiReady));
                // An empty password is passed; a null answer means the PIN was accepted, and any
                // other value is the reason it was refused.
                string answer = signer.AlleLiointernalVerifyPassword(string.Empty);
                Console.WriteLine(answer == null ? "PIN accepted" : "PIN not accepted: " + answer);
                // Without a DATAFILE the exit code is the PIN result, 0 or 1; with one, the file
                // is signed and the signature's bytes are written to OUTFILE.
                if (dataFile == null)
                    return answer == null ? 0 : 1;
                Signature signature = signer.SignFile(dataFile);
                File.WriteAllBytes(outFile, signature.Binary);
                Console.WriteLine("signature written: " + outFile + " (" + signature.Binary.Length + " bytes)");
                return 0;
            });
        }

        static string CtapiHex(byte[] data)
        {
            // null becomes a dash, so an absent reply still prints a line.
            return data == null ? "-" : XiBinary.ToHexString(data);
        }
    }
}
