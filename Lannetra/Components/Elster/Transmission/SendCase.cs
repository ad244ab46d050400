using System;
using System.Linq;
using System.Xml.Linq;
using Lannetra.Components.Elster.DbDeclarations;

namespace Lannetra.Components.Elster.Transmission
{
    /// <summary>
    /// A send case row: &lt;SendCase TaxType Status DatenartVersion Description&gt;&lt;Data&gt;ELSTER
    /// XML&lt;/Data&gt;&lt;/SendCase&gt;; after a run it also holds &lt;Result Code&gt;.
    /// </summary>
    public class SendCase
    {
        public SendCase(string key, XElement row)
        {
            Key = key;
            Row = row;
        }

        public string Key { get; }

        public XElement Row { get; }

        public ElsterDbDeclarations.TaxType TaxType =>
            (ElsterDbDeclarations.TaxType)Enum.Parse(typeof(ElsterDbDeclarations.TaxType), (string)Row.Attribute("TaxType"));

        public ElsterDbDeclarations.StatusIDs Status
        {
            get { return (ElsterDbDeclarations.StatusIDs)Enum.Parse(typeof(ElsterDbDeclarations.StatusIDs), (string)Row.Attribute("Status")); }
            set { Row.SetAttributeValue("Status", value.ToString()); }
        }

        public string DatenartVersion => (string)Row.Attribute("DatenartVersion");

        public string Description => (string)Row.Attribute("Description") ?? DatenartVersion + " " + Key;

        public string Data => string.Concat(Row.Element("Data").Nodes().Select(n => n.ToString(SaveOptions.DisableFormatting)));

        public void SetResult(ITransmissionResult result)
        {
            Row.SetElementValue("Result", result.Message);
            Row.Element("Result").SetAttributeValue("Code", (result as ITransmissionFailure)?.ErrorCode ?? "0");
        }
    }
}
