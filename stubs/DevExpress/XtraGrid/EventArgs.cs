// Stand-in for the event argument and delegate types of DevExpress.XtraGrid.Views.Base and
// .Views.Grid (DevExpress WinForms suite, not available here). Only the members the callers use.
using System;
using System.Drawing;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;

namespace DevExpress.XtraGrid.Views.Base
{
   public class FocusedRowChangedEventArgs : EventArgs
   {
      public FocusedRowChangedEventArgs(int prevFocusedRowHandle, int focusedRowHandle)
      {
         PrevFocusedRowHandle = prevFocusedRowHandle;
         FocusedRowHandle = focusedRowHandle;
      }

      public int PrevFocusedRowHandle { get; private set; }
      public int FocusedRowHandle { get; private set; }
   }

   public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

   /// <summary>Drawing of an element that belongs to a row (row preview, footer).</summary>
   public class RowObjectCustomDrawEventArgs : EventArgs
   {
      public RowObjectCustomDrawEventArgs(GraphicsCache cache, int rowHandle, Rectangle bounds)
      {
         Cache = cache;
         RowHandle = rowHandle;
         Bounds = bounds;
      }

      public GraphicsCache Cache { get; private set; }
      public Graphics Graphics { get { return Cache.Graphics; } }
      public int RowHandle { get; private set; }
      public Rectangle Bounds { get; private set; }
      public bool Handled { get; set; }
   }

   public delegate void RowObjectCustomDrawEventHandler(object sender, RowObjectCustomDrawEventArgs e);

   public class RowCellCustomDrawEventArgs : EventArgs
   {
      public RowCellCustomDrawEventArgs(GraphicsCache cache, int rowHandle, GridColumn column, Rectangle bounds, AppearanceObject appearance)
      {
         Cache = cache;
         RowHandle = rowHandle;
         Column = column;
         Bounds = bounds;
         Appearance = appearance;
      }

      public GraphicsCache Cache { get; private set; }
      public Graphics Graphics { get { return Cache.Graphics; } }
      public int RowHandle { get; private set; }
      public GridColumn Column { get; private set; }
      public Rectangle Bounds { get; private set; }
      public AppearanceObject Appearance { get; private set; }
      public bool Handled { get; set; }
   }

   public delegate void RowCellCustomDrawEventHandler(object sender, RowCellCustomDrawEventArgs e);
}

namespace DevExpress.XtraGrid.Views.Grid
{
   public class RowCellStyleEventArgs : EventArgs
   {
      public RowCellStyleEventArgs(int rowHandle, GridColumn column, AppearanceObject appearance)
      {
         RowHandle = rowHandle;
         Column = column;
         Appearance = appearance;
      }

      public int RowHandle { get; private set; }
      public GridColumn Column { get; private set; }
      public AppearanceObject Appearance { get; private set; }
   }

   public delegate void RowCellStyleEventHandler(object sender, RowCellStyleEventArgs e);

   /// <summary>Asks for the editor of one cell; RepositoryItem starts as the column's editor.</summary>
   public class CustomRowCellEditEventArgs : EventArgs
   {
      public CustomRowCellEditEventArgs(int rowHandle, GridColumn column, RepositoryItem repositoryItem)
      {
         RowHandle = rowHandle;
         Column = column;
         RepositoryItem = repositoryItem;
      }

      public int RowHandle { get; private set; }
      public GridColumn Column { get; private set; }
      public RepositoryItem RepositoryItem { get; set; }
   }

   public delegate void CustomRowCellEditEventHandler(object sender, CustomRowCellEditEventArgs e);

   public class ColumnHeaderCustomDrawEventArgs : EventArgs
   {
      public ColumnHeaderCustomDrawEventArgs(GraphicsCache cache, GridColumn column, Rectangle bounds)
      {
         Cache = cache;
         Column = column;
         Bounds = bounds;
      }

      public GraphicsCache Cache { get; private set; }
      public Graphics Graphics { get { return Cache.Graphics; } }
      public GridColumn Column { get; private set; }
      public Rectangle Bounds { get; private set; }
      public bool Handled { get; set; }
   }

   public delegate void ColumnHeaderCustomDrawEventHandler(object sender, ColumnHeaderCustomDrawEventArgs e);

   public class CustomMasterRowEventArgs : EventArgs
   {
      public CustomMasterRowEventArgs(int rowHandle, int relationIndex)
      {
         RowHandle = rowHandle;
         RelationIndex = relationIndex;
      }

      public int RowHandle { get; private set; }
      public int RelationIndex { get; private set; }
   }

   public delegate void CustomMasterRowEventHandler(object sender, CustomMasterRowEventArgs e);
}
