using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace Tallatix.DevXPress.CustomControls
{
   /// <summary>
   /// The behaviour SimpleGridView adds to the grid view: the focused row as a bindable object,
   /// the delete key and row double clicks as events, cell colours, read-only cells and editor
   /// lists taken from the row's properties named by the SimpleGridColumns, and the overlay
   /// panels placed over the focused row's preview strip and over the footer.
   /// </summary>
   internal class SimpleGridViewCore
   {
      private readonly SimpleGridView _view;
      private string _debugName = "";
      private object _focusedObject;
      private Control _overlayPanelPreview;
      private Control _overlayPanelFooter;
      private SimpleCurrencyDataController _dataController;
      private bool _suppressDataErrorInfo;
      private Color _restrictedAccessibleCellsBackColor = Color.Empty;

      public SimpleGridViewCore(SimpleGridView view)
      {
         _view = view;
      }

      #region Properties and events

      /// <summary>
      /// Names the view in debug output.
      /// </summary>
      public string DebugName
      {
         get { return _debugName; }
         set { _debugName = value ?? ""; }
      }

      /// <summary>
      /// The object of the focused row, null without one. Setting it focuses the object's row; an
      /// object that is not shown leaves the focus where it is.
      /// </summary>
      public object FocusedObject
      {
         get { return _focusedObject; }
         set
         {
            int rowHandle = FindRowHandle(value);
            if (value != null && rowHandle == GridControl.InvalidRowHandle)
            {
               // The object is the part of the focus path this grid should show.
               if (NavigateFocusTerminationAtPropertyPathPartNotFound)
                  RaiseNavigateFocusTermination();
               return;
            }

            _view.FocusedRowHandle = rowHandle;
            UpdateFocusedObject();

            if (value != null && NavigateFocusTerminationAfterRowFocused)
               RaiseNavigateFocusTermination();
         }
      }

      public event EventHandler FocusedObjectChanged;
      public event EventHandler DeleteKeyPressed;
      public event EventHandler RowDoubleClicked;
      public event CreateOverlayPanelEventHandler CreateOverlayPanelPreview;
      public event CreateOverlayPanelEventHandler CreateOverlayPanelFooter;

      /// <summary>
      /// The focused row shows a preview strip as soon as someone supplies its overlay panel.
      /// </summary>
      public bool ShallDisplayOverlayPanelPreview
      {
         get { return CreateOverlayPanelPreview != null; }
      }

      /// <summary>
      /// Ends a focus navigation (e.g. of a plausi error) once FocusedObject has focused the row.
      /// </summary>
      public bool NavigateFocusTerminationAfterRowFocused { get; set; }

      /// <summary>
      /// Ends a focus navigation when FocusedObject is given an object this grid does not show.
      /// </summary>
      public bool NavigateFocusTerminationAtPropertyPathPartNotFound { get; set; }

      /// <summary>
      /// Read by the navigating view: end the navigation before it focuses a column.
      /// </summary>
      public bool NavigateFocusTerminationBeforeColumnFocused { get; set; }

      public event EventHandler NavigateFocusTermination;

      public bool AtFocusedRowChangedCollapseAllDetails { get; set; }

      public bool AutoMoveFocusAtMasterRowExpanded { get; set; }

      public bool SuppressDataErrorInfo
      {
         get { return _suppressDataErrorInfo; }
         set
         {
            _suppressDataErrorInfo = value;
            if (_dataController != null)
               _dataController.SuppressDataErrorInfo = value;
         }
      }

      /// <summary>
      /// Back colour of the cells made read-only through SimpleGridColumn.FieldNameReadOnly;
      /// Color.Empty leaves them as they are.
      /// </summary>
      public Color RestrictedAccessibleCellsBackColor
      {
         get { return _restrictedAccessibleCellsBackColor; }
         set { _restrictedAccessibleCellsBackColor = value; }
      }

      #endregion

      #region Methods called by SimpleGridView

      /// <summary>
      /// Registers the SimpleGridView view info and painter with the view's grid control.
      /// </summary>
      public void Tweak()
      {
         GridControl grid = _view.GridControl;
         if (grid != null && grid.AvailableViews[SimpleGridInfoRegistrator.SimpleGridViewName] == null)
            grid.AvailableViews.Add(new SimpleGridInfoRegistrator());
      }

      public void RaiseNavigateFocusTermination()
      {
         EventHandler handler = NavigateFocusTermination;
         if (handler != null)
            handler(_view, EventArgs.Empty);
      }

      /// <summary>
      /// Takes the focused row's object again and tells the bindings, also when it is the same.
      /// </summary>
      public void UpdateFocusedObjectProperty()
      {
         _focusedObject = _view.GetFocusedRow();
         OnFocusedObjectChanged();
      }

      public BaseGridController CreateDataController(bool core)
      {
         if (core)
            return new BaseGridController();
         return new SimpleCurrencyDataController();
      }

      public void SetupDataController()
      {
         _dataController = _view.DataController as SimpleCurrencyDataController;
         if (_dataController != null)
         {
            _dataController.SuppressDataErrorInfo = _suppressDataErrorInfo;
            _dataController.BindingListChangingEnd = OnBindingListChangingEnd;
         }
      }

      public void DestroyDataController()
      {
         if (_dataController != null)
         {
            _dataController.BindingListChangingEnd = null;
            _dataController = null;
         }
      }

      /// <summary>
      /// The rows move under the preview panel, so it is hidden until the next drawing of the
      /// focused row places it again.
      /// </summary>
      public void InternalSetTopRowIndex(int newTopRowIndex)
      {
         if (_overlayPanelPreview != null)
            _overlayPanelPreview.Visible = false;
      }

      public void DisposeImpl(bool disposing)
      {
         if (!disposing)
            return;

         RemoveViewsOverlayPanelPreview();
         RemoveViewsOverlayPanelFooter();
         DestroyDataController();
      }

      /// <summary>
      /// Runs after the user handlers: restricted cells get RestrictedAccessibleCellsBackColor.
      /// </summary>
      public void OnCustomDrawCell(RowCellCustomDrawEventArgs e)
      {
         if (!_restrictedAccessibleCellsBackColor.IsEmpty && IsCellRestricted(e.RowHandle, e.Column as SimpleGridColumn))
            e.Appearance.BackColor = _restrictedAccessibleCellsBackColor;
      }

      public void RemoveViewsOverlayPanelPreview()
      {
         RemoveOverlayPanel(ref _overlayPanelPreview);
      }

      public void RemoveViewsOverlayPanelFooter()
      {
         RemoveOverlayPanel(ref _overlayPanelFooter);
      }

      /// <summary>
      /// Removes the overlay panels of every SimpleGridView of the grid control; with
      /// exceptMainViewFooter the main view keeps its footer panel.
      /// </summary>
      public void RemoveViewsOverlayPanelsRecursive(bool exceptMainViewFooter)
      {
         GridControl grid = _view.GridControl;
         if (grid == null)
         {
            RemoveOwnOverlayPanels(exceptMainViewFooter);
            return;
         }

         foreach (BaseView view in grid.Views)
         {
            SimpleGridView sgv = view as SimpleGridView;
            if (sgv != null)
               sgv.SimpleGridViewImpl.RemoveOwnOverlayPanels(exceptMainViewFooter);
         }
      }

      #endregion

      #region View event handlers

      public void OnFocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
      {
         if (AtFocusedRowChangedCollapseAllDetails)
            _view.CollapseAllDetails();

         // The preview strip moves to the new row; its panel is asked for again there. When the rows
         // lost the previous row, the filter or list change focuses the object again.
         RemoveViewsOverlayPanelPreview();
         if (e.PrevFocusedRowHandle < _view.RowCount)
            UpdateFocusedObject();
      }

      public void OnDataSourceChanged(object sender, EventArgs e)
      {
         RemoveViewsOverlayPanelsRecursive(false);
         UpdateFocusedObject();
      }

      public void OnMasterRowExpandedOrDetailSwitched(object sender, CustomMasterRowEventArgs e)
      {
         RemoveViewsOverlayPanelPreview();

         if (!AutoMoveFocusAtMasterRowExpanded)
            return;

         BaseView detail = _view.GetDetailView(e.RowHandle, e.RelationIndex);
         if (detail != null)
            _view.GridControl.FocusedView = detail;
      }

      /// <summary>
      /// The delete key is handed to DeleteKeyPressed when someone listens.
      /// </summary>
      public void OnKeyDown(object sender, KeyEventArgs e)
      {
         EventHandler handler = DeleteKeyPressed;
         if (e.KeyCode == Keys.Delete && e.Modifiers == Keys.None && handler != null)
         {
            handler(_view, EventArgs.Empty);
            e.Handled = true;
         }
      }

      /// <summary>
      /// A cell of a SimpleGridColumn with FieldNameBackColor takes the row's colour property.
      /// </summary>
      public void OnRowCellStyle(object sender, RowCellStyleEventArgs e)
      {
         SimpleGridColumn column = e.Column as SimpleGridColumn;
         if (column == null || String.IsNullOrEmpty(column.FieldNameBackColor))
            return;

         object color = GetRowProperty(e.RowHandle, column.FieldNameBackColor);
         if (color is Color && !((Color)color).IsEmpty)
            e.Appearance.BackColor = (Color)color;
      }

      /// <summary>
      /// Restricted cells get no editor.
      /// </summary>
      public void OnShowingEditor(object sender, CancelEventArgs e)
      {
         if (IsCellRestricted(_view.FocusedRowHandle, _view.FocusedColumn as SimpleGridColumn))
            e.Cancel = true;
      }

      /// <summary>
      /// A SimpleRepositoryItemCombo of a column with FieldNameColumnEditDataSource lists the
      /// row's property of that name.
      /// </summary>
      public void OnCustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
      {
         SimpleGridColumn column = e.Column as SimpleGridColumn;
         SimpleRepositoryItemCombo combo = e.RepositoryItem as SimpleRepositoryItemCombo;
         if (column == null || combo == null || String.IsNullOrEmpty(column.FieldNameColumnEditDataSource))
            return;

         combo.DataSource = GetRowProperty(e.RowHandle, column.FieldNameColumnEditDataSource);
      }

      public void OnCustomDrawRowPreview(object sender, RowObjectCustomDrawEventArgs e)
      {
         if (!ShallDisplayOverlayPanelPreview || e.RowHandle != _view.FocusedRowHandle)
            return;

         if (_overlayPanelPreview == null)
            _overlayPanelPreview = CreateOverlayPanel(CreateOverlayPanelPreview);
         if (_overlayPanelPreview == null)
            return;

         PlaceOverlayPanel(_overlayPanelPreview, e.Bounds);
         e.Handled = true;
      }

      public void OnCustomDrawFooter(object sender, RowObjectCustomDrawEventArgs e)
      {
         if (CreateOverlayPanelFooter == null)
            return;

         if (_overlayPanelFooter == null)
            _overlayPanelFooter = CreateOverlayPanel(CreateOverlayPanelFooter);
         if (_overlayPanelFooter == null)
            return;

         PlaceOverlayPanel(_overlayPanelFooter, e.Bounds);
         e.Handled = true;
      }

      /// <summary>
      /// The focused object stays focused when the filter still shows it.
      /// </summary>
      public void OnColumnFilterChanged(object sender, EventArgs e)
      {
         KeepFocusedObject();
      }

      /// <summary>
      /// Column headers are drawn by the base; e is null for header elements other than columns.
      /// </summary>
      public void OnCustomDrawColumnHeader(object sender, ColumnHeaderCustomDrawEventArgs e)
      {
      }

      /// <summary>
      /// Only a double click on a row is handed to RowDoubleClicked.
      /// </summary>
      public void OnDoubleClick(object sender, EventArgs e)
      {
         MouseEventArgs me = e as MouseEventArgs;
         if (me == null)
            return;

         GridHitInfo hitInfo = _view.CalcHitInfo(me.Location);
         EventHandler handler = RowDoubleClicked;
         if (hitInfo.InRow && handler != null)
            handler(_view, EventArgs.Empty);
      }

      #endregion

      #region Helpers

      /// <summary>
      /// After the bound list changed, the focused object is focused again wherever it went.
      /// </summary>
      private void OnBindingListChangingEnd(object sender, EventArgs e)
      {
         KeepFocusedObject();
      }

      private void KeepFocusedObject()
      {
         int rowHandle = FindRowHandle(_focusedObject);
         if (rowHandle != GridControl.InvalidRowHandle && rowHandle != _view.FocusedRowHandle)
            _view.FocusedRowHandle = rowHandle;
         UpdateFocusedObject();
      }

      private void UpdateFocusedObject()
      {
         object focused = _view.GetFocusedRow();
         if (ReferenceEquals(focused, _focusedObject))
            return;

         RemoveViewsOverlayPanelPreview();
         _focusedObject = focused;
         OnFocusedObjectChanged();
      }

      private void OnFocusedObjectChanged()
      {
         Debug.WriteLine("SimpleGridView " + _debugName + ": focused object " + _focusedObject);
         EventHandler handler = FocusedObjectChanged;
         if (handler != null)
            handler(_view, EventArgs.Empty);
      }

      private int FindRowHandle(object value)
      {
         IList list = value == null || _view.DataSource == null ? null : ListBindingHelper.GetList(_view.DataSource) as IList;
         int index = list == null ? -1 : list.IndexOf(value);
         return index < 0 ? GridControl.InvalidRowHandle : _view.GetRowHandle(index);
      }

      private object GetRowProperty(int rowHandle, string propertyName)
      {
         object row = _view.GetRow(rowHandle);
         PropertyDescriptor property = row == null ? null : TypeDescriptor.GetProperties(row)[propertyName];
         return property == null ? null : property.GetValue(row);
      }

      /// <summary>
      /// A cell is restricted when its column names a FieldNameReadOnly property that is true for
      /// the row.
      /// </summary>
      private bool IsCellRestricted(int rowHandle, SimpleGridColumn column)
      {
         if (column == null || String.IsNullOrEmpty(column.FieldNameReadOnly))
            return false;

         object readOnly = GetRowProperty(rowHandle, column.FieldNameReadOnly);
         return readOnly is bool && (bool)readOnly;
      }

      private Control CreateOverlayPanel(CreateOverlayPanelEventHandler handler)
      {
         CreateOverlayPanelEventArgs args = new CreateOverlayPanelEventArgs(_view);
         handler(_view, args);
         return args.OverlayPanel;
      }

      private void PlaceOverlayPanel(Control panel, Rectangle bounds)
      {
         if (panel.Parent != _view.GridControl)
         {
            _view.GridControl.Controls.Add(panel);
            panel.BringToFront();
         }
         if (panel.Bounds != bounds)
            panel.Bounds = bounds;
         panel.Visible = true;
      }

      private static void RemoveOverlayPanel(ref Control panel)
      {
         if (panel == null)
            return;

         if (panel.Parent != null)
            panel.Parent.Controls.Remove(panel);
         panel = null;
      }

      private void RemoveOwnOverlayPanels(bool exceptMainViewFooter)
      {
         RemoveViewsOverlayPanelPreview();
         if (!exceptMainViewFooter || _view.GridControl == null || _view.GridControl.MainView != _view)
            RemoveViewsOverlayPanelFooter();
      }

      #endregion
   }
}
