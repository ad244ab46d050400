using System.Collections.Generic;
using System.Linq;
using Lannetra.Components.Elster.DataProvider;
using Lannetra.Components.Elster.DataServer;
using Lannetra.Components.Elster.DbDeclarations;

namespace Lannetra.Components.Elster.Transmission
{
    /// <summary>
    /// The send cases of the data server (table SendCases) and the proxy of its configuration
    /// (&lt;Proxy Host Port Authentication/&gt;).
    /// </summary>
    public class SendCaseRepository : ISendCaseRepository
    {
        private const string Table = "SendCases";
        private readonly IDataServer _dataServer;

        public SendCaseRepository(IDataServer dataServer)
        {
            _dataServer = dataServer;
            var proxy = dataServer.GetRow(ConfigDataProvider.Table, ConfigDataProvider.Key)?.Element("Proxy");
            if (proxy != null && !string.IsNullOrEmpty((string)proxy.Attribute("Host")))
            {
                Proxy = new ProxySettings
                            {
                                Host = (string)proxy.Attribute("Host"),
                                Port = (string)proxy.Attribute("Port"),
                                ProxyNeedsAuthentification = (bool?)proxy.Attribute("Authentication") ?? false
                            };
            }
        }

        public ProxySettings Proxy { get; }

        /// <summary>
        /// The cases waiting in the outbox, the ones the configuration counts (SendCaseGuids), for
        /// a direct run and a run from the outbox alike.
        /// </summary>
        public IEnumerable<SendCase> LoadSendCases(bool deliveredByOutbox)
        {
            return _dataServer.GetKeys(Table)
                              .Select(k => new SendCase(k, _dataServer.GetRow(Table, k)))
                              .Where(c => c.Status == ElsterDbDeclarations.StatusIDs.Outbox)
                              .ToList();
        }

        public void Save(SendCase sendCase)
        {
            _dataServer.SetRow(Table, sendCase.Key, sendCase.Row);
        }
    }
}
