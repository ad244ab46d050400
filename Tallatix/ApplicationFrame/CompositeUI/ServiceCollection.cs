using System;
using System.Collections.Generic;
using Tallatix.ApplicationFrame.ObjectBuilder;

namespace Tallatix.ApplicationFrame.CompositeUI
{
	/// <summary>
	/// The services of a work item, by the type they are registered as.
	/// </summary>
	public class ServiceCollection
	{
		private readonly WorkItem _workItem;
		private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

		internal ServiceCollection(WorkItem workItem)
		{
			_workItem = workItem;
		}

		/// <summary>
		/// The service registered as TService; null when there is none.
		/// </summary>
		public TService Get<TService>()
		{
			return (TService)Get(typeof(TService));
		}

		public object Get(Type serviceType)
		{
			object service;
			_services.TryGetValue(serviceType, out service);
			return service;
		}

		public void Add(Type serviceType, object service)
		{
			_services.Add(serviceType, service);
		}

		/// <summary>
		/// Creates a [Service] class, builds it up and registers it as its attribute says
		/// (without the attribute: as its own type).
		/// </summary>
		public object AddNew(Type serviceClass)
		{
			ServiceAttribute attribute = (ServiceAttribute)Attribute.GetCustomAttribute(serviceClass, typeof(ServiceAttribute));
			Type registerAs = attribute != null && attribute.RegisterAs != null ? attribute.RegisterAs : serviceClass;
			object service = Activator.CreateInstance(serviceClass);
			Builder.BuildUp(_workItem, service, registerAs.FullName);
			Add(registerAs, service);
			return service;
		}
	}
}
