/*
 * Carries the grid view that is asking for an overlay panel, and lets the event handler hand back
 * the control to place on top of that view.
 */
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.Utils;

namespace Tallatix.DevXPress.CustomControls
{
   public class CreateOverlayPanelEventArgs : System.EventArgs
   {
      private BaseView _bv;
      private Control _overlayPanel;

      public CreateOverlayPanelEventArgs(BaseView bv)
      {
         _bv = bv;
      }

      public Control OverlayPanel
      {
         get { return _overlayPanel; }
         set { _overlayPanel = value; }
      }

      public BaseView View
      {
         get { return _bv; }
      }
   }
}
