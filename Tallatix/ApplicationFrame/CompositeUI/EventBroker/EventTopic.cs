using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Tallatix.ApplicationFrame.CompositeUI.EventBroker
{
	/// <summary>
	/// One topic of a work item: passes every raising of a publication to all subscriptions.
	/// </summary>
	public class EventTopic
	{
		private static readonly MethodInfo FireMethod = typeof(EventTopic).GetMethod("Fire");

		private readonly WorkItem _workItem;
		private readonly List<KeyValuePair<object, EventInfo>> _publications = new List<KeyValuePair<object, EventInfo>>();
		private readonly List<KeyValuePair<object, MethodInfo>> _subscriptions = new List<KeyValuePair<object, MethodInfo>>();

		internal EventTopic(WorkItem workItem)
		{
			_workItem = workItem;
		}

		internal void AddPublication(object publisher, EventInfo eventInfo)
		{
			eventInfo.AddEventHandler(publisher, Delegate.CreateDelegate(eventInfo.EventHandlerType, this, FireMethod));
			_publications.Add(new KeyValuePair<object, EventInfo>(publisher, eventInfo));
		}

		internal void AddSubscription(object subscriber, MethodInfo method)
		{
			_subscriptions.Add(new KeyValuePair<object, MethodInfo>(subscriber, method));
		}

		/// <summary>
		/// Removes the publications and subscriptions of item.
		/// </summary>
		internal void Remove(object item)
		{
			foreach (KeyValuePair<object, EventInfo> publication in _publications.FindAll(p => p.Key == item))
				publication.Value.RemoveEventHandler(item, Delegate.CreateDelegate(publication.Value.EventHandlerType, this, FireMethod));
			_publications.RemoveAll(p => p.Key == item);
			_subscriptions.RemoveAll(s => s.Key == item);
		}

		/// <summary>
		/// Handler on every publication: calls each subscription on the caller's thread.
		/// </summary>
		public void Fire(object sender, EventArgs e)
		{
			// Smart-part dependency values are judged by the dependencies of this work item.
			SmartPartDependenciesChangedEventArgs dependencyArgs = e as SmartPartDependenciesChangedEventArgs;
			if (dependencyArgs != null && dependencyArgs.Value.Dependencies == null)
				dependencyArgs.Value.Dependencies = _workItem.SmartPartDependencies;

			foreach (KeyValuePair<object, MethodInfo> subscription in _subscriptions.ToArray())
			{
				try
				{
					subscription.Value.Invoke(subscription.Key, new object[] { sender, e });
				}
				catch (TargetInvocationException exception)
				{
					ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
				}
			}
		}
	}
}
