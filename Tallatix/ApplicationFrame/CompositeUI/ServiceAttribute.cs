using System;

namespace Tallatix.ApplicationFrame.CompositeUI
{
	/// <summary>
	/// Marks a class as a service; WorkItem.Services.AddNew registers it under RegisterAs.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public sealed class ServiceAttribute : Attribute
	{
		private Type _registerAs;

		public ServiceAttribute(Type registerAs)
		{
			_registerAs = registerAs;
		}

		/// <summary>
		/// The type the service is found under.
		/// </summary>
		public Type RegisterAs
		{
			get { return _registerAs; }
		}
	}
}
