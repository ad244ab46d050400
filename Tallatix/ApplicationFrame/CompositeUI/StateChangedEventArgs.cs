/*
 * Holds the key, new value and old value of a changed state entry; the two-argument constructor
 * leaves OldValue null, so null cannot tell a missing old value from a null one.
 */
using System;

namespace Tallatix.ApplicationFrame.CompositeUI
{
	/// <summary>
	/// A state value has changed.
	/// </summary>
	public class StateChangedEventArgs : EventArgs
	{
		private string _key;
		private object _newValue;
		private object _oldValue;

		public StateChangedEventArgs(string key, object newValue)
			: this(key, newValue, null)
		{
		}

		public StateChangedEventArgs(string key, object newValue, object oldValue)
		{
			_key = key;
			_newValue = newValue;
			_oldValue = oldValue;
		}

		public string Key
		{
			get { return _key; }
		}

		public object NewValue
		{
			get { return _newValue; }
		}

		public object OldValue
		{
			get { return _oldValue; }
		}
	}
}
