/*
 * Registers and implements four network commands: raw XiServices router requests, invoice sending,
 * XiEngine action management and remote signing. Each handler reads its positional arguments by
 * index starting at args[0]. It then scans the whole array for options such as --auth, --begin,
 * --batch and --timeout, so options must come after the positional arguments. When a command
 * authenticates, XiSigner is initialised before the client call and closed in a finally block, so
 * it is released even if the request throws. Handlers return 0 or 1 as the exit status.
 */
using System;
using System.IO;
using System.Linq;

using AlleLio.SignService;
using AlleLio.XiMessenger;

namespace Security
{
    public static partial class Program
    {
        static partial void AddProcessingCommands()
        {
            // Each entry gives Add the command name, the usage text shown after it, and the
            // handler to run.
            Add("request", "URL ACTION XMLFILE [--auth ID CERT] [--begin] [--timeout MS]  send a request to an XiServices router", Request);
            Add("send-invoice", "URL EMAIL INVOICE PDF ENCCERT SIGCERT CONTENT [--auth ID CERT] [--begin|--batch]  send an invoice", SendInvoice);
            Add("actions", "URL ID CERT list|get NAME|set FILE|remove NAME  manage the XiEngine's actions", Actions);
            Add("remote-sign", "URL FILE CERT [ATTRCERT] TYPE [PDF PDFNAME]  sign a file with the signing service", RemoteSign);
        }

        /// <summary>The ID and certificate file after --auth, or null.</summary>
        static string[] AuthOption(string[] args)
        {
            // Only the first --auth counts, and the two values after it are the ID and the
            // certificate file. For example, with 5 arguments and --auth at index 3, 3 + 2 >= 5,
            // so the call throws because CERT is missing.
            int i = Array.IndexOf(args, "--auth");
            if (i < 0)
                return null;
            if (i + 2 >= args.Length)
                throw new ArgumentException("usage: --auth ID CERT");
            return new[] { args[i + 1], args[i + 2] };
        }

        /// <summary>
        /// Sends the XML file's text to the router under ACTION. With --auth the authenticated
        /// calls are used, and --begin selects the Begin variants instead of the Send ones.
        /// </summary>
        static int Request(string[] args)
        {
            Need(args, 3, "request URL ACTION XMLFILE [--auth ID CERT] [--begin] [--timeout MS]");
            string[] auth = AuthOption(args);
            bool begin = args.Contains("--begin");
            string xml = File.ReadAllText(args[2]);
            XiServicesClient client = new XiServicesClient(args[0]);
            int timeout = Array.IndexOf(args, "--timeout");
            if (timeout >= 0)
                client.Timeout = int.Parse(args[timeout + 1]);
            string answer;
            try
            {
                if (auth != null)
                {
                    // Initialize runs before SetAuthenticationInfo and the authenticated call, and
                    // the finally below closes it again.
                    AlleLio.Cryptography.XiSigner.Initialize(true);
                    client.SetAuthenticationInfo(auth[0], auth[1]);
                    answer = begin ? client.BeginAuthenticatedRequest(args[1], xml) : client.SendAuthenticatedRequest(args[1], xml);
                }
                else
                    answer = begin ? client.BeginSimpleRequest(args[1], xml) : client.SendSimpleRequest(args[1], xml);
            }
            finally
            {
                AlleLio.Cryptography.XiSigner.Close();
            }
            // A null answer is printed as a note instead of an empty line, and the exit status is
            // 0 either way.
            Console.WriteLine(answer ?? "(no answer: the URL does not start with http)");
            return 0;
        }

