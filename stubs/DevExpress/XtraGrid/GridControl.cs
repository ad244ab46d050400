// Stand-in for DevExpress.XtraGrid.GridControl (DevExpress WinForms suite, not available here):
// a UserControl holding a DataGridView, which the main view fills with its rows, and a footer
// strip below it. Only the members the callers use.
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils.Menu;
using DevExpress.XtraGrid.Registrator;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid
{
   public class GridControl : UserControl
   {
      public const int InvalidRowHandle = -2147483648;
      public const int NewItemRowHandle = -2147483647;

      internal readonly DataGridView Grid;
      internal readonly Panel Footer;
      private readonly InfoCollection _availableViews = new InfoCollection();
      private readonly List<BaseView> _views = new List<BaseView>();
      private readonly UserLookAndFeel _lookAndFeel = new UserLookAndFeel();
      private BaseView _mainView;
      private BaseView _focusedView;
      private object _dataSource;

      public GridControl()
      {
         Grid = new DataGridView();
         Grid.Dock = DockStyle.Fill;
         Grid.VirtualMode = true;
         Grid.AutoGenerateColumns = false;
         Grid.AllowUserToAddRows = false;
         Grid.AllowUserToDeleteRows = false;
         Grid.AllowUserToResizeRows = false;
         Grid.MultiSelect = false;
         Grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
         Grid.RowHeadersWidth = 24;
         Footer = new Panel();
         Footer.Dock = DockStyle.Bottom;
         Footer.Height = 24;
         Footer.Visible = false;
         Controls.Add(Grid);
         Controls.Add(Footer);
         // Only the GridView registrator is added; DevExpress fills AvailableViews with the
         // registrators of all its view kinds, such as card and banded grid views.
         _availableViews.Add(new GridInfoRegistrator());
      }

      public IDXMenuManager MenuManager { get; set; }

      public UserLookAndFeel LookAndFeel
      {
         get { return _lookAndFeel; }
      }

      /// <summary>Registrators by view name; they make each view's view info and painter.</summary>
      public InfoCollection AvailableViews
      {
         get { return _availableViews; }
      }

      public IList<BaseView> Views
      {
         get { return _views; }
      }

      public object DataSource
      {
         get { return _dataSource; }
         set
         {
            _dataSource = value;
            if (_mainView != null)
               _mainView.SetDataSource(value);
         }
      }

      public BaseView MainView
      {
         get { return _mainView; }
         set
         {
            if (_mainView == value)
               return;
            if (_mainView != null)
            {
               _mainView.Detach();
               _views.Remove(_mainView);
            }
            _mainView = value;
            _focusedView = value;
            if (value != null)
            {
               _views.Add(value);
               value.Attach(this);
               value.SetDataSource(_dataSource);
            }
         }
      }

      public BaseView FocusedView
      {
         get { return _focusedView; }
         set { _focusedView = value; }
      }

      protected override void OnEnter(System.EventArgs e)
      {
         base.OnEnter(e);
         if (_focusedView != null)
            _focusedView.RaiseEnter();
      }

      protected override void OnLeave(System.EventArgs e)
      {
         if (_focusedView != null)
            _focusedView.RaiseLeave();
         base.OnLeave(e);
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            foreach (BaseView view in _views.ToArray())
               view.Dispose();
            _views.Clear();
            _mainView = _focusedView = null;
         }
         base.Dispose(disposing);
      }
   }
}

namespace DevExpress.XtraGrid.Data
{
   /// <summary>Present only so that the namespace the callers import exists.</summary>
   internal sealed class GridDataController
   {
   }
}

namespace DevExpress.XtraGrid.Filter
{
   /// <summary>Present only so that the namespace the callers import exists.</summary>
   internal sealed class GridFilterPopup
   {
   }
}
