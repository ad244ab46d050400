using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
	/// <summary>
	/// A view's bindings by name, and the actions of its presenter: RunAction calls the
	/// presenter method marked [BindingAction(name)].
	/// </summary>
	public class DataBindingComponent : Component
	{
		private IBindingDictionary _bindingDictionary = new BindingDictionary();
		private PresenterBase _presenter;
		private bool _disposed;

		/// <summary>
		/// The bindings by name; null once disposed.
		/// </summary>
		public IBindingDictionary BindingDictionary
		{
			get { return _bindingDictionary; }
		}

		/// <summary>
		/// The presenter whose actions are run; set when the presenter gets the view.
		/// </summary>
		public PresenterBase Presenter
		{
			get { return _presenter; }
			set { _presenter = value; }
		}

		/// <summary>
		/// Runs the presenter's action of that name. Without a presenter nothing is bound, so
		/// nothing runs.
		/// </summary>
		public void RunAction(string actionName)
		{
			if (_disposed)
				throw new ObjectDisposedException(GetType().Name);
			if (_presenter == null)
				return;
			foreach (MethodInfo method in _presenter.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				foreach (BindingActionAttribute action in method.GetCustomAttributes(typeof(BindingActionAttribute), true))
				{
					if (action.Name == actionName)
					{
						try
						{
							method.Invoke(_presenter, null);
						}
						catch (TargetInvocationException exception)
						{
							ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
						}
						return;
					}
				}
			}
			throw new InvalidOperationException("Presenter " + _presenter.GetType().Name + " has no action " + actionName);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_disposed = true;
				_bindingDictionary = null;
				_presenter = null;
			}
			base.Dispose(disposing);
		}
	}
}
