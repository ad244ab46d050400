using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace Lannetra.Components.ElsterFalconDataServer
{
    /// <summary>
    /// The database of the material requested from ELSTER (&lt;Falcon&gt; with one element per
    /// item), kept as a file in the data path's folder "Elster".
    /// </summary>
    public class FalconDataServer : IFalconDataServer
    {
        private readonly string _file;
        private XElement _database;

        public FalconDataServer(string dataPath)
        {
            _file = Path.Combine(dataPath, "Elster", GetDbName());
        }

        public static string GetDbName() => "Falcon.xml";

        public void Initialize()
        {
            try
            {
                _database = File.Exists(_file) ? XElement.Load(_file) : new XElement("Falcon");
            }
            catch (XmlException e)
            {
                throw new ArgumentException("Keine Falcon-Datenbank: " + _file, e);
            }

            if (_database.Name != "Falcon")
            {
                throw new ArgumentException("Keine Falcon-Datenbank: " + _file);
            }
        }

        public void ClearDatabase()
        {
            _database.RemoveNodes();
            _database.Save(_file);
        }

        public void Dispose()
        {
        }
    }
}
