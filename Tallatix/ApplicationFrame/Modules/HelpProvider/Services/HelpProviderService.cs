/*
 * Opens context help for a UI class. CallHelp looks the class name up in the shared
 * HelpItemDetails table, joins the entry's relative file path to the configured "help" directory,
 * and passes the command and topic to ShowHelp. If the name has no entry, a warning is shown and
 * the "defaultHelpfile" entry is opened instead, with a second warning if that entry is missing
 * too. ShowHelp uses the extended LXHELP call only when product line, variant and demo flag are
 * all configured as ints. ConfigurationService must be injected before CallHelp runs, since both
 * methods use it.
 */
using Service = Tallatix.ApplicationFrame.CompositeUI.ServiceAttribute; 
using ServiceDependency = Tallatix.ApplicationFrame.CompositeUI.ServiceDependencyAttribute; 
using LXHELP = LxHhlp10;
using Tallatix.PayrollModules.ConfigurationService;
using Tallatix.HelpProvider;
using System.Configuration;
using System.Windows.Forms;

namespace Tallatix.ApplicationFrame.Modules.HelpProvider.Services
{
    /// <summary>
    /// Hilfeder Klasse.
    /// </summary>
    [Service(typeof(IHelpProviderService))]
    public class HelpProviderService : IHelpProviderService
    {
        #region Properties

        /// <summary>
        /// Null until the container sets the property.
        /// </summary>
        private IConfigurationService _configurationService;

        /// <summary>
        /// Marked for injection by the composite UI container; it supplies the help directory and
        /// the product settings read in ShowHelp.
        /// </summary>
        [ServiceDependency]
        public IConfigurationService ConfigurationService
        {
            get { return this._configurationService; }
            set { this._configurationService = value; }
        }

        #endregion

        #region IHelpProviderService Members

        /// <summary>
        /// Ruft eine Klasse über LX:HELP auf.
        /// </summary>
        public void CallHelp(string className)
        {
            // The first access to HelpItemDetails loads and deserializes the whole table, so a
            // failing load surfaces here.
            if(HelpProviderParameters.HelpItemDetails.ContainsKey(className))
            {
                HelpItem helpItem = HelpProviderParameters.HelpItemDetails[className];

                // Dateiname ist Relativ und setzt sich aus dem Pfad der Hilfedateien, die im Konfigurationsservice hinterlegt sind; zusammen..
                string helpfilepath = System.IO.Path.Combine(this.ConfigurationService.GetPath("help"), helpItem.FilePath);

                // Command and Topic go through unchanged as lCommand and lData, with 0 as the
                // caller window handle.
                ShowHelp(0, helpfilepath, helpItem.Command, helpItem.Topic);
            }
            else 
            {
                // This app setting is read only to show it in the warnings below.
                string fileDependencySolverRootPath = System.Configuration.ConfigurationManager.AppSettings.Get("HelpItemDetails");
                // DefaultDesktopOnly shows the box on the active desktop without an owner form.
                MessageBox.Show("Es wurden keine Eintrage zur Hilfe der Klasse " + className + " gefunden. (" + fileDependencySolverRootPath + ")", "Warnung", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                
                // Lade die default-Hilfedatei.
                if (HelpProviderParameters.HelpItemDetails.ContainsKey("defaultHelpfile"))
                {
                    // Fallback: CallHelp("Foo") with no "Foo" key but a "defaultHelpfile" key
                    // shows the warning above and then opens the default file.
                    HelpItem helpItem = HelpProviderParameters.HelpItemDetails["defaultHelpfile"];

                    // Dateiname ist Relativ und setzt sich aus dem Pfad der Hilfedateien, die im Konfigurationsservice hinterlegt sind; zusammen..
                    string helpfilepath = System.IO.Path.Combine(this.ConfigurationService.GetPath("help"), helpItem.FilePath);

                    ShowHelp(0, helpfilepath, helpItem.Command, helpItem.Topic);
                }
                else
                {
                    // Both lookups failed, so no help file is opened.
                    MessageBox.Show("Kein Eintrag fur die allgemeine Hilfedatei wurde gefunden. (defaultHelpfile - " + fileDependencySolverRootPath + ")", "Warnung", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
            }
        }


        /// <summary>
        /// Required for update bridge -> compatibility
        /// </summary>
        private void ShowHelp(int hWndCaller, string bstrFile, int lCommand, int lData)
        {
            // The values are read as object so their runtime type can be tested. A setting stored
            // with another type, such as the string "1", fails the int check and leads to the
            // plain call.
            object productline = ConfigurationService.GetConfiguration<object>("ProductLine");
            object productvariant = ConfigurationService.GetConfiguration<object>("ProductVariant");
            object isdemo = ConfigurationService.GetConfiguration<object>("Demoversion");

            if (productline != null && productline is int && productvariant != null && productvariant is int && isdemo != null && isdemo is int)
            {
                // The boxed ints are cast straight to the LXHELP enum types.
                LXHELP.eProductLine productline_isa = (LXHELP.eProductLine)productline;
                LXHELP.eProductVariant productvariant_isa = (LXHELP.eProductVariant)productvariant;
                int isdemoversion_isa = (int)isdemo;

                LXHELP.ILXHelp2 LXHELP_isa = new LXHELP.LXHelpClass();
                LXHELP_isa.CallHelpEx(hWndCaller, bstrFile, lCommand, lData, productline_isa, productvariant_isa, isdemoversion_isa);

                return;
            }
            else
            {
                // Used when any of the three settings is missing or not an int.
                LXHELP.ILXHelp2 lxHelp = new LXHELP.LXHelpClass();
                lxHelp.CallHelp(hWndCaller, bstrFile, lCommand, lData); 
            }
        }
        #endregion
    }
}
