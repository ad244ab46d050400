using System.Collections.Generic;

namespace Lannetra.Components.Elster.Transmission
{
    public interface ISendCaseRepository
    {
        /// <summary>
        /// Null if no proxy is configured.
        /// </summary>
        ProxySettings Proxy { get; }

        IEnumerable<SendCase> LoadSendCases(bool deliveredByOutbox);

        void Save(SendCase sendCase);
    }
}
