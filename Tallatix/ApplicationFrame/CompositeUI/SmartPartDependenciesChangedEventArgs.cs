using System;

namespace Tallatix.ApplicationFrame.CompositeUI
{
	/// <summary>
	/// A smart part has published a dependency value under Key.
	/// </summary>
	public class SmartPartDependenciesChangedEventArgs : EventArgs
	{
		private string _key;
		private SmartPartDependency _value;

		public SmartPartDependenciesChangedEventArgs(string key, SmartPartDependency value)
		{
			_key = key;
			_value = value;
		}

		public string Key
		{
			get { return _key; }
		}

		public SmartPartDependency Value
		{
			get { return _value; }
		}
	}
}
