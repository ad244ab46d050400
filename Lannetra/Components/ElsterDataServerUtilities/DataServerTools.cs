using System;
using System.Collections.Generic;
using System.Xml;
using Lannetra.Components.Elster.DataProvider;
using Lannetra.Components.Elster.DataServer;
using Lannetra.Components.Elster.DbDeclarations;
using Lannetra.Components.Elster.TransmissionInterfaces;

namespace Lannetra.Components.ElsterDataServerUtilities
{
    /// <summary>
    /// Each single-field call opens and disposes its own data server, so repeated calls pay the
    /// initialisation cost every time.
    /// </summary>
    public class DataServerTools
    {
        private const string ElsterInfoLg = "ElsterInfo.xml";
        private const string ElsterInfoBh = "ElsterInfoBh.xml";

        /// <summary>
        ///     Returns a list of all known elster company guids
        /// </summary>
        /// <param name="dataServer">interface to the elster data server</param>
        public static ICollection<Guid> GetKnownCompanyGuids(IDataServer dataServer)
        {
            ICollection<Guid> ret = new List<Guid>();
            string         guidsLgValues;
            string         guidsBhValues;
            int            maxNrLgAsLong;
            bool           gotLgGuids;
            dataServer.GetAndCheckCompanyGuidListWithTaxType(
                ElsterDbDeclarations.TaxType.Lohn, ElsterInfoLg, null, out gotLgGuids, out guidsLgValues, out maxNrLgAsLong);

            if (String.IsNullOrEmpty(guidsLgValues) == false)
            {
                // The stored list is comma separated; entries that do not parse as a Guid are
                // skipped silently, and a company in both lists appears twice.
                foreach (string elem in guidsLgValues.Split(','))
                {
                    Guid guid;
                    if (Guid.TryParse(elem, out guid))
                        ret.Add(guid);
                }
            }

            bool           gotBhGuids;
            // The max-number output is written into the same variable as the payroll call, so only
            // the sales tax value survives; it is not used here.
            dataServer.GetAndCheckCompanyGuidListWithTaxType(
                ElsterDbDeclarations.TaxType.Umsatzsteuer, ElsterInfoBh, null, out gotBhGuids, out guidsBhValues, out maxNrLgAsLong);

            if (String.IsNullOrEmpty(guidsBhValues) == false)
            {
                foreach (string elem in guidsBhValues.Split(','))
                {
                    Guid guid;
                    if (Guid.TryParse(elem, out guid))
                        ret.Add(guid);
                }
            }

            // Null means neither tax type reported a list, while an empty list means at least one
            // did but held no parseable guids; callers must tell the two apart.
            if(gotLgGuids==false && gotBhGuids == false)
                return null;
            return ret;
        }

        /// <summary>
        /// Delegate function to determin if the currently selected certificate is valid. 
        /// </summary>
        /// <param name="config">reference to the config interface</param>
        /// <returns>true if the current certificates of the given type are valid </returns>
        public static bool CertificateTypeIsValid(IConfigDataProvider config)
        {
            // A chip card counts as usable without further checks, while a software certificate
            // also needs a first certificate to be present.
            return (config.ActiveCertificateType == CertificateType.SOFTWARECERTIFICATE && config.FirstSoftwareCertificate != null) ||
                   config.ActiveCertificateType == CertificateType.CHIPCARD;
        }

        // Method to get ElsterTaxData content for a specific company as XML-string
        public static string GetElsterTaxDataXmlString(IDataServer dataServer, Guid guid)
        {
            string returnedData;
            string unimportant;
            dataServer.GetData(ElsterDbDeclarations.DataProviderActionType.GetElsterTaxData, guid.ToString(), out unimportant, "", out returnedData, ElsterDbDeclarations.ElsterNamespaceVersion.V26);

            var xDoc = new XmlDocument();
            // LoadXml throws on empty or malformed data, so the caller sees an XmlException rather
            // than an empty result.
            xDoc.LoadXml(returnedData);

            // Only the first RealData element anywhere in the document is used, and its inner XML
            // is returned without the wrapper.
            var  realDataList = xDoc.SelectSingleNode("//RealData");
            if (realDataList != null)
                return realDataList.InnerXml;
            return string.Empty;
        }
        
        /// <summary>
        /// Uses a temporary dataserver instance to set a single field of a company  Elstertax data
        /// </summary>
        /// <param name="guid">The guid of the company</param>
        /// <param name="field">The name of the field</param>
        /// <param name="value">The value</param>
        /// <param name="path">The path</param>
        /// <param name="appId">The application id</param>
        public static void SetSingleFieldToElsterDatabase(Guid guid, string field, string value, string path, string appId)
        {
            // An empty value is never written, so this cannot be used to clear a field.
            if (String.IsNullOrEmpty(field) || String.IsNullOrEmpty(value))
                return;

            using (var path26Server = DataServerProvider.GetInitializedDataServer(path,appId))
            {
                // A failed write is thrown with its error code and message.
                if (path26Server is null==false)
                {
                    ElsterDbDeclarations.ErrorCode ret;
                    string errorMsg;
                    path26Server.SetSingleTaxDataField(guid.ToString(), field, value, out ret, out errorMsg);
                    if (ret != ElsterDbDeclarations.ErrorCode.NoError)
                        throw new InvalidOperationException(ret + ": " + errorMsg);
                }
            }
        }

        /// <summary>
        /// Uses a temporary dataserver instance to get a single field of a company  Elstertax data
        /// </summary>
        /// <param name="guid">The guid of the company</param>
        /// <param name="field">The name of the field</param>
        /// <param name="path">The path</param>
        /// <param name="appId">The application id</param>
        public static string GetSingleFieldFromElsterDatabase(Guid guid, string field, string path, string appId)
        {
            if (String.IsNullOrEmpty(field))
                return string.Empty;
            string value;

            using (var path26Server = DataServerProvider.GetInitializedDataServer(path, appId))
            {
                // Unlike the setter, there is no null check on the server here, so a failed
                // initialisation surfaces as an exception.
                path26Server.GetField(guid.ToString(), field, out value);
                return value;
            }
        }
    }
}
