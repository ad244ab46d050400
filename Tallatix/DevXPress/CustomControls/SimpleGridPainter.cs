/*
 * Draws the grid's footer and rows with two changes to the standard painting. The footer overlay
 * panel is removed whenever the view has no visible height. An expanded master row gets a
 * horizontal line under it. Both overrides cast View to SimpleGridView or use its options, so this
 * painter belongs only to that view type.
 */
using System.Drawing;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraGrid.Views.Base.ViewInfo;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.Drawing;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace Tallatix.DevXPress.CustomControls
{
   public class SimpleGridPainter : GridPainter
   {
      /// <summary>
      /// Constructor.
      /// </summary>
      public SimpleGridPainter(GridView view) : base(view)
      {
      }

      public override void DrawFooter(GridViewDrawArgs e, GridRowFooterInfo fi)
      {
         if (e == null)
            #region Contract Violation, DotNet Patterns Violation
            throw new System.ArgumentNullException("e");
         #endregion

         // A view collapsed to zero or negative client height has no room for its footer overlay.
         // So the overlay panel is removed before the base footer is painted.
         if (e.ViewInfo.ClientBounds.Height <= 0)
            ((SimpleGridView)View).RemoveViewsOverlayPanelFooter();

         base.DrawFooter(e, fi);
      }

      protected override void DrawRow(GridViewDrawArgs e, GridRowInfo ri)
      {
         if (e == null)
            #region Contract Violation, DotNet Patterns Violation
            throw new System.ArgumentNullException("e");
         #endregion

         base.DrawRow(e, ri);

         if (View.IsMasterRow(ri.RowHandle) && View.GetMasterRowExpanded(ri.RowHandle))
         {
            // The line is drawn on the last pixel row inside the row bounds. For example, with
            // Y=100 and Height=20, Bottom is 120 and the line runs at y=119, from Bounds.X to
            // Bounds.Right.
            if (!ri.Bounds.IsEmpty && View.OptionsView.ShowHorzLines)
               e.Paint.DrawLine(e.Graphics, View.Appearance.HorzLine.GetBackPen(e.Cache),
                  new Point(ri.Bounds.X, ri.Bounds.Bottom - 1), new Point(ri.Bounds.Right, ri.Bounds.Bottom - 1));
         }
      }
   }
}
