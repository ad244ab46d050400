using System;
using System.Collections;
using System.Collections.Generic;
using Tallatix.ApplicationFrame.ObjectBuilder;

namespace Tallatix.ApplicationFrame.CompositeUI
{
	/// <summary>
	/// Objects of a work item by id. Adding builds the object up in the work item, removing
	/// tears it down.
	/// </summary>
	public class ManagedObjectCollection<TItem> : IEnumerable<KeyValuePair<string, TItem>>
	{
		private readonly WorkItem _workItem;
		private readonly Dictionary<string, TItem> _items = new Dictionary<string, TItem>();

		internal ManagedObjectCollection(WorkItem workItem)
		{
			_workItem = workItem;
		}

		/// <summary>
		/// Builds the item up and adds it under id (a new GUID when null).
		/// </summary>
		public TItem Add(TItem item, string id)
		{
			if (id == null)
				id = Guid.NewGuid().ToString();
			Builder.BuildUp(_workItem, item, id);
			_items.Add(id, item);
			return item;
		}

		public TNew AddNew<TNew>(string id) where TNew : TItem, new()
		{
			TNew item = new TNew();
			Add(item, id);
			return item;
		}

		public bool Remove(TItem item)
		{
			foreach (KeyValuePair<string, TItem> pair in _items)
			{
				if (ReferenceEquals(pair.Value, item))
				{
					_items.Remove(pair.Key);
					Builder.TearDown(_workItem, item);
					return true;
				}
			}
			return false;
		}

		public IEnumerator<KeyValuePair<string, TItem>> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
