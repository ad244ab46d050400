/*
 * Registers console commands that read and change ELSTER data through a data server opened from a
 * data path and an application id, and that start transmissions through the ELSTER controller.
 * Each handler receives the arguments that follow the command name and indexes them in the order
 * of its usage line. It disposes the server or controller it opens through a using block and
 * returns 0.
 */
using System;
using System.Linq;
using Lannetra.Components.Elster.DataProvider;
using Lannetra.Components.Elster.DataServer;
using Lannetra.Components.ElsterController;
using Lannetra.Components.ElsterDataServerUtilities;

namespace Security
{
    public static partial class Program
    {
        static partial void AddElsterCommands()
        {
            // Each Add call pairs a command name with its argument and help text and with the
            // handler that receives the remaining arguments.
            Add("elster-companies", "DATAPATH APPID  list the known ELSTER company GUIDs (payroll and VAT)", ElsterCompanies);
            Add("elster-taxdata", "DATAPATH APPID GUID  show the ElsterTaxData (RealData) of a company", ElsterTaxData);
            Add("elster-field", "DATAPATH APPID GUID FIELD [VALUE]  get (or set, then get) one tax-data field", ElsterField);
            Add("elster-cert-valid", "DATAPATH APPID  is the active ELSTER certificate type usable", ElsterCertValid);
            Add("elster-transmit", "APPID DATAPATH [--outbox]  transmit the waiting send cases through ERiC (UI)", ElsterTransmit);
            Add("elstam", "APPID DATAPATH SENDCASEKEY  ELStAM transmission, prints 0 / -1 / -7 / ERiC code (UI)", Elstam);
        }

        static IDataServer OpenElsterDataServer(string dataPath, string appId)
        {
            var dataServer = DataServerProvider.GetInitializedDataServer(dataPath, appId);
            // A null server becomes an ArgumentException, so callers never receive null and need
            // no check of their own.
            if (dataServer == null)
                throw new ArgumentException("no data path: " + dataPath);
            return dataServer;
        }

        static int ElsterCompanies(string[] args)
        {
            Need(args, 2, "elster-companies DATAPATH APPID");
            using (var dataServer = OpenElsterDataServer(args[0], args[1]))
            {
                var guids = DataServerTools.GetKnownCompanyGuids(dataServer);
                // A missing company list is reported as text rather than as an error, and the
                // handler still returns 0.
                if (guids == null)
                {
                    Console.WriteLine("no company list");
                    return 0;
                }
                Console.WriteLine(guids.Count + " companies");
                foreach (var guid in guids)
                    Console.WriteLine(guid);
            }
            return 0;
        }

        static int ElsterTaxData(string[] args)
        {
            Need(args, 3, "elster-taxdata DATAPATH APPID GUID");
            using (var dataServer = OpenElsterDataServer(args[0], args[1]))
                Console.WriteLine(DataServerTools.GetElsterTaxDataXmlString(dataServer, Guid.Parse(args[2])));
            return 0;
        }

        static int ElsterField(string[] args)
        {
            Need(args, 4, "elster-field DATAPATH APPID GUID FIELD [VALUE]");
            var guid = Guid.Parse(args[2]);
            // VALUE is optional: with five arguments the field is written first, so the read below
            // prints the value as it stands after the write. These helpers take the data path and
            // application id directly, so no server is opened here.
            if (args.Length > 4)
                DataServerTools.SetSingleFieldToElsterDatabase(guid, args[3], args[4], args[0], args[1]);
            Console.WriteLine(args[3] + " = " + DataServerTools.GetSingleFieldFromElsterDatabase(guid, args[3], args[0], args[1]));
            return 0;
        }

        static int ElsterCertValid(string[] args)
        {
            Need(args, 2, "elster-cert-valid DATAPATH APPID");
            using (var dataServer = OpenElsterDataServer(args[0], args[1]))
            {
                var config = ConfigDataProvider.Create(dataServer);
                // The configuration is read from the open server, and the same configuration
                // object is handed to the validity check.
                Console.WriteLine(config.ActiveCertificateType + ": " + (DataServerTools.CertificateTypeIsValid(config) ? "valid" : "not valid"));
            }
            return 0;
        }

        static int ElsterTransmit(string[] args)
        {
            Need(args, 2, "elster-transmit APPID DATAPATH [--outbox]");
            // The controller takes APPID first and DATAPATH second, the reverse order of the
            // data-server commands above.
            using (var controller = new ElsterController(args[0], args[1]))
            {
                // --outbox may stand anywhere after the first two arguments; without it, the value
                // returned by TransmitAllSendCases is printed instead.
                if (args.Skip(2).Contains("--outbox"))
                {
                    controller.TransmitAllSendCasesFromOutbox();
                    Console.WriteLine("transmission from the outbox done");
                }
                else
                    Console.WriteLine("TransmitAllSendCases: " + controller.TransmitAllSendCases());
            }
            return 0;
        }

        static int Elstam(string[] args)
        {
            Need(args, 3, "elstam APPID DATAPATH SENDCASEKEY");
            using (var controller = new ElsterController(args[0], args[1]))
                Console.WriteLine("TransmitElstam: " + controller.TransmitElstam(args[2]));
            return 0;
        }
    }
}
