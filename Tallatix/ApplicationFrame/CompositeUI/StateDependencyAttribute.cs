using System;

namespace Tallatix.ApplicationFrame.CompositeUI
{
	/// <summary>
	/// Marks a presenter property that follows the state value with the key Id.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public sealed class StateDependencyAttribute : Attribute
	{
		private string _id;

		public StateDependencyAttribute(string id)
		{
			_id = id;
		}

		public string Id
		{
			get { return _id; }
		}
	}
}
