/*
 * Holds one static, lazily built table that maps identifiers to HelpItem entries. The first read
 * of HelpItemDetails fetches the "HelpItemDetails" content through FileDependencySolver,
 * deserializes it as a list of HelpItemExtended, and caches the resulting dictionary. Later reads
 * return the same instance.
 */
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using Tallatix.ApplicationFrame.Infrastructure;

namespace Tallatix.HelpProvider
{
    /// <summary>
    /// Contains all parameters needed by HelpProvider
    /// </summary>
    public sealed class HelpProviderParameters
    {
        #region Private fields
        
       
        private static Dictionary<string, HelpItem> _helpItemDetails;

        #endregion

        #region Ctors
        /// <summary>
        /// Private Ctor to prevent instantiation
        /// </summary>
        private HelpProviderParameters()
        {
        }
        #endregion

        #region Public Properties

        public static Dictionary<string, HelpItem> HelpItemDetails
        {
            get
            {
                // If reading or deserializing throws, the field stays null and the next read tries
                // again.
                if (_helpItemDetails == null)
                {

                    StringReader stream = new StringReader(FileDependencySolver.GetContent("HelpItemDetails"));
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<HelpItemExtended>));
                  
                   


                    List<HelpItemExtended> hieList = (List<HelpItemExtended>)xmlSerializer.Deserialize(stream);

                    _helpItemDetails = new Dictionary<string, HelpItem>();
                
                    foreach (HelpItemExtended hie in hieList)
                    {
                        // Add throws on a duplicate Identifier, for example two entries named
                        // "defaultHelpfile".
                        _helpItemDetails.Add(hie.Identifier, hie.HelpItem);
                    }
                }
                return _helpItemDetails;
            }
        }

        #endregion
    }
}
