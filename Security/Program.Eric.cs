/*
 * Exposes the ERiC library as a single console command whose second argument picks a function.
 * Eric loads the library from LIBDIR, initialises it, dispatches to one helper with the arguments
 * that follow the function name, and always ends the session in a finally block. Every native call
 * goes through EricResult, which prints the call's name, its code and, on failure, ERiC's error
 * text. The helper's returned code becomes the exit code: 0 for ERIC_OK, 1 otherwise. Helpers that
 * open certificate handles or register callbacks release them again before returning.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using Lannetra.Components.EricWrapper.NativeBindings;
using Lannetra.Components.EricWrapper.NativeBindings.EricTypes;

namespace Security
{
    public static partial class Program
    {
        /// <summary>
        /// Usage text that each subcommand prints through Need or an ArgumentException; its
        /// argument order matches the indexes the helpers use.
        /// </summary>
        const string EricUsage = "eric LIBDIR version [NAME[=VALUE]|-NAME|--reset]...\n"
            + "  | check stnr|id|iban|bic|bufa VALUE | check xml FILE [DATENARTVERSION] | lists DATENARTVERSION FELD\n"
            + "  | stnr ELSTERSTNR | stnr BESCHEIDSTNR LANDNR|- [BUFA] | offices [LANDNR|BUFA|test] | error-text CODE\n"
            + "  | cert show PATH PIN | cert create DIR PIN NAME [EMAIL] | cert change PATH OLDPIN NEWPIN | cert convert PATH PIN\n"
            + "  | process FILE DATENARTVERSION validate|print|send... [--pdf FILE] [--cert PATH PIN]\n"
            + "  | decode FILE [CERTPATH PIN] | th FILE VERFAHREN DATENART VORGANG TESTMERKER|- HERSTELLERID DATENLIEFERANT [VERSIONCLIENT [PUBLICKEY]]\n"
            + "  | answer FILE";

        static partial void AddEricCommands()
        {
            Add("eric", "LIBDIR FUNCTION ARGS...  call the ERiC library LIBDIR/ericapi.dll (FUNCTION: version, check, lists, stnr, offices, error-text, cert, process, decode, th, answer)", Eric);
        }

        static int Eric(string[] args)
        {
            Need(args, 2, EricUsage);
            var eric = new EricNativeBindings(args[0]);
            // LIBDIR is passed as both initialisation paths. A failed initialisation returns 1
            // before the try block, so EricBeende only runs after a successful start.
            if (EricResult(eric, "EricInitialisiere", eric.EricInitialisiere(args[0], args[0])) != EricFehlerCode.ERIC_OK)
                return 1;
            try
            {
                // rest drops LIBDIR and the function name, so each Need count below is relative to
                // the subcommand. For example, "eric LIBDIR check iban X" gives rest = [iban, X],
                // and Need asks for 2.
                var rest = args.Skip(2).ToArray();
                EricFehlerCode rc;
                switch (args[1])
                {
                    case "version": rc = EricVersion(eric, rest); break;
                    case "check": Need(rest, 2, EricUsage); rc = EricCheck(eric, rest); break;
                    case "lists": Need(rest, 2, EricUsage); rc = EricLists(eric, rest); break;
                    case "stnr": Need(rest, 1, EricUsage); rc = EricStnr(eric, rest); break;
                    case "offices": rc = EricOffices(eric, rest); break;
                    case "error-text": Need(rest, 1, EricUsage); rc = EricErrorText(eric, rest[0]); break;
                    case "cert": Need(rest, 3, EricUsage); rc = EricCert(eric, rest); break;
                    case "process": Need(rest, 3, EricUsage); rc = EricProcess(eric, rest); break;
                    case "decode": Need(rest, 1, EricUsage); rc = EricDecode(eric, rest); break;
                    case "th": Need(rest, 7, EricUsage); rc = EricTransferHeader(eric, rest); break;
                    case "answer": Need(rest, 1, EricUsage); rc = EricAnswer(eric, rest[0]); break;
                    // An unknown function throws inside the try, so EricBeende still runs.
                    default: throw new ArgumentException("usage: " + EricUsage);
                }
                return rc == EricFehlerCode.ERIC_OK ? 0 : 1;
            }
            finally
            {
                eric.EricBeende();
            }
        }

        /// <summary>Prints a call's result code, with ERiC's text for it when it is not ERIC_OK.</summary>
        static EricFehlerCode EricResult(EricNativeBindings eric, string call, EricFehlerCode rc)
        {
            string text = null;
            // The error text is fetched only for failures, and an empty text adds nothing to the
            // printed line.
            if (rc != EricFehlerCode.ERIC_OK)
                eric.EricHoleFehlerText(rc, out text);
            Console.WriteLine("{0}: {1} ({2}){3}", call, rc, (int)rc, String.IsNullOrEmpty(text) ? "" : " " + text);
            // The code is returned unchanged, so callers can print and test it in one expression.
            return rc;
        }

        static EricFehlerCode EricVersion(EricNativeBindings eric, string[] settings)
        {
            string xml;
            var rc = EricResult(eric, "EricVersion", eric.EricVersion(out xml));
            Console.WriteLine(xml);
            // The system check's code is printed but does not affect the returned code.
            EricResult(eric, "EricSystemCheck", eric.EricSystemCheck());
            foreach (var setting in settings)
            {
                if (setting == "--reset")
                {
                    rc = EricResult(eric, "EricEinstellungAlleZuruecksetzen", eric.EricEinstellungAlleZuruecksetzen());
                    continue;
                }
                // The name is the text before the first '=' after all leading dashes are removed.
                // For "x=1=2" the name is "x", and Substring below yields "1=2" as the value.
                var name = setting.TrimStart('-').Split('=')[0];
                // A leading dash takes precedence: "-x=1" resets x and sets nothing. A bare NAME
                // neither sets nor resets; it is only read back below.
                if (setting.StartsWith("-"))
                    rc = EricResult(eric, "EricEinstellungZuruecksetzen " + name, eric.EricEinstellungZuruecksetzen(name));
                else if (setting.Contains("="))
                    rc = EricResult(eric, "EricEinstellungSetzen " + name, eric.EricEinstellungSetzen(name, setting.Substring(name.Length + 1)));
                string value;
                // Every setting except --reset is read back after its change, so the printed value
                // is what ERiC now holds.
                if (EricResult(eric, "EricEinstellungLesen " + name, eric.EricEinstellungLesen(name, out value)) == EricFehlerCode.ERIC_OK)
                    Console.WriteLine("{0} = {1}", name, value);
            }
            EricResult(eric, "EricEntladePlugins", eric.EricEntladePlugins());
            // rc is the version call's code unless a setting call replaced it; the last setting
            // change wins.
            return rc;
        }

        static EricFehlerCode EricCheck(EricNativeBindings eric, string[] args)
        {
            switch (args[0])
            {
                case "stnr": return EricResult(eric, "EricPruefeSteuernummer " + args[1], eric.EricPruefeSteuernummer(args[1]));
                case "id": return EricResult(eric, "EricPruefeIdentifikationsMerkmal " + args[1], eric.EricPruefeIdentifikationsMerkmal(args[1]));
                case "iban": return EricResult(eric, "EricPruefeIban " + args[1], eric.EricPruefeIban(args[1]));
                case "bic": return EricResult(eric, "EricPruefeBic " + args[1], eric.EricPruefeBic(args[1]));
                case "bufa": return EricResult(eric, "EricPruefeBuFaNummer " + args[1], eric.EricPruefeBuFaNummer(args[1]));
                case "xml":
                    string errors;
                    // The file's text is passed, not its path; DATENARTVERSION is null when the
                    // third argument is absent.
                    var rc = EricResult(eric, "EricCheckXml " + args[1], eric.EricCheckXml(File.ReadAllText(args[1]), args.Length > 2 ? args[2] : null, out errors));
                    // Validation messages are printed only when ERiC returned some.
                    if (!String.IsNullOrEmpty(errors))
                        Console.WriteLine(errors);
                    return rc;
                default: throw new ArgumentException("usage: " + EricUsage);
            }
        }

        static EricFehlerCode EricLists(EricNativeBindings eric, string[] args)
        {
            string xml;
            var rc = EricResult(eric, "EricGetAuswahlListen", eric.EricGetAuswahlListen(args[0], args[1], out xml));
            Console.WriteLine(xml);
            return rc;
        }

        static EricFehlerCode EricStnr(EricNativeBindings eric, string[] args)
        {
            string stnr = args[0], formatted;
            // With one argument, the number is only formatted. With more, it is built first from
            // LANDNR ("-" meaning null) and an optional BUFA.
            if (args.Length > 1)
            {
                var rc = EricResult(eric, "EricMakeElsterStnr", eric.EricMakeElsterStnr(args[0], args[1] == "-" ? null : args[1], args.Length > 2 ? args[2] : null, out stnr));
                // A failed build returns before formatting, so nothing is formatted from the
                // unchanged input.
                if (rc != EricFehlerCode.ERIC_OK)
                    return rc;
                Console.WriteLine(stnr);
            }
            var result = EricResult(eric, "EricFormatStNr", eric.EricFormatStNr(stnr, out formatted));
            Console.WriteLine(formatted);
            return result;
        }

        static EricFehlerCode EricOffices(EricNativeBindings eric, string[] args)
        {
            string xml;
            EricFehlerCode rc;
            // No argument lists land numbers and "test" lists test offices. A four-character
            // argument is taken as a BUFA and looked up directly; any other text is treated as a
            // LANDNR whose offices are listed.
            if (args.Length == 0)
                rc = EricResult(eric, "EricHoleFinanzamtLandNummern", eric.EricHoleFinanzamtLandNummern(out xml));
            else if (args[0] == "test")
                rc = EricResult(eric, "EricHoleTestFinanzaemter", eric.EricHoleTestFinanzaemter(out xml));
            else if (args[0].Length == 4)
                rc = EricResult(eric, "EricHoleFinanzamtsdaten " + args[0], eric.EricHoleFinanzamtsdaten(args[0], out xml));
            else
                rc = EricResult(eric, "EricHoleFinanzaemter " + args[0], eric.EricHoleFinanzaemter(args[0], out xml));
            Console.WriteLine(xml);
            return rc;
        }

        static EricFehlerCode EricErrorText(EricNativeBindings eric, string code)
        {
            int number;
            // Digits are cast straight to the enum, even to a value it does not name. Other text
            // goes to Enum.Parse, which throws for unknown names such as a misspelt ERIC_OK.
            var fehlerCode = int.TryParse(code, out number) ? (EricFehlerCode)number : (EricFehlerCode)Enum.Parse(typeof(EricFehlerCode), code);
            string text;
            var rc = EricResult(eric, "EricHoleFehlerText " + (int)fehlerCode, eric.EricHoleFehlerText(fehlerCode, out text));
            Console.WriteLine("{0} ({1}): {2}", fehlerCode, (int)fehlerCode, text);
            return rc;
        }

        static EricFehlerCode EricCert(EricNativeBindings eric, string[] args)
        {
            switch (args[0])
            {
                case "show":
                    IntPtr handle;
                    uint pinSupport, pinStatus;
                    var rc = EricResult(eric, "EricGetHandleToCertificate", eric.EricGetHandleToCertificate(out handle, out pinSupport, args[1]));
                    // A failed open returns before the try, so the close in the finally only ever
                    // runs on a handle that was opened.
                    if (rc != EricFehlerCode.ERIC_OK)
                        return rc;
                    Console.WriteLine("handle {0}, PIN support {1}", handle, pinSupport);
                    try
                    {
                        // The PIN is checked against the path, and the PIN status is printed
                        // either way. The certificate details are read only when the PIN check
                        // succeeded.
                        rc = EricResult(eric, "EricPruefeZertifikatPin", eric.EricPruefeZertifikatPin(args[1], args[2], 0));
                        EricResult(eric, "EricGetPinStatus", eric.EricGetPinStatus(handle, out pinStatus, 0));
                        Console.WriteLine("PIN status {0}", pinStatus);
                        if (rc != EricFehlerCode.ERIC_OK)
                            return rc;
                        var crypto = new EricVerschluesselungsParameter { ZertifikatHandle = handle, Pin = args[2] };
                        string properties, fingerprint, signature, publicKey;
                        // These two results are printed only; the public-key call decides the
                        // returned code.
                        EricResult(eric, "EricHoleZertifikatEigenschaften", eric.EricHoleZertifikatEigenschaften(crypto, out properties));
                        Console.WriteLine(properties);
                        EricResult(eric, "EricHoleZertifikatFingerabdruck", eric.EricHoleZertifikatFingerabdruck(crypto, out fingerprint, out signature));
                        Console.WriteLine("fingerprint {0}\nsignature {1}", fingerprint, signature);
                        rc = EricResult(eric, "EricGetPublicKey", eric.EricGetPublicKey(crypto, out publicKey));
                        Console.WriteLine("public key {0}", publicKey);
                        return rc;
                    }
                    finally
                    {
                        EricResult(eric, "EricCloseHandleToCertificate", eric.EricCloseHandleToCertificate(handle));
                    }
                case "create":
                    // NAME sits at index 3 after DIR and PIN, hence four arguments; EMAIL is
                    // optional.
                    Need(args, 4, EricUsage);
                    var owner = new EricZertifikatsParameter { Name = args[3], EMail = args.Length > 4 ? args[4] : null };
                    // The PIN (args[2]) comes before the directory (args[1]), the reverse of the
                    // command line.
                    return EricResult(eric, "EricCreateKey", eric.EricCreateKey(args[2], args[1], owner));
                case "change":
                    Need(args, 4, EricUsage);
                    return EricResult(eric, "EricChangePassword", eric.EricChangePassword(args[1], args[2], args[3]));
                case "convert":
                    // As with create, the PIN argument is passed before the path.
                    return EricResult(eric, "EricKonvertiereZertifikat", eric.EricKonvertiereZertifikat(args[2], args[1]));
                default: throw new ArgumentException("usage: " + EricUsage);
            }
        }

        static EricFehlerCode EricProcess(EricNativeBindings eric, string[] args)
        {
            // Starts with no processing flags; each of validate, print and send ORs in its flag,
            // so several may be combined.
            var bearbeitung = (EricBearbeitung)0;
            var druck = new EricDruckParameter();
            string certPath = null, pin = null;
            // The words after FILE and DATENARTVERSION start at index 2. --pdf and --cert consume
            // the next one or two words by advancing i.
            for (int i = 2; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "validate": bearbeitung |= EricBearbeitung.Validiere; break;
                    case "print": bearbeitung |= EricBearbeitung.Drucke; break;
                    case "send": bearbeitung |= EricBearbeitung.Sende; break;
                    case "--pdf": druck.PdfName = args[++i]; break;
                    case "--cert": certPath = args[++i]; pin = args[++i]; break;
                    default: throw new ArgumentException("usage: " + EricUsage);
                }
            }
            // The callbacks are held in locals and unregistered with the same delegate instances
            // in the finally, which keeps them referenced while native code can still call them.
            EricProgressCallback globalProgress = (id, pos, max, data) => Console.WriteLine("global progress {0}: {1}/{2}", id, pos, max);
            EricProgressCallback progress = (id, pos, max, data) => Console.WriteLine("progress {0}: {1}/{2}", id, pos, max);
            EricPdfCallback pdf = (name, data, size, userData) => { Console.WriteLine("pdf {0}: {1} bytes", name, size); return 0; };
            EricLogCallback log = (category, level, message, data) => Console.WriteLine("log {0} {1}: {2}", level, category, message);
            // Registration codes are printed but not checked.
            EricResult(eric, "EricRegisterGlobalenFortschrittCallback", eric.EricRegisterGlobalenFortschrittCallback(globalProgress, null));
            EricResult(eric, "EricRegisterFortschrittCallback", eric.EricRegisterFortschrittCallback(progress, null));
            EricResult(eric, "EricRegisterPdfCallback", eric.EricRegisterPdfCallback(pdf, null));
            EricResult(eric, "EricRegisterLogCallback", eric.EricRegisterLogCallback(log, false, null));
            IntPtr handle = IntPtr.Zero;
            try
            {
                EricVerschluesselungsParameter crypto = null;
                // Without --cert, crypto stays null and no handle is opened.
                if (certPath != null)
                {
                    uint pinSupport;
                    EricResult(eric, "EricGetHandleToCertificate", eric.EricGetHandleToCertificate(out handle, out pinSupport, certPath));
                    crypto = new EricVerschluesselungsParameter { ZertifikatHandle = handle, Pin = pin };
                }
                // The transfer parameter object is handed to the call, and its TransferHandle is
                // printed afterwards.
                var transfer = new EricTransferParameter();
                string rueckgabe, serverantwort;
                var rc = EricResult(eric, "EricBearbeiteVorgang", eric.EricBearbeiteVorgang(File.ReadAllText(args[0]), args[1], bearbeitung, druck, crypto, transfer, out rueckgabe, out serverantwort));
                Console.WriteLine("transfer handle {0}", transfer.TransferHandle);
                Console.WriteLine("return: {0}", rueckgabe);
                Console.WriteLine("server answer: {0}", serverantwort);
                return rc;
            }
            finally
            {
                // Only a handle that was actually opened is closed; the callbacks are unregistered
                // on every path.
                if (handle != IntPtr.Zero)
                    eric.EricCloseHandleToCertificate(handle);
                eric.EricUnregisterGlobalenFortschrittCallback(globalProgress);
                eric.EricUnregisterFortschrittCallback(progress);
                eric.EricUnregisterPdfCallback(pdf);
                eric.EricUnregisterLogCallback(log);
            }
        }

        static EricFehlerCode EricDecode(EricNativeBindings eric, string[] args)
        {
            EricVerschluesselungsParameter crypto = null;
            IntPtr handle = IntPtr.Zero;
            // CERTPATH and PIN come as a pair, so the certificate is opened only when both are
            // present; otherwise crypto stays null.
            if (args.Length > 2)
            {
                uint pinSupport;
                EricResult(eric, "EricGetHandleToCertificate", eric.EricGetHandleToCertificate(out handle, out pinSupport, args[1]));
                crypto = new EricVerschluesselungsParameter { ZertifikatHandle = handle, Pin = args[2] };
            }
            try
            {
                string decoded;
                var rc = EricResult(eric, "EricDekodiereDaten", eric.EricDekodiereDaten(crypto, File.ReadAllText(args[0]), out decoded));
                Console.WriteLine(decoded);
                return rc;
            }
            finally
            {
                if (handle != IntPtr.Zero)
                    eric.EricCloseHandleToCertificate(handle);
            }
        }

        static EricFehlerCode EricTransferHeader(EricNativeBindings eric, string[] args)
        {
            string xml;
            // Seven arguments are required. TESTMERKER "-" becomes null; VERSIONCLIENT and
            // PUBLICKEY are optional and null when missing.
            var rc = EricResult(eric, "EricCreateTh", eric.EricCreateTh(File.ReadAllText(args[0]), args[1], args[2], args[3], args[4] == "-" ? null : args[4], args[5], args[6],
                args.Length > 7 ? args[7] : null, args.Length > 8 ? args[8] : null, out xml));
            Console.WriteLine(xml);
            return rc;
        }

        static EricFehlerCode EricAnswer(EricNativeBindings eric, string file)
        {
            string ticket, code, text, nutzdaten;
            // The answer file's text is split into transfer ticket, transfer header code and text,
            // and the Nutzdaten part, all printed below.
            var rc = EricResult(eric, "EricGetErrorMessagesFromXmlAnswer", eric.EricGetErrorMessagesFromXmlAnswer(File.ReadAllText(file), out ticket, out code, out text, out nutzdaten));
            Console.WriteLine("transfer ticket: {0}\ntransfer header code: {1}\ntransfer header text: {2}\nNutzdaten: {3}", ticket, code, text, nutzdaten);
            return rc;
        }
    }
}
