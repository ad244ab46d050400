using System;

namespace Tallatix.ApplicationFrame.CompositeUI
{
	/// <summary>
	/// Marks a property the builder fills with the work item's SmartPartDependencies.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public sealed class SmartPartDependenciesListDependencyAttribute : Attribute
	{
	}
}
