using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using Lannetra.Components.Elster.DbDeclarations;

namespace Lannetra.Components.Elster.DataServer
{
    /// <summary>
    /// The ELSTER data server of a data path: company lists, company tax data, send cases and the
    /// ELSTER configuration.
    /// </summary>
    public interface IDataServer : IDisposable
    {
        /// <summary>
        /// Reads the company list of a tax type from its info file (or from the given document).
        /// gotList is false if there is no list of that tax type; guids is comma separated.
        /// </summary>
        void GetAndCheckCompanyGuidListWithTaxType(ElsterDbDeclarations.TaxType taxType, string infoXmlFile, XmlDocument infoXml,
                                                   out bool gotList, out string guids, out int maxNr);

        void GetData(ElsterDbDeclarations.DataProviderActionType action, string guid, out string errorMessage, string parameter,
                     out string data, ElsterDbDeclarations.ElsterNamespaceVersion version);

        void SetSingleTaxDataField(string guid, string field, string value, out ElsterDbDeclarations.ErrorCode errorCode, out string errorMessage);

        /// <summary>
        /// The content of the first element named field in the send case or tax data row key;
        /// null if there is none.
        /// </summary>
        void GetField(string key, string field, out string value);

        /// <summary>
        /// The send cases with the given status and tax type (of one application, or of all if appId
        /// is empty), comma separated, and their count.
        /// </summary>
        void GetGuidListWithStatusAndTaxType(ElsterDbDeclarations.StatusIDs status, ElsterDbDeclarations.TaxType taxType, string appId,
                                             out string guids, out int count);

        XElement GetRow(string table, string key);

        void SetRow(string table, string key, XElement row);

        IEnumerable<string> GetKeys(string table);
    }
}
