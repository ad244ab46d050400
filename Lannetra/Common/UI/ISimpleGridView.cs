namespace Lannetra.Common.UI
{
   /// <summary>
   /// Marks the application's simple grid views (Tallatix.DevXPress.CustomControls.SimpleGridView).
   /// </summary>
   public interface ISimpleGridView
   {
   }
}
