using System;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
	/// <summary>
	/// Names a presenter method as an action DataBindingComponent.RunAction can run.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
	public sealed class BindingActionAttribute : Attribute
	{
		private string _name;

		public BindingActionAttribute(string name)
		{
			_name = name;
		}

		public string Name
		{
			get { return _name; }
		}
	}
}
