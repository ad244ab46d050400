using System;
using System.Collections.Generic;

namespace Tallatix.ApplicationFrame.CompositeUI
{
	/// <summary>
	/// Which smart part depends on which, and the values the smart parts publish for their
	/// dependents.
	/// </summary>
	public class SmartPartDependencies
	{
		private readonly Dictionary<string, List<string>> _dependsOn = new Dictionary<string, List<string>>();
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public event EventHandler<SmartPartDependenciesChangedEventArgs> SmartPartDependenciesChanged;

		/// <summary>
		/// Declares that the smart part smartPartId receives the values published by dependsOnSmartPartId.
		/// </summary>
		public void AddDependency(string smartPartId, string dependsOnSmartPartId)
		{
			List<string> sources;
			if (!_dependsOn.TryGetValue(smartPartId, out sources))
			{
				sources = new List<string>();
				_dependsOn.Add(smartPartId, sources);
			}
			sources.Add(dependsOnSmartPartId);
		}

		internal bool DependsOn(string smartPartId, string otherSmartPartId)
		{
			List<string> sources;
			return smartPartId != null && _dependsOn.TryGetValue(smartPartId, out sources) && sources.Contains(otherSmartPartId);
		}

		/// <summary>
		/// The value the smart part published under key, else the value of a smart part it depends on.
		/// </summary>
		public object GetValue(string smartPartId, string key)
		{
			object value;
			if (_values.TryGetValue(smartPartId + "/" + key, out value))
				return value;
			List<string> sources;
			if (smartPartId != null && _dependsOn.TryGetValue(smartPartId, out sources))
			{
				foreach (string source in sources)
				{
					if (_values.TryGetValue(source + "/" + key, out value))
						return value;
				}
			}
			return null;
		}

		/// <summary>
		/// Stores the value the smart part publishes under key and tells the dependents.
		/// </summary>
		public void SetValue(string smartPartId, string key, object value)
		{
			_values[smartPartId + "/" + key] = value;
			SmartPartDependency dependency = new SmartPartDependency(smartPartId, value);
			dependency.Dependencies = this;
			if (SmartPartDependenciesChanged != null)
				SmartPartDependenciesChanged(this, new SmartPartDependenciesChangedEventArgs(key, dependency));
		}
	}
}
