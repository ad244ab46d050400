using System;
using System.Collections.Generic;

namespace Tallatix.ApplicationFrame.CompositeUI
{
	/// <summary>
	/// The named values a work item shares with its presenters. Every write raises StateChanged.
	/// </summary>
	public class State
	{
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public event EventHandler<StateChangedEventArgs> StateChanged;

		/// <summary>
		/// The value under key; null when none was set.
		/// </summary>
		public object this[string key]
		{
			get
			{
				object value;
				_values.TryGetValue(key, out value);
				return value;
			}
			set
			{
				object oldValue = this[key];
				_values[key] = value;
				if (StateChanged != null)
					StateChanged(this, new StateChangedEventArgs(key, value, oldValue));
			}
		}
	}
}
