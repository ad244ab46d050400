using System.Linq;
using System.Xml.Linq;

namespace Lannetra.Components.Elster.Transmission
{
    /// <summary>
    /// What kind of ELStAM case a send case is. A retrieval of the ELStAM change lists carries a
    /// &lt;AenderungslistenAbholung&gt;, with the &lt;Anforderungsticket&gt; of the request or with the
    /// &lt;Arbeitgebersteuernummer&gt;.
    /// </summary>
    public static class SendCaseSpecifica
    {
        public static bool IsElstamAenderungsListenAbholungZumAnforderungsticket(XElement sendCase)
        {
            return AbholungContains(sendCase, "Anforderungsticket");
        }

        public static bool IsElstamAenderungsListenAbholungZurArbeitgebersteuernummer(XElement sendCase)
        {
            return AbholungContains(sendCase, "Arbeitgebersteuernummer");
        }

        private static bool AbholungContains(XElement sendCase, string localName)
        {
            return sendCase.DescendantsAndSelf()
                           .Where(e => e.Name.LocalName == "AenderungslistenAbholung")
                           .Any(a => a.Descendants().Any(e => e.Name.LocalName == localName));
        }
    }
}
