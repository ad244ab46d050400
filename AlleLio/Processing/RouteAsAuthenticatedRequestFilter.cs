/*
 * Signs a caller's XML request into an AuthenticatedRequest envelope and forwards it to an HTTP
 * service, either synchronously or through the begin call depending on the config, then returns
 * the reply string. The envelope is serialised once with an empty signature, a text slice of it is
 * signed with the certificate, and it is serialised again with the signature in place. Sending
 * runs in a retry loop driven by RetryAfterTransmissionFault. A reply that parses as ExceptionXML
 * becomes an XmlStructException, except that a SignatureException reply is retried while attempts
 * remain. Init must receive a RouteAsAuthenticatedRequestFilterConfig before Process is called,
 * because Process reads its settings.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using AlleLio.Cryptography;
using AlleLio.Cryptography.X509;
using AlleLio.Xml;
using AlleLio.Base;
using XP=AlleLio.Processing;
using XD=AlleLio.Data;
using SC=System.Configuration;


namespace AlleLio.Processing
{
	public class RouteAsAuthenticatedRequestFilter : IFilter, AlleLio.Base.IConfigurable
	{
		private RouteAsAuthenticatedRequestFilterConfig i_Config;

		public RouteAsAuthenticatedRequestFilter()
		{
		}

		public RouteAsAuthenticatedRequestFilter(AlleLio.Base.IConfig config)
		{
			Init(config);
		}

		private RouteAsAuthenticatedRequestFilterConfig Cfg
		{
			get
			{
				return i_Config as RouteAsAuthenticatedRequestFilterConfig;
			}
		}

		public IConfig Config
		{
			get { return i_Config; }
		}

		public void Init(AlleLio.Base.IConfig config)
		{
			i_Config = config as RouteAsAuthenticatedRequestFilterConfig;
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
			return Process(url, null, id, authenticationCert, action, request, batch);
		}

		public string Process(string url, string proxy, string id, AlleLio.Cryptography.Certificate authenticationCert,
			string action, string request, object batch)
		{
			AuthenticatedRequest ursprung = new AuthenticatedRequest();

			ursprung.SignedRequest = new AlleLio.Processing.SignedRequest();
			ursprung.SignedRequest.Id = id;
			ursprung.SignedRequest.Action = action;
			// Only a boxed Guid is recorded as the batch; null or other types leave Batch unset.
			if (batch is Guid)
			{
				ursprung.SignedRequest.Batch = ((Guid)batch).ToString();
			}

			ursprung.SignedRequest.Request = RemoveXmlHeader(request);
			ursprung.Signature = new byte[0];

			//Signieren mit temporärem Zertifikat
			bool debug = false;
			string ts = Encoding.UTF8.GetString(ursprung.Serialize());
			int pos1 = ts.IndexOf("<SignedRequest", 0);
			int pos2 = ts.LastIndexOf("<Signature");
			// The signed bytes are the text from "<SignedRequest" up to the "<Signature" element,
			// so the payload must be fully set before this first serialisation. With debug false
			// the trailing character before "<Signature" is kept.
			string ts2 = ts.Substring(pos1, pos2 - pos1 - (debug ? 1:0));
			byte[] tb = Encoding.UTF8.GetBytes(ts2);

			AlleLio.Cryptography.X509.Signed sx = new AlleLio.Cryptography.X509.Signed();
			sx.ToBeSigned = new AlleLio.Cryptography.AsnOctetString(tb);

			sx.Sign(authenticationCert, "1.3.14.3.2.26"); //SHA-1
			
			ursprung.Signature = sx.EncryptedHash.Value;


			//Wert mit Signatur neu holen
			tb = ursprung.Serialize();
			ts = Encoding.UTF8.GetString(tb);

			// With retry on, retryCount starts at 2 and the post-decrement test lets the loop run
			// three times, with checks at 2, 1 and 0. With retry off it runs once. After the last
			// attempt retryCount is -1, and the checks below use that value to stop retrying.
			int retryCount = i_Config.RetryAfterTransmissionFault ? 2 : 0;
			string res=null;
			while (retryCount-- >= 0)
			{
				try
				{
					//An Service weiterleiten
					res = null;
					if (url.StartsWith("http"))
					{
						AuthenticatedRequestHttpRouter rout = new AuthenticatedRequestHttpRouter(url);
						rout.Timeout = i_Config.TimeoutMilliseconds;
						if (proxy != null && proxy.Length > 0)
						{
							rout.Proxy =  new WebProxy(proxy);
						}

						if (i_Config.AsynchronousRequest)
						{
							res = rout.BeginAuthenticatedRequest(ts);
						}
						else
						{
							res = rout.AuthenticatedRequest(ts);
						}

					}
					else
					{
						throw new NotImplementedException();
					}

					if (res != null)
					{
						ExceptionXML exx = null;

						try
						{
							// If res does not parse as ExceptionXML, the catch below swallows the
							// error, exx stays null, and res is returned as a normal answer.
							exx = AlleLio.Processing.ExceptionXML.Create(res);
							if (retryCount >= 0 && exx.ExceptionStruct.AssemblyQualifiedName.Contains("SignatureException"))
							{
								AlleLio.EventLogger.WriteWarning("Ein Versuch einen Auftrag zuzustellen ist gescheitert. Es wird wiederholt. " + exx.ExceptionStruct.ExceptionMessage);
								continue;
							}
						}
						catch
						{
							//ex bleibt null
						}

						if (exx != null)
						{
							// Any other exception reply, or a SignatureException on the last
							// attempt, ends up here; the outer catch rethrows this type without
							// retrying.
							throw new XmlStructException(res);
						}
					}
				}
				catch(Exception ex)
				{
					if (ex is XmlStructException)
					{
						throw;
					}

					// Transport and other failures are logged and retried while attempts remain;
					// on the last attempt the original exception propagates.
					if (retryCount >= 0 )
					{
						AlleLio.EventLogger.WriteWarning("Auftrag weiterleiten hat einen Fehler verursacht.", ex);
					}
					else
					{
						throw;
					}
					
					continue;
				}

				break;
			}

			//Antwort liefern
			return res;
		}

		public string FilterName
		{
			get
			{
				return "Auftrag an Service weiterleiten";
			}
		}


		/// <summary>
		/// DevNote: 1.4.8.8: We need to touch the xml data.
		/// </summary>
		private string RemoveXmlHeader(string request)
		{
			int pos1 = request.IndexOf("<?xml");
			int pos2 = request.IndexOf("?>");

			if(pos1 >= 0 && pos2 >= 0)
			{
				string resultString = request.Substring(pos2+2).Replace("\r\n", "\n");
				// A single Replace can leave a new CRLF behind: "\r\r\n\n" becomes "\r\n\n". The
				// loop repeats until no CRLF remains, so that input ends as "\n\n".
				do
				{
					resultString = resultString.Replace("\r\n", "\n");
				} while(resultString.IndexOf("\r\n") >= 0);
				return resultString;

			}
			else
			{
				string resultString = request;
				do
				{
					resultString = resultString.Replace("\r\n", "\n");
				} while(resultString.IndexOf("\r\n") >= 0);
				return resultString;
			}
		}
	}
}
