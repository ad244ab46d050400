/*
 * Pairs an identifier with a HelpItem. This is the element type of the XML list that
 * HelpProviderParameters deserializes and then keys by Identifier.
 */
namespace Tallatix.HelpProvider
{
    public class HelpItemExtended
    {
        public HelpItemExtended()
        {
            // Starts with an empty HelpItem rather than null.
            this._helpItem = new HelpItem();
        }

        #region Private fields
        private string _identifier;
        private HelpItem _helpItem;
        #endregion

        #region Public Properties

       public string Identifier
        {
            get { return this._identifier; }
            set { this._identifier = value; }
        }

        public HelpItem HelpItem
        {
            get { return this._helpItem; }
            set { this._helpItem = value; }
        }
        #endregion
    }
}
