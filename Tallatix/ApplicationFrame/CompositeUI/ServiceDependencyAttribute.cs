using System;

namespace Tallatix.ApplicationFrame.CompositeUI
{
	/// <summary>
	/// Marks a property the builder fills with the work item's service of the property type
	/// (the WorkItem itself is one of its services).
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public sealed class ServiceDependencyAttribute : Attribute
	{
	}
}
