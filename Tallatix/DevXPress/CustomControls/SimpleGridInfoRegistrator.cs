using DevExpress.XtraGrid.Drawing;
using DevExpress.XtraGrid.Registrator;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Base.ViewInfo;
using DevExpress.XtraGrid.Views.Grid;

namespace Tallatix.DevXPress.CustomControls
{
   /// <summary>
   /// Registers the view name "SimpleGridView" with a grid control, so that SimpleGridViews get
   /// the SimpleGridViewInfo and the SimpleGridPainter.
   /// </summary>
   public class SimpleGridInfoRegistrator : GridInfoRegistrator
   {
      public const string SimpleGridViewName = "SimpleGridView";

      public override string ViewName
      {
         get { return SimpleGridViewName; }
      }

      public override BaseViewInfo CreateViewInfo(BaseView view)
      {
         return new SimpleGridViewInfo((GridView)view);
      }

      public override BaseViewPainter CreatePainter(BaseView view)
      {
         return new SimpleGridPainter((GridView)view);
      }
   }
}
