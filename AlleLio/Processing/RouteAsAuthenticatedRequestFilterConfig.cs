/*
 * Holds the settings of the authenticated forwarding filter, which can run synchronously or
 * asynchronously, as keyed values in ConfigurationData, and builds that filter and its editor
 * view. Each setter writes its key and calls SetChanged. The bool and int getters catch any
 * exception from reading and return a fixed fallback instead. RouteAsAuthenticatedRequestFilter
 * reads AsynchronousRequest, RetryAfterTransmissionFault and TimeoutMilliseconds from this object
 * on every Process call.
 */
using System;
using System.Xml;
using AlleLio.Base;
using AlleLio.Processing.Controls;
using System.Configuration;


namespace AlleLio.Processing
{
	public class RouteAsAuthenticatedRequestFilterConfig : AbstractConfig, IFilterConfig
	{
		#region private Felder

		private RouteAsAuthenticatedRequestFilterConfigView i_View = null;

		private const string c_UserUnderstandableName = "Auftrag weiterleiten an Service";

		#endregion

		public string Id
		{
			get
			{
				return ConfigurationData.GetValue("Id");
			}
			set
			{
				ConfigurationData.SetValue("Id", value);
				SetChanged();
			}
			
		}

		public string Certificate
		{
			get
			{
				return ConfigurationData.GetValue("Certificate");
			}

			set
			{
				ConfigurationData.SetValue("Certificate", value);
				SetChanged();
			}
		}

		public string Action
		{
			get
			{
				return ConfigurationData.GetValue("Action");
			}

			set
			{
				ConfigurationData.SetValue("Action", value);
				SetChanged();
			}
		}

		public string Url
		{
			get
			{
				// Null or empty reads as "localhost", the same value SetDefaults writes.
				string url = ConfigurationData.GetValue("Url");
				if (url == null || url.Length == 0)
				{
					return "localhost";
				}
				return url;
			}

			set
			{
				ConfigurationData.SetValue("Url", value);
				SetChanged();
			}
		}

		public string Proxy
		{
			get
			{
				// Null and empty both come back as "", so this getter never yields null.
				string p = ConfigurationData.GetValue("Proxy");
				if (p == null || p.Length == 0)
				{
					return "";
				}
				return p;
			}

			set
			{
				ConfigurationData.SetValue("Proxy", value);
				SetChanged();
			}
		}

		public bool UseChanges
		{
			get
			{
				try
				{
					// Falls back to true when the stored value cannot be read as a bool.
					return ConfigurationData.GetBoolValue("UseChanges");
				}
				catch
				{
					return true;
				}
			}

			set
			{
				ConfigurationData.SetBoolValue("UseChanges", value);
				SetChanged();
			}
		}

		public bool SaveJobAfterFault
		{
			get
			{
				try
				{
					// Falls back to false when reading throws.
					return ConfigurationData.GetBoolValue("SaveJobAfterFault");
				}
				catch
				{
					return false;
				}
			}

			set
			{
				ConfigurationData.SetBoolValue("SaveJobAfterFault", value);
				SetChanged();
			}
		}

		public bool AsynchronousRequest
		{
			get
			{
				try
				{
					// Reads false when the value cannot be read, so the filter then uses the
					// synchronous AuthenticatedRequest call.
					return ConfigurationData.GetBoolValue("AsynchronousRequest");
				}
				catch
				{
					return false;
				}
			}

			set
			{
				ConfigurationData.SetBoolValue("AsynchronousRequest", value);
				SetChanged();
			}
		}

		public bool RetryAfterTransmissionFault
		{
			get
			{
				try
				{
					// Reads true when the value cannot be read, which gives the filter three send
					// attempts instead of one.
					return ConfigurationData.GetBoolValue("RetryAfterTransmissionFault");
				}
				catch
				{
					return true;
				}
			}

			set
			{
				ConfigurationData.SetBoolValue("RetryAfterTransmissionFault", value);
				SetChanged();
			}
		}

		public bool ContinueProcessingAfterJobSaved
		{
			get
			{
				try
				{
					// Falls back to false if the stored value cannot be read.
					return ConfigurationData.GetBoolValue("ContinueProcessingAfterJobSaved");
				}
				catch
				{
					return false;
				}
			}

			set
			{
				ConfigurationData.SetBoolValue("ContinueProcessingAfterJobSaved", value);
				SetChanged();
			}
		}

		public string AfterFaultAction
		{
			get
			{
				// Unlike the bool and int settings, no fallback applies here; the value comes back
				// exactly as ConfigurationData returns it.
				return ConfigurationData.GetValue("AfterFaultAction");
			}
			set
			{
				ConfigurationData.SetValue("AfterFaultAction", value);
				SetChanged();
			}
		}

		public int AfterFaultSavedJobState
		{
			get
			{
				try
				{
					// Reads 20 whenever reading the stored int throws.
					return ConfigurationData.GetIntValue("AfterFaultSavedJobState");
				}
				catch
				{
					return 20;
				}
			}

			set
			{
				ConfigurationData.SetIntValue("AfterFaultSavedJobState", value);
				SetChanged();
			}
		}

		public int TimeoutMilliseconds
		{
			get
			{
				try
				{
					// The filter copies this value into the router's Timeout on every attempt;
					// 100000 is returned when reading throws.
					return ConfigurationData.GetIntValue("TimeoutMilliseconds");
				}
				catch
				{
					return 100000;
				}
			}

			set
			{
				ConfigurationData.SetIntValue("TimeoutMilliseconds", value);
				SetChanged();
			}
		}

		#region AbstractConfig Members

		public RouteAsAuthenticatedRequestFilterConfig() 
		{}

		public RouteAsAuthenticatedRequestFilterConfig(XmlNode configNode) : base(configNode) 
		{}

		public override Type ConfigSectionHandlerType
		{
			get
			{
				return typeof(RouteAsAuthenticatedRequestFilterConfigSectionHandler);
			}
		}


		/// <summary>
		/// Only these four keys are written. Id, AfterFaultAction, the flags and the numbers are
		/// left as they are, and the flags and numbers then read their getter fallbacks if they
		/// cannot be read.
		/// </summary>
		public override void SetDefaults()
		{
			Certificate = string.Empty;
			Url = "localhost";
			Action = "Default";
			Proxy = "";
		}


		public override string DefaultUserUnderstandableName
		{
			get
			{
				return c_UserUnderstandableName;
			}
		}

		#endregion

		#region IViewable Members

		public IView GetView()
		{
			// A single view is cached and rebuilt only when it is missing or disposed.
			if (i_View == null || i_View.IsDisposed)
			{
				i_View = new AlleLio.Processing.Controls.RouteAsAuthenticatedRequestFilterConfigView(this);
			}
			return i_View;
		}

		#endregion

		#region IFilterConfig Members

		public AlleLio.Base.IFilter CreateFilter()
		{
			// The filter keeps this same instance, so its next Process call sees later setting
			// changes.
			RouteAsAuthenticatedRequestFilter filter = new RouteAsAuthenticatedRequestFilter();
			filter.Init(this);
			return filter;
		}

		#endregion

	}


	/// <summary>
	/// Summary description for RouteAsAuthenticatedRequestFilterConfigSectionHandler.
	/// </summary>
	public class RouteAsAuthenticatedRequestFilterConfigSectionHandler : IConfigurationSectionHandler
	{
		#region IConfigurationSectionHandler Members

		public object Create(object parent, object configContext, XmlNode section)
		{
			return new RouteAsAuthenticatedRequestFilterConfig(section);
		}

		#endregion
	}
}
