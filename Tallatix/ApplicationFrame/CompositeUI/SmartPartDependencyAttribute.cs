using System;

namespace Tallatix.ApplicationFrame.CompositeUI
{
	/// <summary>
	/// Marks a presenter property that is passed to the smart parts depending on this one under
	/// the key StateKey.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public sealed class SmartPartDependencyAttribute : Attribute
	{
		private string _stateKey;

		public SmartPartDependencyAttribute(string stateKey)
		{
			_stateKey = stateKey;
		}

		public string StateKey
		{
			get { return _stateKey; }
		}
	}
}
