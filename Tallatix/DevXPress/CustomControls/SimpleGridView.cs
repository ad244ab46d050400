/*
 * Extends GridView and passes most of its custom behavior to a SimpleGridViewCore helper. Many
 * public properties and events here just forward to that helper. The constructor subscribes the
 * helper's handlers to the view's events, and Dispose removes them again. The data controller's
 * create, setup and destroy calls and top-row changes are also passed to the helper. The view
 * supplies the filter dialog when UseSimpleFilterBuilder is set. It creates a menu manager on
 * focus when the grid has none, and disposes it again on leave or Dispose. Column header custom
 * drawing goes through its own event key.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraBars.Docking2010;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Filtering;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Data;
using DevExpress.XtraGrid.Filter;
using DevExpress.XtraGrid.Registrator;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Base.Handler;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.Drawing;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using Lannetra.Common.UI;
using Color = System.Drawing.Color;

namespace Tallatix.DevXPress.CustomControls
{
   public class SimpleGridView : GridView, ISimpleGridView
   {
      /// <summary>
      /// The helper is created on first access through SimpleGridViewImpl. That way any override or
      /// forwarding member reached before the constructor body runs still finds a helper.
      /// </summary>
      private SimpleGridViewCore _gridViewHelper;
      /// <summary>
      /// SimpleGridViewInfo.CalcColumnBestWidth reads this margin and adds it twice to each
      /// column's best-fit width.
      /// </summary>
      private int _captionAndCellTextMargin;
      private bool _useSimpleFilterBuilder;
      /// <summary>
      /// This static key stores the CustomDrawColumnHeader handlers in the component's Events list.
      /// </summary>
      private static readonly object _customDrawColumnHeader = new object();
      private bool _canResizeDetailRow = true;
      /// <summary>
      /// This is set only after the constructor has begun wiring handlers, so Dispose unhooks only
      /// a view that reached that point.
      /// </summary>
      private bool _cleanupEvents;
      /// <summary>
      /// This holds the menu manager this view created, so cleanup never disposes a manager the
      /// grid already owned.
      /// </summary>
      private DevExpress.XtraBars.BarManager _createdMenuManager;

      internal SimpleGridViewCore SimpleGridViewImpl
      {
         get
         {
            if (_gridViewHelper == null)
               #region DotNet Patterns Violation
            { _gridViewHelper = new SimpleGridViewCore(this); }
            #endregion

            return _gridViewHelper;
         }
      }

      public int CaptionAndCellTextMargin
      {
         get { return _captionAndCellTextMargin; }

         set
         {
            // Zero and negative values are stored as 0, for example -3 becomes 0, while 4 stays 4.
            if (value > 0)
               _captionAndCellTextMargin = value;
            else
               _captionAndCellTextMargin = 0;
         }
      }

      /// <summary>
      /// CanResizeDetailRow returns this value for every row handle.
      /// </summary>
      [Browsable(false)]
      public bool AllowResizeDetailRow
      {
         get { return _canResizeDetailRow; }
         set { _canResizeDetailRow = value; }
      }

      public bool UseSimpleFilterBuilder
      {
         get { return _useSimpleFilterBuilder; }
         set { _useSimpleFilterBuilder = value; }
      }

      public string DebugName
      {
         get { return SimpleGridViewImpl.DebugName; }
         set { SimpleGridViewImpl.DebugName = value; }
      }

      [Bindable(true)]
      public object FocusedObject
      {
         get { return SimpleGridViewImpl.FocusedObject; }
         set { SimpleGridViewImpl.FocusedObject = value; }
      }

      /// <summary>
      /// Subscribing or unsubscribing goes through SimpleGridViewImpl, so it creates the helper if
      /// it does not yet exist.
      /// </summary>
      public event EventHandler FocusedObjectChanged
      {
         add { SimpleGridViewImpl.FocusedObjectChanged += value; }
         remove { SimpleGridViewImpl.FocusedObjectChanged -= value; }
      }

      public event EventHandler DeleteKeyPressed
      {
         add { SimpleGridViewImpl.DeleteKeyPressed += value; }
         remove { SimpleGridViewImpl.DeleteKeyPressed -= value; }
      }

      public event EventHandler RowDoubleClicked
      {
         add { SimpleGridViewImpl.RowDoubleClicked += value; }
         remove { SimpleGridViewImpl.RowDoubleClicked -= value; }
      }

      public bool ShallDisplayOverlayPanelPreview
      {
         get { return SimpleGridViewImpl.ShallDisplayOverlayPanelPreview; }
      }

      public event CreateOverlayPanelEventHandler CreateOverlayPanelPreview
      {
         add { SimpleGridViewImpl.CreateOverlayPanelPreview += value; }
         remove { SimpleGridViewImpl.CreateOverlayPanelPreview -= value; }
      }

      public event CreateOverlayPanelEventHandler CreateOverlayPanelFooter
      {
         add { SimpleGridViewImpl.CreateOverlayPanelFooter += value; }
         remove { SimpleGridViewImpl.CreateOverlayPanelFooter -= value; }
      }

      public bool NavigateFocusTerminationAfterRowFocused
      {
         get { return SimpleGridViewImpl.NavigateFocusTerminationAfterRowFocused; }
         set { SimpleGridViewImpl.NavigateFocusTerminationAfterRowFocused = value; }
      }

      public bool NavigateFocusTerminationAtPropertyPathPartNotFound
      {
         get { return SimpleGridViewImpl.NavigateFocusTerminationAtPropertyPathPartNotFound; }
         set { SimpleGridViewImpl.NavigateFocusTerminationAtPropertyPathPartNotFound = value; }
      }

      public bool NavigateFocusTerminationBeforeColumnFocused
      {
         get { return SimpleGridViewImpl.NavigateFocusTerminationBeforeColumnFocused; }
         set { SimpleGridViewImpl.NavigateFocusTerminationBeforeColumnFocused = value; }
      }

      public event EventHandler NavigateFocusTermination
      {
         add { SimpleGridViewImpl.NavigateFocusTermination += value; }
         remove { SimpleGridViewImpl.NavigateFocusTermination -= value; }
      }

      public void RaiseNavigateFocusTermination()
      {
         SimpleGridViewImpl.RaiseNavigateFocusTermination();
      }

      public bool AtFocusedRowChangedCollapseAllDetails
      {
         get { return SimpleGridViewImpl.AtFocusedRowChangedCollapseAllDetails; }
         set { SimpleGridViewImpl.AtFocusedRowChangedCollapseAllDetails = value; }
      }

      public bool AutoMoveFocusAtMasterRowExpanded
      {
         get { return SimpleGridViewImpl.AutoMoveFocusAtMasterRowExpanded; }
         set { SimpleGridViewImpl.AutoMoveFocusAtMasterRowExpanded = value; }
      }

      public bool SuppressDataErrorInfo
      {
         get { return SimpleGridViewImpl.SuppressDataErrorInfo; }
         set { SimpleGridViewImpl.SuppressDataErrorInfo = value; }
      }

      public Color RestrictedAccessibleCellsBackColor
      {
         get { return SimpleGridViewImpl.RestrictedAccessibleCellsBackColor; }
         set { SimpleGridViewImpl.RestrictedAccessibleCellsBackColor = value; }
      }

      public void UpdateFocusedObjectProperty()
      {
         SimpleGridViewImpl.UpdateFocusedObjectProperty();
      }

      public SimpleGridView() : this(null)
      {
      }

      public SimpleGridView(GridControl grid)
         : this(grid, "")
      {
      }

      /// <summary>
      /// The debug name is set and Tweak is applied before any handler is wired. Every subscription
      /// below has a matching removal in Dispose, so the two lists must be changed together.
      /// </summary>
      public SimpleGridView(GridControl grid, string debugName) : base(grid)
      {
         SimpleGridViewImpl.DebugName = debugName;
         SimpleGridViewImpl.Tweak();

         _cleanupEvents = true;

         Events.AddHandler(_customDrawColumnHeader, Events[_customDrawColumnHeader]);
         FocusedRowChanged += SimpleGridViewImpl.OnFocusedRowChanged;
         DataSourceChanged += SimpleGridViewImpl.OnDataSourceChanged;
         MasterRowExpanded += SimpleGridViewImpl.OnMasterRowExpandedOrDetailSwitched;
         KeyDown += SimpleGridViewImpl.OnKeyDown;
         RowCellStyle += SimpleGridViewImpl.OnRowCellStyle;
         ShowingEditor += SimpleGridViewImpl.OnShowingEditor;
         CustomRowCellEdit += SimpleGridViewImpl.OnCustomRowCellEdit;
         CustomDrawRowPreview += SimpleGridViewImpl.OnCustomDrawRowPreview;
         CustomDrawFooter += SimpleGridViewImpl.OnCustomDrawFooter;
         ColumnFilterChanged += SimpleGridViewImpl.OnColumnFilterChanged;
         CustomDrawColumnHeader += SimpleGridViewImpl.OnCustomDrawColumnHeader;
         DoubleClick += SimpleGridViewImpl.OnDoubleClick;
      }

      /// <summary>
      /// A menu manager created by this view exists only while the view has focus; it is created
      /// on enter if the grid has none.
      /// </summary>
      protected override void OnEnter()
      {
         CreateMenuManager();
         base.OnEnter ();
      }

      /// <summary>
      /// Leaving disposes the menu manager this view created; one the grid had before entering is kept.
      /// </summary>
      protected override void OnLeave()
      {
         CleanupMenuManager();
         base.OnLeave ();
      }

      protected override string ViewName
      {
         get { return "SimpleGridView"; }
      }

      protected override BaseGridController CreateDataController()
      {
         // Only the Core controller type maps to true. Every other DataControllerType value gives
         // false.
         bool reqCoreDataController = (requireDataControllerType == BaseView.DataControllerType.Core) ? true : false;
         return SimpleGridViewImpl.CreateDataController(reqCoreDataController);
      }

      protected override Form CreateFilterBuilderDialog(FilterColumnCollection filterColumns, FilterColumn defaultFilterColumn)
      {
         if (_useSimpleFilterBuilder == true)
         {
            // This uses the grid's MenuManager and LookAndFeel, so the view must be attached to a
            // GridControl when the dialog opens.
            return new SimpleFilterBuilder(filterColumns, GridControl.MenuManager, GridControl.LookAndFeel, this, defaultFilterColumn);
         }
         return base.CreateFilterBuilderDialog(filterColumns, defaultFilterColumn);
      }

      protected override void SetupDataController()
      {
         // The base controller is set up before the helper. On destroy the order is reversed, so
         // the helper is released while the base controller still exists.
         base.SetupDataController();
         SimpleGridViewImpl.SetupDataController();
      }

      protected override void DestroyDataController()
      {
         SimpleGridViewImpl.DestroyDataController();
         base.DestroyDataController();
      }

      protected override void InternalSetTopRowIndex(int newTopRowIndex)
      {
         // The helper sees the new top row index before the base view applies it.
         SimpleGridViewImpl.InternalSetTopRowIndex(newTopRowIndex);
         base.InternalSetTopRowIndex(newTopRowIndex);
      }

      protected override void Dispose(bool disposing)
      {
         // The finally block makes base.Dispose run even if the helper's disposal or the unhooking
         // throws.
         try
         {
            SimpleGridViewImpl.DisposeImpl(disposing);
            
            if (_cleanupEvents)
            {
               Events.RemoveHandler(_customDrawColumnHeader, Events[_customDrawColumnHeader]);
               FocusedRowChanged -= SimpleGridViewImpl.OnFocusedRowChanged;
               DataSourceChanged -= SimpleGridViewImpl.OnDataSourceChanged;
               MasterRowExpanded -= SimpleGridViewImpl.OnMasterRowExpandedOrDetailSwitched;
               KeyDown -= SimpleGridViewImpl.OnKeyDown;
               RowCellStyle -= SimpleGridViewImpl.OnRowCellStyle;
               ShowingEditor -= SimpleGridViewImpl.OnShowingEditor;
               CustomRowCellEdit -= SimpleGridViewImpl.OnCustomRowCellEdit;
               CustomDrawRowPreview -= SimpleGridViewImpl.OnCustomDrawRowPreview;
               CustomDrawFooter -= SimpleGridViewImpl.OnCustomDrawFooter;
               ColumnFilterChanged -= SimpleGridViewImpl.OnColumnFilterChanged;
               CustomDrawColumnHeader -= SimpleGridViewImpl.OnCustomDrawColumnHeader;
               DoubleClick -= SimpleGridViewImpl.OnDoubleClick;
            }

            // This also disposes a menu manager created in OnEnter when the view is disposed
            // without a leave.
            CleanupMenuManager();
         }
         finally
         {
            base.Dispose(disposing);
         }
      }

      protected override void RaiseCustomDrawCell(RowCellCustomDrawEventArgs e)
      {
         base.RaiseCustomDrawCell (e);

         // The helper's cell drawing runs after the base has raised CustomDrawCell to subscribers.
         SimpleGridViewImpl.OnCustomDrawCell(e);
      }

      /// <summary>
      /// Handlers added here are stored under _customDrawColumnHeader. They are called only by the
      /// RaiseCustomDrawColumnHeader override below.
      /// </summary>
      [Category("CustomDraw")]
      [Description("Enables you to paint column headers manually.")]
      public event ColumnHeaderCustomDrawEventHandler CustomDrawColumnHeader
      {
         add { Events.AddHandler(_customDrawColumnHeader, value); }
         remove { Events.RemoveHandler(_customDrawColumnHeader, value); }
      }

      protected override void RaiseCustomDrawColumnHeader(EventArgs e)
      {
         ColumnHeaderCustomDrawEventHandler handler = (ColumnHeaderCustomDrawEventHandler)Events[_customDrawColumnHeader];
         // If e is not a ColumnHeaderCustomDrawEventArgs, handlers receive null as their
         // arguments.
         if (handler != null)
            handler(this, e as ColumnHeaderCustomDrawEventArgs);
      }

      public override bool CanResizeDetailRow(int rowHandle)
      {
         return this.AllowResizeDetailRow;
      }

      public void RemoveViewsOverlayPanelPreview()
      {
         SimpleGridViewImpl.RemoveViewsOverlayPanelPreview();
      }

      public void RemoveViewsOverlayPanelFooter()
      {
         SimpleGridViewImpl.RemoveViewsOverlayPanelFooter();
      }

      public void RemoveViewsOverlayPanelsRecursive(bool exceptMainViewFooter)
      {
         SimpleGridViewImpl.RemoveViewsOverlayPanelsRecursive(exceptMainViewFooter);
      }

      public override void SynchronizeVisual(BaseView viewSource)
      {
         if (viewSource == null)
            return;

         // Synchronization and update are ended in reverse order inside finally. This also happens
         // on the early return for a source that is not a SimpleGridView.
         BeginSynchronization();
         BeginUpdate();
         try
         {
            base.SynchronizeVisual(viewSource);
            SimpleGridView sgv = viewSource as SimpleGridView;
            if (sgv == null)
               return;

            SyncSGVProperties(sgv);
         }
         finally
         {
            EndUpdate();
            EndSynchronization();
         }
      }

      /// <summary>
      /// SuppressDataErrorInfo is the one SimpleGridView-specific setting copied by both
      /// SynchronizeVisual and Assign.
      /// </summary>
      private void SyncSGVProperties(SimpleGridView sgv)
      {
         SuppressDataErrorInfo = sgv.SuppressDataErrorInfo;
      }

      public override void Assign(BaseView v, bool copyEvents)
      {
         if (v == null)
            return;

         // Unlike SynchronizeVisual, Assign wraps the copy in an update block only, without
         // Begin/EndSynchronization.
         BeginUpdate();
         try
         {
            base.Assign(v, copyEvents);

            SimpleGridView sgv = v as SimpleGridView;
            if (sgv != null)
               SyncSGVProperties(sgv);
         }
         finally
         {
            EndUpdate();
         }
      }

      private void CreateMenuManager()
      {
         // The chained assignment stores the same new BarManager in the grid and in
         // _createdMenuManager. A manager the grid already has is left in place.
         if (GridControl.MenuManager == null)
            GridControl.MenuManager = _createdMenuManager = new DevExpress.XtraBars.BarManager();
      }

      private void CleanupMenuManager()
      {
         // The null-conditional covers a view already detached from its grid, for example during
         // Dispose. The reference check limits disposal to the manager created in
         // CreateMenuManager. For example: entering with no manager creates one, and leaving
         // disposes it and sets the grid's MenuManager back to null.
         if (GridControl?.MenuManager != null && object.ReferenceEquals(GridControl.MenuManager, _createdMenuManager))
         {
            GridControl.MenuManager.DisposeManager();
            GridControl.MenuManager = null;
            _createdMenuManager = null;
         }
      }
   }
}
