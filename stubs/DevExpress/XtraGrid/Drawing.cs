// Stand-in for the drawing side of the DevExpress grid (DevExpress WinForms suite, not available
// here): view info (XtraGrid.Views.Base.ViewInfo, Views.Grid.ViewInfo), painter
// (XtraGrid.Drawing, Views.Grid.Drawing) and the registrators that make them per view name
// (XtraGrid.Registrator). GridView calls the painter where it draws: after each row (row preview)
// and for the footer strip. Only the members the callers use.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils.Drawing;
using DevExpress.Utils.Paint;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Drawing;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Base.ViewInfo;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.Drawing;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid.Views.Base.ViewInfo
{
   public class BaseViewInfo
   {
   }
}

namespace DevExpress.XtraGrid.Views.Base.Handler
{
   /// <summary>Present only so that the namespace the callers import exists.</summary>
   internal sealed class BaseViewHandler
   {
   }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
   public class GridViewInfo : BaseViewInfo
   {
      public GridViewInfo(GridView view)
      {
         View = view;
      }

      public GridView View { get; private set; }

      /// <summary>The area showing the rows, in grid control coordinates.</summary>
      public Rectangle ClientBounds
      {
         get { return View.Grid == null ? Rectangle.Empty : View.Grid.Bounds; }
      }

      /// <summary>Height of the preview strip below the row's cells; the GridView shows none.</summary>
      public virtual int CalcRowPreviewHeight(int rowHandle)
      {
         return 0;
      }

      /// <summary>Width that shows the caption and every cell text of the column.</summary>
      public virtual int CalcColumnBestWidth(GridColumn column)
      {
         Font font = View.Grid == null ? Control.DefaultFont : View.Grid.Font;
         int width = TextRenderer.MeasureText(column.GetCaption(), font).Width;
         for (int i = 0; i < View.RowCount; i++)
            width = System.Math.Max(width, TextRenderer.MeasureText(System.Convert.ToString(View.GetRowCellValue(i, column)), font).Width);
         return width + 8;
      }
   }

   public class GridRowInfo
   {
      public GridRowInfo(int rowHandle, Rectangle bounds)
      {
         RowHandle = rowHandle;
         Bounds = bounds;
      }

      public int RowHandle { get; private set; }
      public Rectangle Bounds { get; private set; }
   }

   public class GridRowFooterInfo
   {
      public GridRowFooterInfo(Rectangle bounds)
      {
         Bounds = bounds;
      }

      public Rectangle Bounds { get; private set; }
   }

   public class GridHitInfo
   {
      public GridHitInfo()
      {
         RowHandle = GridControl.InvalidRowHandle;
      }

      public bool InRow { get; internal set; }
      public int RowHandle { get; internal set; }
   }
}

namespace DevExpress.XtraGrid.Drawing
{
   public class BaseViewPainter
   {
   }
}

namespace DevExpress.XtraGrid.Views.Grid.Drawing
{
   public class GridViewDrawArgs
   {
      private static readonly XPaint _paint = new XPaint();

      public GridViewDrawArgs(GraphicsCache cache, GridViewInfo viewInfo)
      {
         Cache = cache;
         ViewInfo = viewInfo;
      }

      public GraphicsCache Cache { get; private set; }
      public Graphics Graphics { get { return Cache.Graphics; } }
      public GridViewInfo ViewInfo { get; private set; }
      public XPaint Paint { get { return _paint; } }
   }

   public class GridPainter : BaseViewPainter
   {
      public GridPainter(GridView view)
      {
         View = view;
      }

      public GridView View { get; private set; }

      /// <summary>Fills the footer strip and lets CustomDrawFooter draw on it.</summary>
      public virtual void DrawFooter(GridViewDrawArgs e, GridRowFooterInfo fi)
      {
         e.Graphics.FillRectangle(e.Cache.GetSolidBrush(SystemColors.Control), fi.Bounds);
         View.RaiseCustomDrawFooter(new RowObjectCustomDrawEventArgs(e.Cache, GridControl.InvalidRowHandle, fi.Bounds));
      }

      /// <summary>
      /// The DataGridView has drawn the cells; this draws the row's preview strip (the lowest
      /// CalcRowPreviewHeight pixels of the row) unless CustomDrawRowPreview handles it.
      /// </summary>
      protected virtual void DrawRow(GridViewDrawArgs e, GridRowInfo ri)
      {
         int height = e.ViewInfo.CalcRowPreviewHeight(ri.RowHandle);
         if (height <= 0 || View.Grid == null)
            return;
         DataGridView grid = View.Grid;
         int left = ri.Bounds.Left + (grid.RowHeadersVisible ? grid.RowHeadersWidth : 0);
         int width = 0;
         foreach (DataGridViewColumn c in grid.Columns)
            if (c.Visible)
               width += c.Width;
         Rectangle bounds = new Rectangle(left, ri.Bounds.Bottom - height - 1, width, height);
         RowObjectCustomDrawEventArgs args = new RowObjectCustomDrawEventArgs(e.Cache, ri.RowHandle, bounds);
         View.RaiseCustomDrawRowPreview(args);
         if (!args.Handled)
            e.Graphics.FillRectangle(e.Cache.GetSolidBrush(SystemColors.Window), bounds);
      }

      internal void DrawRowCore(GridViewDrawArgs e, GridRowInfo ri)
      {
         DrawRow(e, ri);
      }
   }
}

namespace DevExpress.XtraGrid.Registrator
{
   /// <summary>Makes the view info and painter of the views registered under ViewName.</summary>
   public abstract class BaseInfoRegistrator
   {
      public abstract string ViewName { get; }
      public abstract BaseViewInfo CreateViewInfo(BaseView view);
      public abstract BaseViewPainter CreatePainter(BaseView view);
   }

   public class GridInfoRegistrator : BaseInfoRegistrator
   {
      public override string ViewName
      {
         get { return "GridView"; }
      }

      public override BaseViewInfo CreateViewInfo(BaseView view)
      {
         return new GridViewInfo((GridView)view);
      }

      public override BaseViewPainter CreatePainter(BaseView view)
      {
         return new GridPainter((GridView)view);
      }
   }

   public class InfoCollection
   {
      private readonly Dictionary<string, BaseInfoRegistrator> _items = new Dictionary<string, BaseInfoRegistrator>();

      public void Add(BaseInfoRegistrator registrator)
      {
         _items[registrator.ViewName] = registrator;
      }

      public BaseInfoRegistrator this[string viewName]
      {
         get
         {
            BaseInfoRegistrator r;
            return viewName != null && _items.TryGetValue(viewName, out r) ? r : null;
         }
      }
   }
}
