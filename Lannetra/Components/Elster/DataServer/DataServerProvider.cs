using System.IO;

namespace Lannetra.Components.Elster.DataServer
{
    /// <summary>
    /// Opens the ELSTER data server of a data path (its folder "Elster" there).
    /// </summary>
    public static class DataServerProvider
    {
        public static IDataServer GetInitializedDataServer(string dataPath)
        {
            return GetInitializedDataServer(dataPath, null);
        }

        /// <summary>
        /// Null if the data path does not exist. The application id selects the company tax data.
        /// </summary>
        public static IDataServer GetInitializedDataServer(string dataPath, string appId)
        {
            if (!Directory.Exists(dataPath))
                return null;
            return new DataServer(Path.Combine(dataPath, "Elster"), appId);
        }
    }
}
