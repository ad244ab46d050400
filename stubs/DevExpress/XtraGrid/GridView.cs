// Stand-in for DevExpress.XtraGrid.Views.Grid.GridView (DevExpress WinForms suite, not available
// here): shows the view's rows in the grid control's DataGridView (virtual mode) and raises the
// view events from it: focused row, key, double click, cell style, cell drawing, showing editor,
// cell editor, row preview, footer and column header drawing. A popup container editor opens its
// PopupControl in a drop-down below the cell. Master-detail rows are not shown. Only the members
// the callers use.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Registrator;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.Drawing;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid.Views.Grid
{
   public class GridOptionsView
   {
      private readonly GridView _view;
      private bool _showFooter;

      internal GridOptionsView(GridView view)
      {
         _view = view;
         ShowHorzLines = true;
      }

      public bool ShowHorzLines { get; set; }

      public bool ShowFooter
      {
         get { return _showFooter; }
         set { _showFooter = value; _view.FooterChanged(); }
      }
   }

   public class GridViewAppearances
   {
      public GridViewAppearances()
      {
         HorzLine = new AppearanceObject { BackColor = SystemColors.ControlDark };
      }

      public AppearanceObject HorzLine { get; private set; }
   }

   public class GridView : ColumnView
   {
      private readonly GridOptionsView _optionsView;
      private readonly GridViewAppearances _appearance = new GridViewAppearances();
      private readonly Dictionary<RepositoryItemPopupContainerEdit, ToolStripDropDown> _dropDowns = new Dictionary<RepositoryItemPopupContainerEdit, ToolStripDropDown>();
      private DataGridView _grid;
      private GridViewInfo _viewInfo;
      private GridPainter _painter;
      private bool _syncing;
      private bool _wasCurrentAtMouseDown;
      private bool _disposed;
      private RepositoryItemPopupContainerEdit _popupItem;
      private ToolStripDropDown _popup;
      private int _editRowHandle;
      private GridColumn _editColumn;
      private object _editingValue;
      private object _editStartValue;

      public GridView() : this(null)
      {
      }

      public GridView(GridControl grid)
      {
         _optionsView = new GridOptionsView(this);
         GridControl = grid;
      }

      protected override string ViewName
      {
         get { return "GridView"; }
      }

      public GridOptionsView OptionsView
      {
         get { return _optionsView; }
      }

      public GridViewAppearances Appearance
      {
         get { return _appearance; }
      }

      /// <summary>
      /// Never raised in this stub, which has no detail rows.
      /// </summary>
      public event CustomMasterRowEventHandler MasterRowExpanded;
      public event RowCellStyleEventHandler RowCellStyle;
      public event CustomRowCellEditEventHandler CustomRowCellEdit;
      public event RowObjectCustomDrawEventHandler CustomDrawRowPreview;
      public event RowObjectCustomDrawEventHandler CustomDrawFooter;
      public event RowCellCustomDrawEventHandler CustomDrawCell;

      /// <summary>View info made by the registrator of ViewName in the grid control, else the GridView one.</summary>
      public GridViewInfo ViewInfo
      {
         get
         {
            if (_viewInfo == null)
               _viewInfo = (GridViewInfo)Registrator.CreateViewInfo(this);
            return _viewInfo;
         }
      }

      public GridPainter Painter
      {
         get
         {
            if (_painter == null)
               _painter = (GridPainter)Registrator.CreatePainter(this);
            return _painter;
         }
      }

      private BaseInfoRegistrator Registrator
      {
         get
         {
            BaseInfoRegistrator registrator = GridControl == null ? null : GridControl.AvailableViews[RegisteredViewName];
            return registrator ?? new GridInfoRegistrator();
         }
      }

      internal DataGridView Grid
      {
         get { return _grid; }
      }

      #region master-detail (no detail views in the stand-in)

      public bool IsMasterRow(int rowHandle)
      {
         // Always false in this stub, while DevExpress reports true for a row that has detail
         // relations.
         return false;
      }

      public bool GetMasterRowExpanded(int rowHandle)
      {
         return false;
      }

      public BaseView GetDetailView(int rowHandle, int relationIndex)
      {
         // Always null in this stub, while DevExpress returns the row's detail view once it has
         // been created.
         return null;
      }

      public void CollapseAllDetails()
      {
      }

      public virtual bool CanResizeDetailRow(int rowHandle)
      {
         return true;
      }

      #endregion

      protected virtual void InternalSetTopRowIndex(int newTopRowIndex)
      {
         if (_grid != null && newTopRowIndex >= 0 && newTopRowIndex < _grid.RowCount && _grid.FirstDisplayedScrollingRowIndex != newTopRowIndex)
            _grid.FirstDisplayedScrollingRowIndex = newTopRowIndex;
      }

      protected virtual void RaiseCustomDrawCell(RowCellCustomDrawEventArgs e)
      {
         RowCellCustomDrawEventHandler handler = CustomDrawCell;
         if (handler != null)
            handler(this, e);
      }

      /// <summary>Called for each column header the grid draws; the GridView itself draws it as is.</summary>
      protected virtual void RaiseCustomDrawColumnHeader(EventArgs e)
      {
      }

      internal void RaiseCustomDrawRowPreview(RowObjectCustomDrawEventArgs e)
      {
         RowObjectCustomDrawEventHandler handler = CustomDrawRowPreview;
         if (handler != null)
            handler(this, e);
      }

      internal void RaiseCustomDrawFooter(RowObjectCustomDrawEventArgs e)
      {
         RowObjectCustomDrawEventHandler handler = CustomDrawFooter;
         if (handler != null)
            handler(this, e);
      }

      /// <summary>Which row and column lie at a point of the grid control.</summary>
      public GridHitInfo CalcHitInfo(Point pt)
      {
         GridHitInfo hi = new GridHitInfo();
         if (_grid == null)
            return hi;
         DataGridView.HitTestInfo ht = _grid.HitTest(pt.X, pt.Y);
         // Only InRow and RowHandle are filled, and only for cells and row headers; the DevExpress
         // hit info also names the column and the other areas of the view.
         if (ht.RowIndex >= 0 && (ht.Type == DataGridViewHitTestType.Cell || ht.Type == DataGridViewHitTestType.RowHeader))
         {
            hi.InRow = true;
            hi.RowHandle = ht.RowIndex;
         }
         return hi;
      }

      /// <summary>Sets each visible column to the width its view info computes.</summary>
      public void BestFitColumns()
      {
         foreach (GridColumn c in Columns)
            if (c.Visible)
               c.Width = ViewInfo.CalcColumnBestWidth(c);
      }

      public override void SynchronizeVisual(BaseView viewSource)
      {
         base.SynchronizeVisual(viewSource);
         GridView gv = viewSource as GridView;
         if (gv == null)
            return;
         OptionsView.ShowHorzLines = gv.OptionsView.ShowHorzLines;
         OptionsView.ShowFooter = gv.OptionsView.ShowFooter;
      }

      public override void Assign(BaseView v, bool copyEvents)
      {
         base.Assign(v, copyEvents);
         SynchronizeVisual(v);
      }

      public override void LayoutChanged()
      {
         ColumnsChanged();
      }

      #region editing

      public override object EditingValue
      {
         get
         {
            if (_popupItem != null)
               return _editingValue;
            // Outside a popup this is the text box's edited text, since all columns here are text
            // box columns; DevExpress returns the in-place editor's own value.
            if (_grid != null && _grid.IsCurrentCellInEditMode)
               return _grid.CurrentCell.EditedFormattedValue;
            return null;
         }
         set
         {
            if (_popupItem != null)
               _editingValue = value;
            else if (_grid != null && _grid.EditingControl != null)
               _grid.EditingControl.Text = Convert.ToString(value);
         }
      }

      public override void CloseEditor()
      {
         if (_popup != null)
            _popup.Close();
         else if (_grid != null && _grid.IsCurrentCellInEditMode)
            _grid.EndEdit();
      }

      public override void ShowEditor()
      {
         if (_grid != null && _grid.CurrentCell != null)
            _grid.BeginEdit(true);
      }

      private void ShowPopup(RepositoryItemPopupContainerEdit item, int rowHandle, GridColumn column)
      {
         if (item.PopupControl == null)
            return;
         ToolStripDropDown dropDown;
         if (!_dropDowns.TryGetValue(item, out dropDown))
         {
            ToolStripControlHost host = new ToolStripControlHost(item.PopupControl);
            host.AutoSize = false;
            host.Margin = Padding.Empty;
            host.Padding = Padding.Empty;
            dropDown = new ToolStripDropDown();
            dropDown.Padding = Padding.Empty;
            dropDown.Font = _grid.Font;
            // A drop-down is no container control: the list controls inside need a binding context.
            item.PopupControl.BindingContext = new BindingContext();
            dropDown.Items.Add(host);
            dropDown.Closed += OnPopupClosed;
            _dropDowns[item] = dropDown;
         }
         Rectangle cell = _grid.GetCellDisplayRectangle(_grid.CurrentCell.ColumnIndex, rowHandle, false);
         dropDown.Items[0].Size = new Size(Math.Max(cell.Width, item.PopupControl.Width), item.PopupControl.Height);
         dropDown.AutoClose = item.CloseOnLostFocus || item.CloseOnOuterMouseClick;
         _popupItem = item;
         _popup = dropDown;
         _editRowHandle = rowHandle;
         _editColumn = column;
         _editStartValue = _editingValue = GetRowCellValue(rowHandle, column);
         dropDown.Show(_grid, new Point(cell.Left, cell.Top + _grid.RowTemplate.Height));
      }

      /// <summary>The item's Closed handlers may set EditingValue; a changed value is written to the row.</summary>
      private void OnPopupClosed(object sender, ToolStripDropDownClosedEventArgs e)
      {
         RepositoryItemPopupContainerEdit item = _popupItem;
         _popup = null;
         if (item == null)
            return;
         item.RaiseClosed(new ClosedEventArgs(e.CloseReason == ToolStripDropDownCloseReason.Keyboard ? PopupCloseMode.Cancel : PopupCloseMode.Normal));
         _popupItem = null;
         // The changed value is written whatever the close mode, so after an Escape close it is
         // kept unless a Closed handler restores EditingValue; DevExpress discards the popup's
         // value on a cancelled close.
         if (!Equals(_editingValue, _editStartValue))
            SetRowCellValue(_editRowHandle, _editColumn, _editingValue);
         if (_grid != null)
            _grid.Focus();
      }

      #endregion

      #region the DataGridView

      internal override void Attach(GridControl grid)
      {
         GridControl = grid;
         _grid = grid.Grid;
         _viewInfo = null;
         _painter = null;
         _grid.CellValueNeeded += OnCellValueNeeded;
         _grid.CellValuePushed += OnCellValuePushed;
         _grid.CellFormatting += OnCellFormatting;
         _grid.CellPainting += OnCellPainting;
         _grid.RowPostPaint += OnRowPostPaint;
         _grid.CellBeginEdit += OnCellBeginEdit;
         _grid.CurrentCellChanged += OnCurrentCellChanged;
         _grid.CellMouseDown += OnCellMouseDown;
         _grid.CellClick += OnCellClick;
         _grid.KeyDown += OnGridKeyDown;
         _grid.MouseDoubleClick += OnGridMouseDoubleClick;
         _grid.ColumnHeaderMouseClick += OnColumnHeaderMouseClick;
         _grid.Scroll += OnGridScroll;
         grid.Footer.Paint += OnFooterPaint;
         FooterChanged();
         ColumnsChanged();
      }

      internal override void Detach()
      {
         if (_grid == null)
            return;
         _grid.CellValueNeeded -= OnCellValueNeeded;
         _grid.CellValuePushed -= OnCellValuePushed;
         _grid.CellFormatting -= OnCellFormatting;
         _grid.CellPainting -= OnCellPainting;
         _grid.RowPostPaint -= OnRowPostPaint;
         _grid.CellBeginEdit -= OnCellBeginEdit;
         _grid.CurrentCellChanged -= OnCurrentCellChanged;
         _grid.CellMouseDown -= OnCellMouseDown;
         _grid.CellClick -= OnCellClick;
         _grid.KeyDown -= OnGridKeyDown;
         _grid.MouseDoubleClick -= OnGridMouseDoubleClick;
         _grid.ColumnHeaderMouseClick -= OnColumnHeaderMouseClick;
         _grid.Scroll -= OnGridScroll;
         GridControl.Footer.Paint -= OnFooterPaint;
         _grid = null;
      }

      internal void FooterChanged()
      {
         if (GridControl != null && _grid != null)
         {
            GridControl.Footer.Visible = _optionsView.ShowFooter;
            GridControl.Footer.Invalidate();
         }
      }

      private GridColumn ColumnAt(int columnIndex)
      {
         return columnIndex >= 0 && columnIndex < _grid.Columns.Count ? (GridColumn)_grid.Columns[columnIndex].Tag : null;
      }

      internal override void ColumnsChanged()
      {
         if (_grid == null || IsLockUpdate)
            return;
         _syncing = true;
         try
         {
            _grid.RowCount = 0;
            _grid.Columns.Clear();
            foreach (GridColumn c in Columns)
            {
               if (!c.Visible)
                  continue;
               // Every visible column becomes a text box column whatever its ColumnEdit, and only
               // popup container editors get their own handling, in OnCellBeginEdit. DevExpress
               // shows each repository item as its in-place editor.
               DataGridViewTextBoxColumn dc = new DataGridViewTextBoxColumn();
               dc.Name = c.FieldName;
               dc.HeaderText = c.GetCaption();
               dc.Width = c.Width;
               // Header clicks never sort in this stub, unlike DevExpress, where clicking a column
               // header sorts by that column by default.
               dc.SortMode = DataGridViewColumnSortMode.NotSortable;
               dc.Tag = c;
               _grid.Columns.Add(dc);
            }
         }
         finally
         {
            _syncing = false;
         }
         RowsChanged();
      }

      internal override void RowsChanged()
      {
         if (_grid == null || _grid.Columns.Count == 0)
            return;
         _syncing = true;
         try
         {
            _grid.RowCount = RowCount;
            for (int i = 0; i < RowCount; i++)
               UpdatePreviewHeight(i);
            SyncCurrentCell();
         }
         finally
         {
            _syncing = false;
         }
         _grid.Invalidate();
      }

      internal override void RowChanged(int rowHandle)
      {
         if (_grid != null && rowHandle >= 0 && rowHandle < _grid.RowCount)
            _grid.InvalidateRow(rowHandle);
      }

      internal override void FocusedRowMoved(int prevFocusedRowHandle)
      {
         if (_grid == null || _syncing)
            return;
         _syncing = true;
         try
         {
            SyncCurrentCell();
            UpdatePreviewHeight(prevFocusedRowHandle);
            UpdatePreviewHeight(FocusedRowHandle);
         }
         finally
         {
            _syncing = false;
         }
         _grid.Invalidate();
      }

      /// <summary>The row's preview strip (ViewInfo.CalcRowPreviewHeight) is added below its cells.</summary>
      private void UpdatePreviewHeight(int rowHandle)
      {
         if (rowHandle < 0 || rowHandle >= _grid.RowCount)
            return;
         int preview = ViewInfo.CalcRowPreviewHeight(rowHandle);
         DataGridViewRow row = _grid.Rows[rowHandle];
         if (row.Height != _grid.RowTemplate.Height + preview)
         {
            row.Height = _grid.RowTemplate.Height + preview;
            row.DefaultCellStyle = new DataGridViewCellStyle { Padding = new Padding(0, 0, 0, preview) };
         }
      }

      private void SyncCurrentCell()
      {
         int row = FocusedRowHandle;
         if (row < 0 || row >= _grid.RowCount || _grid.Columns.Count == 0)
            return;
         int col = 0;
         for (int i = 0; i < _grid.Columns.Count; i++)
            if (_grid.Columns[i].Tag == FocusedColumn)
               col = i;
         if (_grid.CurrentCell == null || _grid.CurrentCell.RowIndex != row || _grid.CurrentCell.ColumnIndex != col)
            _grid.CurrentCell = _grid[col, row];
      }

      private void OnCurrentCellChanged(object sender, EventArgs e)
      {
         if (_syncing || _grid.CurrentCell == null)
            return;
         SetFocusedColumnCore(ColumnAt(_grid.CurrentCell.ColumnIndex));
         FocusedRowHandle = _grid.CurrentCell.RowIndex;
      }

      private void OnCellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
      {
         GridColumn c = ColumnAt(e.ColumnIndex);
         e.Value = GetRowCellValue(e.RowIndex, c);
      }

      private void OnCellValuePushed(object sender, DataGridViewCellValueEventArgs e)
      {
         try
         {
            SetRowCellValue(e.RowIndex, ColumnAt(e.ColumnIndex), e.Value);
         }
         catch (Exception ex)
         {
            XtraMessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
         }
      }

      private void OnCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
      {
         if (e.RowIndex < 0)
            return;
         AppearanceObject appearance = new AppearanceObject { BackColor = e.CellStyle.BackColor, ForeColor = e.CellStyle.ForeColor };
         RowCellStyleEventHandler handler = RowCellStyle;
         if (handler != null)
            handler(this, new RowCellStyleEventArgs(e.RowIndex, ColumnAt(e.ColumnIndex), appearance));
         e.CellStyle.BackColor = appearance.BackColor;
         e.CellStyle.ForeColor = appearance.ForeColor;
      }

      /// <summary>
      /// Column headers go through RaiseCustomDrawColumnHeader, cells through RaiseCustomDrawCell;
      /// a cell whose row reports an error for its field gets a red corner.
      /// </summary>
      private void OnCellPainting(object sender, DataGridViewCellPaintingEventArgs e)
      {
         if (e.ColumnIndex < 0)
            return;
         using (GraphicsCache cache = new GraphicsCache(e.Graphics))
         {
            GridColumn column = ColumnAt(e.ColumnIndex);
            if (e.RowIndex < 0)
            {
               ColumnHeaderCustomDrawEventArgs ha = new ColumnHeaderCustomDrawEventArgs(cache, column, e.CellBounds);
               // This stub's GridView has no CustomDrawColumnHeader event and its
               // RaiseCustomDrawColumnHeader does nothing, so only a subclass override can draw a
               // header; DevExpress raises the event to its handlers.
               RaiseCustomDrawColumnHeader(ha);
               e.Handled = ha.Handled;
               return;
            }
            AppearanceObject appearance = new AppearanceObject { BackColor = e.CellStyle.BackColor, ForeColor = e.CellStyle.ForeColor };
            RowCellCustomDrawEventArgs ca = new RowCellCustomDrawEventArgs(cache, e.RowIndex, column, e.CellBounds, appearance);
            RaiseCustomDrawCell(ca);
            if (ca.Handled)
            {
               e.Handled = true;
               return;
            }
            e.CellStyle.BackColor = appearance.BackColor;
            e.CellStyle.ForeColor = appearance.ForeColor;
            e.Paint(e.CellBounds, DataGridViewPaintParts.All);
            // This stub marks a cell with an error by drawing a red triangle in its top right
            // corner, while DevExpress shows an error icon in the cell.
            if (DataController.GetColumnErrorText(e.RowIndex, column.FieldName).Length > 0)
            {
               Rectangle b = e.CellBounds;
               e.Graphics.FillPolygon(Brushes.Red, new[] { new Point(b.Right - 8, b.Top + 1), new Point(b.Right - 1, b.Top + 1), new Point(b.Right - 1, b.Top + 8) });
            }
            e.Handled = true;
         }
      }

      private void OnRowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
      {
         using (GraphicsCache cache = new GraphicsCache(e.Graphics))
            Painter.DrawRowCore(new GridViewDrawArgs(cache, ViewInfo), new GridRowInfo(e.RowIndex, e.RowBounds));
      }

      private void OnFooterPaint(object sender, PaintEventArgs e)
      {
         Control footer = (Control)sender;
         e.Graphics.TranslateTransform(-footer.Left, -footer.Top);
         using (GraphicsCache cache = new GraphicsCache(e.Graphics))
            Painter.DrawFooter(new GridViewDrawArgs(cache, ViewInfo), new GridRowFooterInfo(footer.Bounds));
      }

      /// <summary>
      /// ShowingEditor may cancel; CustomRowCellEdit may exchange the column's editor. A popup
      /// container editor opens its drop-down instead of the text box.
      /// </summary>
      private void OnCellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
      {
         if (!RaiseShowingEditor())
         {
            e.Cancel = true;
            return;
         }
         GridColumn column = ColumnAt(e.ColumnIndex);
         CustomRowCellEditEventArgs ea = new CustomRowCellEditEventArgs(e.RowIndex, column, column == null ? null : column.ColumnEdit);
         CustomRowCellEditEventHandler handler = CustomRowCellEdit;
         if (handler != null)
            handler(this, ea);
         RepositoryItemPopupContainerEdit popupItem = ea.RepositoryItem as RepositoryItemPopupContainerEdit;
         if (popupItem != null)
         {
            e.Cancel = true;
            ShowPopup(popupItem, e.RowIndex, column);
         }
      }

      private void OnCellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
      {
         DataGridViewCell current = _grid.CurrentCell;
         _wasCurrentAtMouseDown = current != null && current.RowIndex == e.RowIndex && current.ColumnIndex == e.ColumnIndex;
      }

      /// <summary>A click on the focused cell opens its editor, as in DevExpress.</summary>
      private void OnCellClick(object sender, DataGridViewCellEventArgs e)
      {
         if (e.RowIndex >= 0 && _wasCurrentAtMouseDown && !_grid.IsCurrentCellInEditMode)
            _grid.BeginEdit(true);
      }

      private void OnGridKeyDown(object sender, KeyEventArgs e)
      {
         RaiseKeyDown(e);
      }

      private void OnGridMouseDoubleClick(object sender, MouseEventArgs e)
      {
         RaiseDoubleClick(e);
      }

      /// <summary>A right click on a column header opens the filter dialog for that column.</summary>
      private void OnColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
      {
         // A right click on a header opens the filter dialog at once in this stub; DevExpress
         // shows a column header menu instead, with the filter editor as one of its items.
         if (e.Button == MouseButtons.Right)
            ShowFilterEditor(ColumnAt(e.ColumnIndex));
      }

      private void OnGridScroll(object sender, ScrollEventArgs e)
      {
         if (e.ScrollOrientation == ScrollOrientation.VerticalScroll)
            InternalSetTopRowIndex(_grid.FirstDisplayedScrollingRowIndex);
      }

      #endregion

      protected override void Dispose(bool disposing)
      {
         if (disposing && !_disposed)
         {
            _disposed = true;
            Detach();
            DestroyDataController();
            foreach (ToolStripDropDown dropDown in _dropDowns.Values)
               dropDown.Dispose();
            _dropDowns.Clear();
         }
         base.Dispose(disposing);
      }
   }
}
