/*
 * Holds the settings of the asynchronous authenticated forwarding filter as keyed values in
 * ConfigurationData, exposes them through typed properties, and builds the filter and its editor
 * view. Each setter writes its key and then calls SetChanged. The section handler creates an
 * instance from an XML configuration section, and CreateFilter hands this instance to the new
 * filter's Init.
 */
using System;
using System.Xml;
using AlleLio.Base;
using AlleLio.Processing.Controls;
using System.Configuration;


namespace AlleLio.Processing
{
	public class BeginAuthenticatedRequestFilterConfig : AbstractConfig, IFilterConfig
	{
		#region private Felder

		private BeginAuthenticatedRequestFilterConfigView i_View = null;

		private const string c_UserUnderstandableName = "Auftrag asynchron an Service weiterleiten";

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
				// An unset or empty Url reads as "localhost", which matches the value SetDefaults
				// writes.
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
				// Null and empty both read as "", so this getter never yields a null proxy.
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

		#region AbstractConfig Members

		public BeginAuthenticatedRequestFilterConfig() 
		{}

		public BeginAuthenticatedRequestFilterConfig(XmlNode configNode) : base(configNode) 
		{}

		public override Type ConfigSectionHandlerType
		{
			get
			{
				return typeof(BeginAuthenticatedRequestFilterConfigSectionHandler);
			}
		}


		/// <summary>
		/// Only these four keys get defaults; Id is left untouched.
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
			// The view is cached and rebuilt only when it is missing or has been disposed, so
			// repeated calls share one open editor.
			if (i_View == null || i_View.IsDisposed)
			{
				i_View = new AlleLio.Processing.Controls.BeginAuthenticatedRequestFilterConfigView(this);
			}
			return i_View;
		}

		#endregion

		#region IFilterConfig Members

		public AlleLio.Base.IFilter CreateFilter()
		{
			// Init receives this instance itself, so the filter holds a reference to the same
			// settings object.
			BeginAuthenticatedRequestFilter filter = new BeginAuthenticatedRequestFilter();
			filter.Init(this);
			return filter;
		}

		#endregion

	}


	/// <summary>
	/// Summary description for BeginAuthenticatedRequestFilterConfigSectionHandler.
	/// </summary>
	public class BeginAuthenticatedRequestFilterConfigSectionHandler : IConfigurationSectionHandler
	{
		#region IConfigurationSectionHandler Members

		public object Create(object parent, object configContext, XmlNode section)
		{
			return new BeginAuthenticatedRequestFilterConfig(section);
		}
		#endregion
	}
}
