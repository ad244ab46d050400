/*
 * Shows smart parts as stacked, fill-docked child controls of a panel and keeps them in a list in
 * the order first shown. Show adds a part once, attaches a presenter part to this workspace, and
 * then activates it. Activate brings the part's control to the front and raises
 * SmartPartActivated. Close lets SmartPartClosing handlers cancel before the part is removed. A
 * presenter part appears through its View, which, like any other part, must be a Control.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using Tallatix.ApplicationFrame.CompositeUI.SmartParts;

namespace Tallatix.ApplicationFrame.CompositeUI.WinForms
{
	/// <summary>
	/// Workspace that stacks its smart parts like a deck of cards; the active one is on top.
	/// An IPresenter smart part is shown by its view and attached to this workspace.
	/// </summary>
	public class DeckWorkspace : Panel, IWorkspace, IWorkspacePresenter
	{
		private readonly List<object> _smartParts = new List<object>();
		private object _activeSmartPart;

		public event EventHandler<WorkspaceCancelEventArgs> SmartPartClosing;
		public event EventHandler<WorkspaceEventArgs> SmartPartActivated;

		public object ActiveSmartPart
		{
			get { return _activeSmartPart; }
		}

		public ReadOnlyCollection<object> SmartParts
		{
			get { return _smartParts.AsReadOnly(); }
		}

		public void Show(object smartPart)
		{
			if (!_smartParts.Contains(smartPart))
			{
				_smartParts.Add(smartPart);
				IPresenter presenter = smartPart as IPresenter;
				if (presenter != null)
					presenter.Attach(this);
				Control control = GetControl(smartPart);
				control.Dock = DockStyle.Fill;
				Controls.Add(control);
			}
			Activate(smartPart);
		}

		public void Activate(object smartPart)
		{
			GetControl(smartPart).BringToFront();
			_activeSmartPart = smartPart;
			if (SmartPartActivated != null)
				SmartPartActivated(this, new WorkspaceEventArgs(smartPart));
		}

		public void Close(object smartPart)
		{
			if (!_smartParts.Contains(smartPart))
				return;
			WorkspaceCancelEventArgs e = new WorkspaceCancelEventArgs(smartPart);
			if (SmartPartClosing != null)
				SmartPartClosing(this, e);
			if (e.Cancel)
				return;
			_smartParts.Remove(smartPart);
			Controls.Remove(GetControl(smartPart));
			// The last part in the list is activated next, not the one that was active before:
			// with A, B and C shown and A active, closing B activates C.
			_activeSmartPart = null;
			if (_smartParts.Count > 0)
				Activate(_smartParts[_smartParts.Count - 1]);
		}

		private static Control GetControl(object smartPart)
		{
			IPresenter presenter = smartPart as IPresenter;
			return (Control)(presenter != null ? presenter.View : smartPart);
		}
	}
}
