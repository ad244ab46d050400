namespace Tallatix.DevXPress.CustomControls
{
   /// <summary>
   /// Asks for the control shown over a view's preview strip or footer; the handler sets
   /// e.OverlayPanel.
   /// </summary>
   public delegate void CreateOverlayPanelEventHandler(object sender, CreateOverlayPanelEventArgs e);
}
