/*
 * Wraps a caller's XML request in a signed AuthenticatedRequest and hands it to an HTTP service
 * through the asynchronous begin call, then returns the service's reply string. The filter is
 * created by its config type, which passes itself to Init. Process does not read that config, so
 * the url, optional proxy, id, certificate and action all come from the caller. Process serialises
 * the envelope once with an empty signature, signs a slice of that text, then serialises it again
 * so the signature is included.
 */
using System;
using AlleLio.Base;
using System.Data;
using AlleLio.Cryptography;
using AlleLio.Cryptography.X509;
using System.Text;
using AlleLio.Xml;
using System.Net.Sockets;
using System.Net;
using XiInvoice.Processing;
using System.ServiceProcess;
using System.Diagnostics;
using XD=AlleLio.Data;
using XP=AlleLio.Processing;

namespace AlleLio.Processing
{
	public class BeginAuthenticatedRequestFilter : IFilter, AlleLio.Base.IConfigurable
	{
		private BeginAuthenticatedRequestFilterConfig i_Config;

		public BeginAuthenticatedRequestFilter()
		{
		}

		public BeginAuthenticatedRequestFilter(AlleLio.Base.IConfig config)
		{
			Init(config);
		}

		private BeginAuthenticatedRequestFilterConfig Cfg
		{
			get
			{
				return i_Config as BeginAuthenticatedRequestFilterConfig;
			}
		}

		public AlleLio.Base.IConfig Config
		{
			get { return i_Config; }
		}

		public void Init(AlleLio.Base.IConfig config)
		{
			// The as cast leaves the field null for any other config type, and Initialized then
			// reports false.
			i_Config = config as BeginAuthenticatedRequestFilterConfig;
		}

        public bool Initialized
        {
            get
            {
                return Cfg != null;
            }
        }

		public string Process(string url, string id, AlleLio.Cryptography.Certificate authenticationCert,
			string action, string request, object batch)
		{
			// A null proxy skips the proxy branch below, so the request goes out without a
			// WebProxy.
			return Process(url, null, id, authenticationCert, action, request, batch);
		}

		public string Process(string url, string proxy, string id, AlleLio.Cryptography.Certificate authenticationCert,
			string action, string request, object batch)
		{
			AuthenticatedRequest ursprung = new AuthenticatedRequest();

			ursprung.SignedRequest = new AlleLio.Processing.SignedRequest();
			ursprung.SignedRequest.Id = id;
			ursprung.SignedRequest.Action = action;
			// Only a boxed Guid sets Batch; null or any other object leaves it unset.
			if(batch is Guid)
			{
				ursprung.SignedRequest.Batch = ((Guid)batch).ToString();
			}

			ursprung.SignedRequest.Request = RemoveXmlHeader(request);
			// Set before the first Serialize so that the envelope is complete when the slice below
			// is cut from it.
			ursprung.Signature = new byte[0];

			//Signieren mit temporärem Zertifikat
			string ts = Encoding.UTF8.GetString(ursprung.Serialize());
			int pos1 = ts.IndexOf("<SignedRequest", 0);
			int pos2 = ts.LastIndexOf("<Signature");
			// The signed text runs from "<SignedRequest" up to "<Signature", as in the synchronous filter.
			string ts2 = ts.Substring(pos1, pos2-pos1);
			byte[] tb = Encoding.UTF8.GetBytes(ts2);

			AlleLio.Cryptography.X509.Signed sx = new AlleLio.Cryptography.X509.Signed();
			sx.ToBeSigned = new AlleLio.Cryptography.AsnOctetString(tb);
			sx.Sign(authenticationCert);
			ursprung.Signature = sx.EncryptedHash.Value;


			//Wert mit Signatur neu holen
			tb = ursprung.Serialize();
			ts = Encoding.UTF8.GetString(tb);

			//An Service weiterleiten
			string res = null;
			// Any url not starting with "http", such as "localhost", which is the config default,
			// throws NotImplementedException.
			if(url.StartsWith("http"))
			{
				AuthenticatedRequestHttpRouter rout = new AuthenticatedRequestHttpRouter(url);
				if (proxy != null && proxy.Length > 0)
				{
					rout.Proxy = new WebProxy(proxy);
				}

				res = rout.BeginAuthenticatedRequest(ts);
			}
			else
			{
				throw new NotImplementedException();
			}

			//Antwort liefern
			return res;
		}

		public string FilterName 
		{
			get
			{
				return "Auftrag asynchron an Service weiterleiten";
			}
		}


		/// <summary>
		/// DevNote: 1.4.8.8: We need to touch the xml data.
		/// </summary>
		private string RemoveXmlHeader(string request)
		{
            // For "<?xml version=\"1.0\"?>\r\n<a/>" this returns "\n<a/>": everything up to and
            // including the first "?>" is dropped, then each CRLF becomes LF. The result becomes
            // part of the signed text, so its line endings shape the signed bytes.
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
