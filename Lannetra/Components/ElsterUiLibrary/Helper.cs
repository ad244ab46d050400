using System.Windows.Forms;
using Lannetra.Components.Elster.DataProvider;
using Lannetra.Components.Elster.DataServer;

namespace Lannetra.Components.ElsterUiLibrary
{
    public static class Helper
    {
        /// <summary>
        /// Lets the user set up the ELSTER certificate of the data path. 0 if a certificate was set
        /// up, 1 if the user cancelled.
        /// </summary>
        public static int RunElsterConfig(string appId, string dataPath)
        {
            using (var dialog = new ElsterConfigDialog())
            {
                if (dialog.ShowDialog() != DialogResult.OK || string.IsNullOrEmpty(dialog.KeyStore))
                {
                    return 1;
                }

                using (var dataServer = DataServerProvider.GetInitializedDataServer(dataPath, appId))
                {
                    var config = ConfigDataProvider.Create(dataServer);
                    config.SetSoftwareCertificate(dialog.KeyStore);
                    config.Save(dataServer);
                }

                return 0;
            }
        }
    }
}
