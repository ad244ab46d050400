/*
 * Stores rows as XML files below one folder. RowFile maps a table and key to folder/table/key.xml,
 * GetRow and SetRow load and save whole files, and GetKeys lists the file names of a table. The
 * tax data table is per application id, and the send case queries read each row's Status, TaxType
 * and AppId attributes. Every call opens its files anew, so nothing stays open between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Lannetra.Components.Elster.DbDeclarations;

namespace Lannetra.Components.Elster.DataServer
{
    /// <summary>
    /// The data server kept as XML files in a folder: a table is a sub-folder, a row one file
    /// named by its key. Tables: Config, SendCases, TaxData/APPID; the company lists are the info
    /// files in the folder itself.
    /// </summary>
    internal class DataServer : IDataServer
    {
        private const string SendCases = "SendCases";
        private readonly string _folder;
        private readonly string _taxData;

        public DataServer(string folder, string appId)
        {
            _folder = folder;
            // For example, appId "ABC" gives the relative table TaxData joined with abc, and a
            // null appId gives TaxData itself.
            _taxData = Path.Combine("TaxData", (appId ?? string.Empty).ToLowerInvariant());
            Directory.CreateDirectory(folder);
        }

        public void GetAndCheckCompanyGuidListWithTaxType(ElsterDbDeclarations.TaxType taxType, string infoXmlFile, XmlDocument infoXml,
                                                          out bool gotList, out string guids, out int maxNr)
        {
            gotList = false;
            guids = null;
            maxNr = 0;
            var file = Path.Combine(_folder, infoXmlFile);
            // A given infoXml takes precedence over the file; with neither, gotList stays false.
            if (infoXml == null && !File.Exists(file))
                return;

            var info = infoXml != null ? XElement.Parse(infoXml.OuterXml) : XElement.Load(file);
            // A list for another tax type is treated the same as no list.
            if ((string)info.Attribute("TaxType") != taxType.ToString())
                return;

            var companies = info.Elements("Company").ToList();
            gotList = true;
            guids = string.Join(",", companies.Select(c => (string)c.Attribute("Guid")));
            // A Company without Nr counts as 0, and an empty list gives 0; for example, Nr 3, no
            // Nr and Nr 7 give 7. A missing Guid attribute leaves an empty entry in guids.
            maxNr = companies.Select(c => (int?)c.Attribute("Nr") ?? 0).DefaultIfEmpty(0).Max();
        }

        public void GetData(ElsterDbDeclarations.DataProviderActionType action, string guid, out string errorMessage, string parameter,
                            out string data, ElsterDbDeclarations.ElsterNamespaceVersion version)
        {
            var row = GetRow(_taxData, guid);
            // Action, parameter and version do not change the result. The whole tax data row is
            // returned as unformatted XML, or an empty string together with the message when the
            // row is missing.
            errorMessage = row == null ? "Keine Steuerdaten zur Firma " + guid : string.Empty;
            data = row == null ? string.Empty : row.ToString(SaveOptions.DisableFormatting);
        }

        public void SetSingleTaxDataField(string guid, string field, string value, out ElsterDbDeclarations.ErrorCode errorCode, out string errorMessage)
        {
            try
            {
                var row = GetRow(_taxData, guid) ?? new XElement("ElsterTaxData", new XElement("RealData"));
                // Uses the first RealData at any depth and adds one under the root if there is
                // none; a null value removes the field.
                var realData = row.Descendants("RealData").FirstOrDefault();
                if (realData == null)
                    row.Add(realData = new XElement("RealData"));
                realData.SetElementValue(field, value);
                SetRow(_taxData, guid, row);
                errorCode = ElsterDbDeclarations.ErrorCode.NoError;
                errorMessage = string.Empty;
            }
            catch (Exception e) when (e is XmlException || e is IOException || e is UnauthorizedAccessException)
            {
                errorCode = ElsterDbDeclarations.ErrorCode.WriteError;
                errorMessage = e.Message;
            }
        }

        public void GetField(string key, string field, out string value)
        {
            // A send case with the same key wins over tax data. DescendantsAndSelf includes the
            // root, and an element with children yields its inner XML unformatted rather than its
            // text.
            var row = GetRow(SendCases, key) ?? GetRow(_taxData, key);
            var element = row?.DescendantsAndSelf(field).FirstOrDefault();
            if (element == null)
                value = null;
            else if (element.HasElements)
                value = string.Concat(element.Nodes().Select(n => n.ToString(SaveOptions.DisableFormatting)));
            else
                value = element.Value;
        }

        public void GetGuidListWithStatusAndTaxType(ElsterDbDeclarations.StatusIDs status, ElsterDbDeclarations.TaxType taxType, string appId,
                                                    out string guids, out int count)
        {
            var keys = GetKeys(SendCases).Where(k =>
                {
                    var row = GetRow(SendCases, k);
                    // Reads every row file of the table on each call. An empty appId matches all
                    // rows; otherwise AppId is compared ignoring case.
                    return (string)row.Attribute("Status") == status.ToString()
                           && (string)row.Attribute("TaxType") == taxType.ToString()
                           && (string.IsNullOrEmpty(appId) || string.Equals((string)row.Attribute("AppId"), appId, StringComparison.OrdinalIgnoreCase));
                }).ToList();
            guids = string.Join(",", keys);
            count = keys.Count;
        }

        public XElement GetRow(string table, string key)
        {
            var file = RowFile(table, key);
            return File.Exists(file) ? XElement.Load(file) : null;
        }

        public void SetRow(string table, string key, XElement row)
        {
            var file = RowFile(table, key);
            // Creates the table folder on the first write and overwrites an existing row file.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            row.Save(file);
        }

        public IEnumerable<string> GetKeys(string table)
        {
            var folder = Path.Combine(_folder, table);
            if (!Directory.Exists(folder))
                return Enumerable.Empty<string>();
            // Keys come back sorted ordinally and already materialized, so later file changes do
            // not alter the returned list.
            return Directory.GetFiles(folder, "*.xml").Select(Path.GetFileNameWithoutExtension).OrderBy(k => k, StringComparer.Ordinal).ToList();
        }

        private string RowFile(string table, string key)
        {
            return Path.Combine(_folder, table, key + ".xml");
        }

        public void Dispose()
        {
        }
    }
}
