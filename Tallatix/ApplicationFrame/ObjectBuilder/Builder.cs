using System;
using System.Reflection;
using Tallatix.ApplicationFrame.CompositeUI;
using Tallatix.ApplicationFrame.CompositeUI.EventBroker;

namespace Tallatix.ApplicationFrame.ObjectBuilder
{
	/// <summary>
	/// Builds objects up in a work item: fills [ServiceDependency] and
	/// [SmartPartDependenciesListDependency] properties, connects [EventPublication] events and
	/// event subscriptions to the work item's topics, then calls IBuilderAware.OnBuiltUp.
	/// </summary>
	public static class Builder
	{
		public static object BuildUp(WorkItem workItem, object item, string id)
		{
			Type type = item.GetType();
			foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (Attribute.IsDefined(property, typeof(ServiceDependencyAttribute)))
					property.SetValue(item, workItem.Services.Get(property.PropertyType), null);
				else if (Attribute.IsDefined(property, typeof(SmartPartDependenciesListDependencyAttribute)))
					property.SetValue(item, workItem.SmartPartDependencies, null);
			}
			foreach (EventInfo eventInfo in type.GetEvents(BindingFlags.Public | BindingFlags.Instance))
			{
				foreach (EventPublicationAttribute publication in eventInfo.GetCustomAttributes(typeof(EventPublicationAttribute), true))
					workItem.GetEventTopic(publication.Topic).AddPublication(item, eventInfo);
			}
			foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				foreach (EventSubscriptionAttribute subscription in method.GetCustomAttributes(typeof(EventSubscriptionAttribute), true))
					workItem.GetEventTopic(subscription.Topic).AddSubscription(item, method);
			}
			IBuilderAware builderAware = item as IBuilderAware;
			if (builderAware != null)
				builderAware.OnBuiltUp(id);
			return item;
		}

		/// <summary>
		/// Disconnects the object from the work item's topics and calls IBuilderAware.OnTearingDown.
		/// </summary>
		public static void TearDown(WorkItem workItem, object item)
		{
			IBuilderAware builderAware = item as IBuilderAware;
			if (builderAware != null)
				builderAware.OnTearingDown();
			foreach (EventTopic topic in workItem.EventTopics)
				topic.Remove(item);
		}
	}
}