        /// <summary>
        /// Sends one invoice, with its PDF, encryption certificate, signing certificate and
        /// content, to EMAIL at URL. --batch takes precedence over --begin: the request is queued
        /// under a batch GUID and the returned job GUID is printed. Otherwise one of four wrapper
        /// calls is chosen by --auth and --begin.
        /// </summary>
        static int SendInvoice(string[] args)
        {
            const string usage = "send-invoice URL EMAIL INVOICE PDF ENCCERT SIGCERT CONTENT [--auth ID CERT] [--begin|--batch]";
            Need(args, 7, usage);
            string[] auth = AuthOption(args);
            bool begin = args.Contains("--begin"), batch = args.Contains("--batch");
            XiMessengerClient client = new XiMessengerClient();
            try
            {
                if (auth != null)
                {
                    AlleLio.Cryptography.XiSigner.Initialize(true);
                    client.SetAuthenticationInfo(auth[0], auth[1]);
                }
                if (batch)
                {
                    AlleLio.Invoice.SendInvoice request = AlleLio.Invoice.SendInvoice.Create(args[1], args[2], args[3], args[4], args[5], args[6]);
                    // Each run passes a new batch GUID, so two invocations never share one.
                    Guid batchGuid = Guid.NewGuid();
                    Guid job = auth != null ? client.AuthenticatedSendInvoiceInBatch(args[0], request, batchGuid) : client.SendInvoiceInBatch(args[0], request, batchGuid);
                    Console.WriteLine("batch " + batchGuid + ": job " + job);
                    return 0;
                }
                // the wrappers never throw: a failure comes back as SendInvoiceResponse XML with Fault
                string answer = auth != null
                    ? (begin ? client.BeginAuthenticatedSend(args[0], args[1], args[2], args[3], args[4], args[5], args[6])
                             : client.AuthenticatedSend(args[0], args[1], args[2], args[3], args[4], args[5], args[6]))
                    : (begin ? client.BeginSend(args[0], args[1], args[2], args[3], args[4], args[5], args[6])
                             : client.Send(args[0], args[1], args[2], args[3], args[4], args[5], args[6]));
                Console.WriteLine(answer);
                // Returns 1 when the answer is SendInvoiceResponse XML and 0 for any other answer.
                return answer.Contains("<SendInvoiceResponse") ? 1 : 0;
            }
            finally
            {
                AlleLio.Cryptography.XiSigner.Close();
            }
        }

        /// <summary>
        /// Always authenticates, taking ID and CERT from positions 1 and 2; args[3] picks the
        /// sub-command and args[4] is its operand.
        /// </summary>
        static int Actions(string[] args)
        {
            const string usage = "actions URL ID CERT list|get NAME|set FILE|remove NAME";
            Need(args, 4, usage);
            XiEngineConfigClient client = new XiEngineConfigClient(args[0]);
            client.SetAuthenticationInfo(args[1], args[2]);
            // XiSigner is initialised before any client call and closed by the finally on every
            // path, including the usage exception.
            AlleLio.Cryptography.XiSigner.Initialize(true);
            try
            {
                switch (args[3])
                {
                    case "list":
                        // A null list is treated as empty, so nothing is printed and the status is
                        // still 0.
                        foreach (string name in client.GetActionList() ?? new string[0])
                            Console.WriteLine(name);
                        return 0;
                    case "get":
                        Need(args, 5, usage);
                        AlleLio.Processing.Schemas.Action action = client.GetAction(args[4]);
                        Console.WriteLine(action == null ? "no action " + args[4] : action.GetOuterXml());
                        // A missing action prints a message and gives exit status 1.
                        return action == null ? 1 : 0;
                    case "set":
                        Need(args, 5, usage);
                        // The file's XML is parsed into an Action, so the name printed afterwards
                        // comes from that XML, not from the file name.
                        action = AlleLio.Processing.Schemas.Action.Create(File.ReadAllText(args[4]));
                        client.SetAction(action);
                        Console.WriteLine("set " + action.Name);
                        return 0;
                    case "remove":
                        Need(args, 5, usage);
                        client.RemoveAction(args[4]);
                        Console.WriteLine("removed " + args[4]);
                        return 0;
                    default:
                        throw new ArgumentException("usage: " + usage);
                }
            }
            finally
            {
                AlleLio.Cryptography.XiSigner.Close();
            }
        }

        static int RemoteSign(string[] args)
        {
            const string usage = "remote-sign URL FILE CERT [ATTRCERT] TYPE [PDF PDFNAME]";
            Need(args, 4, usage);
            // 4 or 6 arguments: no attribute certificate; 5 or 7: with one
            bool attr = args.Length == 5 || args.Length >= 7;
            // Traced: with 6 arguments attr is false, so TYPE is args[3], PDF args[4] and PDFNAME
            // args[5]. With 7, attr is true, ATTRCERT is args[3] and the rest shift by one. With 4
            // or 5 arguments, pdf and pdfName stay null.
            string type = args[attr ? 4 : 3];
            string pdf = args.Length >= (attr ? 7 : 6) ? args[attr ? 5 : 4] : null;
            string pdfName = pdf != null ? args[attr ? 6 : 5] : null;
            SignResponse response = new XiSignerClient().Sign(args[0], args[1], args[2], attr ? args[3] : null, type, pdf, pdfName);
            if (response.Fault != null)
            {
                // The fault is printed on a single line to standard error with status 1, and
                // nothing else from the response is shown.
                Console.Error.WriteLine("fault: " + response.Fault.Replace("\n", " "));
                return 1;
            }
            foreach (string line in response.Log ?? new string[0])
                Console.WriteLine(line);
            // A null Result prints as 0 bytes followed by an empty Base64 string.
            Console.WriteLine("signature (" + (response.Result == null ? 0 : response.Result.Length) + " bytes): "
                + (response.Result == null ? "" : Convert.ToBase64String(response.Result)));
            return 0;
        }
    }
}
