/*
 * Wraps a caller's XML request in an unsigned SimpleRequest and sends its outer XML to an HTTP
 * service through the asynchronous begin call, then returns the reply. The config set by Init only
 * decides Initialized. Process uses the url and action it is given.
 */
using System;
using AlleLio.Base;
using AlleLio.Processing.Configs;

namespace AlleLio.Processing
{
	public class BeginSimpleRequestFilter : IFilter, AlleLio.Base.IConfigurable
	{
		private BeginSimpleRequestFilterConfig i_Config;

		public BeginSimpleRequestFilter()
		{
		}

		public BeginSimpleRequestFilter(AlleLio.Base.IConfig config)
		{
			Init(config);
		}

		private BeginSimpleRequestFilterConfig Cfg
		{
			get
			{
				return i_Config as BeginSimpleRequestFilterConfig;
			}
		}

		public IConfig Config
		{
			get { return i_Config; }
		}

		public void Init(AlleLio.Base.IConfig config)
		{
			i_Config = config as BeginSimpleRequestFilterConfig;
		}

        public bool Initialized
        {
            get
            {
                return Cfg != null;
            }
        }

		/// <summary>
		/// Only a boxed Guid batch is recorded. A url that does not start with "http" skips
		/// sending, and the method returns null.
		/// </summary>
		public string Process(string url, string action, string request, object batch)
		{
			SimpleRequest req = new SimpleRequest();
			req.Action = action;
			if(batch is Guid)
			{
				req.Batch = ((Guid)batch).ToString();
			}
			req.Request = RemoveXmlHeader(request);
			string message = req.GetOuterXml();

			//An Service weiterleiten
			string res = null;
			if(url.StartsWith("http"))
			{
				SimpleRequestHttpRouter rout = new SimpleRequestHttpRouter(url);
				res = rout.BeginSimpleRequest(message);
			}

			//Antwort liefern
			return res;
		}

		public string FilterName 
		{
			get
			{
				return "Auftrag asynchron an Service ohne Authentifizierung weiterleiten";
			}
		}


		/// <summary>
		/// DevNote: 1.4.8.8: We need to touch the xml data.
		/// </summary>
		private string RemoveXmlHeader(string request)
		{
            // When both markers are present, drops everything through the first "?>", then turns
            // each CRLF into LF; "<?xml?>\r\n<r/>" becomes "\n<r/>".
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
