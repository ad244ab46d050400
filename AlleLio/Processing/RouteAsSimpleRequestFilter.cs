/*
 * Wraps a caller's XML request in an unsigned SimpleRequest and sends its outer XML synchronously
 * to an HTTP service, then returns the reply string. The short Process overload forwards with a
 * null account id. The config set by Init only decides Initialized; the url and action come from
 * the caller.
 */
using System;
using AlleLio.Base;
using AlleLio.Processing.Configs;

namespace AlleLio.Processing
{
	public class RouteAsSimpleRequestFilter : IFilter, AlleLio.Base.IConfigurable
	{
		private RouteAsSimpleRequestFilterConfig i_Config;

		public RouteAsSimpleRequestFilter()
		{
		}

		public RouteAsSimpleRequestFilter(IConfig config)
		{
			Init(config);
		}

		private RouteAsSimpleRequestFilterConfig Cfg
		{
			get
			{
				return i_Config as RouteAsSimpleRequestFilterConfig;
			}
		}

		public IConfig Config
		{
			get { return i_Config; }
		}

		public void Init(IConfig config)
		{
			i_Config = config as RouteAsSimpleRequestFilterConfig;
		}

        public bool Initialized
        {
            get
            {
                return Cfg != null;
            }
        }

        public string Process(string url, string action, string request, object batch)
		{
            return Process(url, action, request, batch, null);
		}

        public string Process(string url, string action, string request, object batch, string accountID)
        {
            SimpleRequest req = new SimpleRequest();
            req.Action = action;
            // Only a boxed Guid is written to Batch; null or other objects leave it unset.
            if (batch is Guid)
            {
                req.Batch = ((Guid)batch).ToString();
            }
            req.Request = RemoveXmlHeader(request);
            string message = req.GetOuterXml();

            //An Service weiterleiten
            string res = null;
            // A url not starting with "http" is not sent, and the method returns null.
            if (url.StartsWith("http"))
            {
                SimpleRequestHttpRouter rout = new SimpleRequestHttpRouter(url);
                // Any non-null accountID throws for http urls, even an empty string.
                if (accountID == null)
                {
                    res = rout.SimpleRequest(message);
                }
                else
                {
                    throw new NotImplementedException("Simple request with impersonation not supportet for http urls (only soal.tcp)");
                }
            }

            //Antwort liefern
            return res;
        }

		public string FilterName 
		{
			get
			{
				return "Auftrag an Service ohne Authentifizierung weiterleiten";
			}
		}


		/// <summary>
		/// DevNote: 1.4.8.8: We need to touch the xml data.
		/// </summary>
		private string RemoveXmlHeader(string request)
		{
            // When an "<?xml" is also present, strips everything through the first "?>", then
            // replaces each CRLF with LF; "<?xml?>\r\n<r/>" gives "\n<r/>".
            int pos1 = request.IndexOf("<?xml");
            int pos2 = request.IndexOf("?>");

            if (pos1 >= 0 && pos2 >= 0)
            {
                return request.Substring(pos2 + 2).Replace("\r\n", "\n");
            }
            else
            {
                return request.Replace("\r\n", "\n");
            }
        }
	}
}
