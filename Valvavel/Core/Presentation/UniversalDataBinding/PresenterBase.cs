using System;
using System.ComponentModel;
using Tallatix.ApplicationFrame.Infrastructure;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
	/// <summary>
	/// Base of the presenters: holds the view, whose DataBindingComponent runs the presenter's
	/// [BindingAction] methods, and raises PropertyChanged for the bindings.
	/// </summary>
	public abstract class PresenterBase : INotifyPropertyChanged, IDisposable
	{
		private IView _view;

		public event PropertyChangedEventHandler PropertyChanged;

		protected PresenterBase()
		{
		}

		/// <summary>
		/// Setting a view connects its DataBindingComponent to this presenter and calls OnViewSet.
		/// </summary>
		public IView View
		{
			get { return _view; }
			set
			{
				_view = value;
				if (_view != null)
				{
					if (_view.DataBindingComponent != null)
						_view.DataBindingComponent.Presenter = this;
					OnViewSet();
				}
			}
		}

		public virtual void FirePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Called when the view has been set; sets up the bindings and the actions.
		/// </summary>
		protected virtual void OnViewSet()
		{
			InitBindings();
			InitActions();
		}

		protected virtual void InitBindings()
		{
		}

		protected virtual void InitActions()
		{
		}

		/// <summary>
		/// Called by the view when it is loaded.
		/// </summary>
		public virtual void OnViewReady()
		{
		}

		/// <summary>
		/// Closes the view: runs its "ClosePresenter" action.
		/// </summary>
		protected virtual void CloseView()
		{
			if (_view != null)
				_view.DataBindingComponent.RunAction("ClosePresenter");
		}

		public virtual void ClosePresenter()
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
