using System.Collections.Generic;
using Tallatix.ApplicationFrame.CompositeUI.EventBroker;
using Tallatix.ApplicationFrame.CompositeUI.SmartParts;

namespace Tallatix.ApplicationFrame.CompositeUI
{
	/// <summary>
	/// Container of a use case: its services, shared state, smart parts, items, workspaces,
	/// smart-part dependencies and event topics. Objects added to its collections are built up
	/// by the builder.
	/// </summary>
	public class WorkItem
	{
		private readonly ServiceCollection _services;
		private readonly State _state = new State();
		private readonly ManagedObjectCollection<object> _smartParts;
		private readonly ManagedObjectCollection<object> _items;
		private readonly ManagedObjectCollection<IWorkspace> _workspaces;
		private readonly SmartPartDependencies _smartPartDependencies = new SmartPartDependencies();
		private readonly Dictionary<string, EventTopic> _eventTopics = new Dictionary<string, EventTopic>();

		public WorkItem()
		{
			_services = new ServiceCollection(this);
			_services.Add(typeof(WorkItem), this);
			_smartParts = new ManagedObjectCollection<object>(this);
			_items = new ManagedObjectCollection<object>(this);
			_workspaces = new ManagedObjectCollection<IWorkspace>(this);
		}

		public ServiceCollection Services
		{
			get { return _services; }
		}

		public State State
		{
			get { return _state; }
		}

		public ManagedObjectCollection<object> SmartParts
		{
			get { return _smartParts; }
		}

		public ManagedObjectCollection<object> Items
		{
			get { return _items; }
		}

		public ManagedObjectCollection<IWorkspace> Workspaces
		{
			get { return _workspaces; }
		}

		public SmartPartDependencies SmartPartDependencies
		{
			get { return _smartPartDependencies; }
		}

		/// <summary>
		/// The topic of this work item with the given name, created on first use.
		/// </summary>
		internal EventTopic GetEventTopic(string name)
		{
			EventTopic topic;
			if (!_eventTopics.TryGetValue(name, out topic))
			{
				topic = new EventTopic(this);
				_eventTopics.Add(name, topic);
			}
			return topic;
		}

		internal IEnumerable<EventTopic> EventTopics
		{
			get { return _eventTopics.Values; }
		}
	}
}
