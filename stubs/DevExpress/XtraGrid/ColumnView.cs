// Stand-in for DevExpress.XtraGrid.Views.Base.BaseView and ColumnView (DevExpress WinForms suite,
// not available here): a view holds the data controller over the grid's data source, the columns,
// the focused row and column and the active filter. GridView shows it in the grid control's
// DataGridView. Only the members the callers use.
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.XtraEditors.Filtering;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.FilterEditor;

namespace DevExpress.XtraGrid.Views.Base
{
   public abstract class BaseView : Component
   {
      public enum DataControllerType
      {
         Regular,
         Core
      }

      protected DataControllerType requireDataControllerType = DataControllerType.Regular;
      private int _updateCount;
      private int _synchronizationCount;

      public GridControl GridControl { get; internal set; }

      /// <summary>The pattern view of a detail clone; the stand-in makes no clones, so it stays null.</summary>
      public BaseView SourceView { get; internal set; }

      protected virtual string ViewName
      {
         get { return "BaseView"; }
      }

      internal string RegisteredViewName
      {
         get { return ViewName; }
      }

      public event EventHandler DataSourceChanged;
      public event KeyEventHandler KeyDown;
      public event EventHandler DoubleClick;

      protected virtual void OnEnter()
      {
      }

      protected virtual void OnLeave()
      {
      }

      internal void RaiseEnter()
      {
         OnEnter();
      }

      internal void RaiseLeave()
      {
         OnLeave();
      }

      internal void RaiseDataSourceChanged()
      {
         EventHandler handler = DataSourceChanged;
         if (handler != null)
            handler(this, EventArgs.Empty);
      }

      internal void RaiseKeyDown(KeyEventArgs e)
      {
         KeyEventHandler handler = KeyDown;
         if (handler != null)
            handler(this, e);
      }

      internal void RaiseDoubleClick(EventArgs e)
      {
         EventHandler handler = DoubleClick;
         if (handler != null)
            handler(this, e);
      }

      public void BeginUpdate()
      {
         _updateCount++;
      }

      /// <summary>The last EndUpdate shows the changes made meanwhile.</summary>
      public void EndUpdate()
      {
         if (_updateCount > 0 && --_updateCount == 0)
            LayoutChanged();
      }

      protected bool IsLockUpdate
      {
         get { return _updateCount > 0; }
      }

      public void BeginSynchronization()
      {
         _synchronizationCount++;
      }

      public void EndSynchronization()
      {
         if (_synchronizationCount > 0)
            _synchronizationCount--;
      }

      /// <summary>Takes the visual settings of another view.</summary>
      public virtual void SynchronizeVisual(BaseView viewSource)
      {
      }

      /// <summary>Takes the settings (and with copyEvents the event handlers) of another view.</summary>
      public virtual void Assign(BaseView v, bool copyEvents)
      {
         // Only the event handlers are taken over here; DevExpress's Assign also copies the view's
         // options and appearance settings, which this stub's BaseView does not.
         if (copyEvents)
            Events.AddHandlers(v.Events);
      }

      /// <summary>
      /// Empty in this stub's BaseView, unlike DevExpress, where LayoutChanged recalculates the
      /// view's layout and redraws it; EndUpdate's final call therefore does nothing unless a
      /// subclass overrides this.
      /// </summary>
      public virtual void LayoutChanged()
      {
      }

      internal abstract void Attach(GridControl grid);
      internal abstract void Detach();
      internal abstract void SetDataSource(object dataSource);
   }

   public abstract class ColumnView : BaseView
   {
      private readonly GridColumnCollection _columns;
      private BaseGridController _dataController;
      private object _dataSource;
      private int _focusedRowHandle = GridControl.InvalidRowHandle;
      private GridColumn _focusedColumn;
      private string _activeFilterString = "";

      protected ColumnView()
      {
         _columns = new GridColumnCollection(this);
         _dataController = CreateDataController();
         SetupDataController();
      }

      public GridColumnCollection Columns
      {
         get { return _columns; }
      }

      public BaseGridController DataController
      {
         get { return _dataController; }
      }

      public object DataSource
      {
         get { return _dataSource; }
      }

      public event FocusedRowChangedEventHandler FocusedRowChanged;
      public event EventHandler ColumnFilterChanged;
      public event CancelEventHandler ShowingEditor;

      protected virtual BaseGridController CreateDataController()
      {
         if (requireDataControllerType == DataControllerType.Core)
            return new BaseGridController();
         return new CurrencyDataController();
      }

      protected virtual void SetupDataController()
      {
         _dataController.ListChanged += OnDataControllerListChanged;
      }

      protected virtual void DestroyDataController()
      {
         _dataController.ListChanged -= OnDataControllerListChanged;
         _dataController.Dispose();
      }

      internal override void SetDataSource(object dataSource)
      {
         _dataSource = dataSource;
         _dataController.DataSource = dataSource;
         ColumnsChanged();
         RaiseDataSourceChanged();
      }

      public int RowCount
      {
         get { return _dataController.VisibleCount; }
      }

      public bool IsValidRowHandle(int rowHandle)
      {
         return rowHandle >= 0 && rowHandle < RowCount;
      }

      public object GetRow(int rowHandle)
      {
         return _dataController.GetRow(rowHandle);
      }

      public object GetFocusedRow()
      {
         return GetRow(_focusedRowHandle);
      }

