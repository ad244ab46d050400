/*
 * Stores Action and Url for the synchronous unauthenticated forwarding filter in ConfigurationData
 * under those key names, and creates that filter and its editor view. Every setter writes its key
 * and calls SetChanged. The section handler builds an instance from an XML section node, and
 * CreateFilter hands this instance to RouteAsSimpleRequestFilter.Init.
 */
using System;
using System.Xml;
using AlleLio.Base;
using AlleLio.Processing.Controls;
using System.Configuration;
using AlleLio.Processing;


namespace AlleLio.Processing.Configs
{
	public class RouteAsSimpleRequestFilterConfig : AbstractConfig, IFilterConfig
	{
		#region private Felder

		private RouteAsSimpleRequestFilterConfigView i_View = null;

		private const string c_UserUnderstandableName = "Auftrag ohne Authentifizierung weiterleiten an Service";

		#endregion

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
				// An unset or empty Url falls back to "localhost", the same value SetDefaults
				// stores.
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

		#region AbstractConfig Members

		public RouteAsSimpleRequestFilterConfig() 
		{}

		public RouteAsSimpleRequestFilterConfig(XmlNode configNode) : base(configNode) 
		{}

		public override Type ConfigSectionHandlerType
		{
			get
			{
				return typeof(RouteAsSimpleRequestFilterConfigSectionHandler);
			}
		}


		public override void SetDefaults()
		{
			Url = "localhost";
			Action = "Default";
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
			// Reuses the cached view until it is disposed, then builds a fresh one bound to this
			// config.
			if (i_View == null || i_View.IsDisposed)
			{
				i_View = new AlleLio.Processing.Controls.RouteAsSimpleRequestFilterConfigView(this);
			}
			return i_View;
		}

		#endregion

		#region IFilterConfig Members

		public AlleLio.Base.IFilter CreateFilter()
		{
			// Init casts this back to RouteAsSimpleRequestFilterConfig, so the filter reports
			// Initialized as true.
			RouteAsSimpleRequestFilter filter = new RouteAsSimpleRequestFilter();
			filter.Init(this);
			return filter;
		}

		#endregion

	}


	/// <summary>
	/// Summary description for RouteAsSimpleRequestFilterConfigSectionHandler.
	/// </summary>
	public class RouteAsSimpleRequestFilterConfigSectionHandler : IConfigurationSectionHandler
	{
		#region IConfigurationSectionHandler Members

		/// <summary>
		/// parent and configContext are ignored; only the section node feeds the new config.
		/// </summary>
		public object Create(object parent, object configContext, XmlNode section)
		{
			return new RouteAsSimpleRequestFilterConfig(section);
		}

		#endregion
	}
}
