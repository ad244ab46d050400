/*
 * Changes two layout calculations of a grid view. Row preview height is reserved only for the
 * focused row of the focused view when overlay previews are shown, and best-fit column width gets
 * extra margin. Both casts assume the view is a SimpleGridView.
 */
using DevExpress.XtraGrid.Views.Base.ViewInfo;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraGrid.Columns;

namespace Tallatix.DevXPress.CustomControls
{
   public class SimpleGridViewInfo : GridViewInfo
   {
      /// <summary>
      /// Constructor.
      /// </summary>
      public SimpleGridViewInfo(GridView bandedGridView) : base(bandedGridView)
      {
      }

      public override int CalcRowPreviewHeight(int rowHandle)
      {
         if (!((SimpleGridView)View).ShallDisplayOverlayPanelPreview)
            return base.CalcRowPreviewHeight(rowHandle);

         GridView detailHasFocusGV = View;

         // A detail view that does not have focus gets no preview space. The same holds for the
         // main view when focus is in another view.
         if ((detailHasFocusGV.SourceView != null) && (detailHasFocusGV != detailHasFocusGV.GridControl.FocusedView))
            return 0;

         if ((detailHasFocusGV.SourceView == null) && (detailHasFocusGV.GridControl.MainView == detailHasFocusGV) && (detailHasFocusGV.GridControl.FocusedView != detailHasFocusGV))
            return 0;

         if (rowHandle == DevExpress.XtraGrid.GridControl.NewItemRowHandle)
            return 0;

         // Only the focused row gets the fixed 30-pixel preview. For example, with focused handle
         // 3, row 3 gets 30 and row 4 gets 0. If there is no focused row, every row gets 0.
         if (detailHasFocusGV.FocusedRowHandle != DevExpress.XtraGrid.GridControl.InvalidRowHandle)
         {
            if (rowHandle == detailHasFocusGV.FocusedRowHandle)
               return 30;
            else
               return 0;
         }

         return 0;
      }

      public override int CalcColumnBestWidth(GridColumn column)
      {
         // The margin is added on both sides. With CaptionAndCellTextMargin 5, a base best width
         // of 80 becomes 90.
         return base.CalcColumnBestWidth(column) + (2 * ((SimpleGridView)View).CaptionAndCellTextMargin);
      }
   }
}