      /// <summary>Handle of the data source row, InvalidRowHandle when it is filtered out or absent.</summary>
      public int GetRowHandle(int dataSourceIndex)
      {
         int handle = _dataController.GetControllerRow(dataSourceIndex);
         return handle < 0 ? GridControl.InvalidRowHandle : handle;
      }

      public object GetRowCellValue(int rowHandle, GridColumn column)
      {
         return column == null ? null : _dataController.GetRowValue(rowHandle, column.FieldName);
      }

      public void SetRowCellValue(int rowHandle, GridColumn column, object value)
      {
         _dataController.SetRowValue(rowHandle, column.FieldName, value);
         RowChanged(rowHandle);
      }

      public int FocusedRowHandle
      {
         get { return _focusedRowHandle; }
         set
         {
            if (value != GridControl.InvalidRowHandle && !IsValidRowHandle(value))
               return;
            if (value == _focusedRowHandle)
               return;
            int prev = _focusedRowHandle;
            _focusedRowHandle = value;
            FocusedRowMoved(prev);
            FocusedRowChangedEventHandler handler = FocusedRowChanged;
            if (handler != null)
               handler(this, new FocusedRowChangedEventArgs(prev, value));
         }
      }

      public GridColumn FocusedColumn
      {
         get { return _focusedColumn; }
         set
         {
            _focusedColumn = value;
            FocusedRowMoved(_focusedRowHandle);
         }
      }

      internal void SetFocusedColumnCore(GridColumn column)
      {
         _focusedColumn = column;
      }

      /// <summary>Value of the focused cell.</summary>
      public object FocusedValue
      {
         get { return GetRowCellValue(_focusedRowHandle, _focusedColumn); }
      }

      /// <summary>Value of the open cell editor.</summary>
      public abstract object EditingValue { get; set; }

      /// <summary>Closes the open cell editor and writes its value to the row.</summary>
      public abstract void CloseEditor();

      /// <summary>Opens the editor of the focused cell.</summary>
      public abstract void ShowEditor();

      /// <summary>True unless a ShowingEditor handler cancels.</summary>
      internal bool RaiseShowingEditor()
      {
         CancelEventArgs e = new CancelEventArgs();
         CancelEventHandler handler = ShowingEditor;
         if (handler != null)
            handler(this, e);
         return !e.Cancel;
      }

      /// <summary>
      /// Filter in DevExpress criteria syntax, e.g. "[City] = 'Berlin'" or "Contains([Name], 'an')";
      /// empty shows every row.
      /// </summary>
      public string ActiveFilterString
      {
         get { return _activeFilterString; }
         set
         {
            value = value ?? "";
            _dataController.Filter = FilterCriteria.Parse(value, _dataController);
            _activeFilterString = value;
            EventHandler handler = ColumnFilterChanged;
            if (handler != null)
               handler(this, EventArgs.Empty);
         }
      }

      /// <summary>Opens the filter dialog with defaultColumn preselected.</summary>
      public void ShowFilterEditor(GridColumn defaultColumn)
      {
         FilterColumnCollection filterColumns = new FilterColumnCollection();
         FilterColumn defaultFilterColumn = null;
         foreach (GridColumn c in _columns)
         {
            if (!c.Visible)
               continue;
            PropertyDescriptor pd = _dataController.GetProperty(c.FieldName);
            FilterColumn fc = new FilterColumn(c.GetCaption(), c.FieldName, pd == null ? typeof(string) : pd.PropertyType);
            filterColumns.Add(fc);
            if (c == defaultColumn || defaultFilterColumn == null)
               defaultFilterColumn = fc;
         }
         using (Form dialog = CreateFilterBuilderDialog(filterColumns, defaultFilterColumn))
            dialog.ShowDialog(GridControl == null ? null : GridControl.FindForm());
      }

      protected virtual Form CreateFilterBuilderDialog(FilterColumnCollection filterColumns, FilterColumn defaultFilterColumn)
      {
         return new FilterBuilder(filterColumns, GridControl == null ? null : GridControl.MenuManager,
            GridControl == null ? null : GridControl.LookAndFeel, this, defaultFilterColumn);
      }

      public override void Assign(BaseView v, bool copyEvents)
      {
         base.Assign(v, copyEvents);
         ColumnView cv = v as ColumnView;
         if (cv == null)
            return;
         _columns.Clear();
         foreach (GridColumn c in cv.Columns)
         {
            GridColumn copy = (GridColumn)Activator.CreateInstance(c.GetType());
            copy.AssignFrom(c);
            _columns.Add(copy);
         }
      }

      /// <summary>
      /// After a change of the rows the focused row handle is kept if it still exists, else it goes
      /// to the last row (or the first on new data); FocusedRowChanged is raised when it moved.
      /// </summary>
      private void OnDataControllerListChanged(object sender, EventArgs e)
      {
         int handle = _focusedRowHandle;
         if (RowCount == 0)
            handle = GridControl.InvalidRowHandle;
         else if (!IsValidRowHandle(handle))
            handle = handle == GridControl.InvalidRowHandle ? 0 : RowCount - 1;
         RowsChanged();
         if (handle != _focusedRowHandle)
            FocusedRowHandle = handle;
      }

      internal virtual void ColumnsChanged()
      {
      }

      internal virtual void RowsChanged()
      {
      }

      internal virtual void RowChanged(int rowHandle)
      {
      }

      internal virtual void FocusedRowMoved(int prevFocusedRowHandle)
      {
      }
   }
}
