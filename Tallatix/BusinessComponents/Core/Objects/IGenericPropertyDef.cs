namespace Tallatix.BusinessComponents.Core.Objects
{
   /// <summary>
   /// One run-time property of an IGenericProperties object, holding its value.
   /// </summary>
   public interface IGenericPropertyDef
   {
      string Name { get; }

      /// <summary>
      /// Only visible definitions are shown.
      /// </summary>
      bool Visible { get; }

      /// <summary>
      /// Display position among the object's generic properties.
      /// </summary>
      int OrderId { get; }

      object Value { get; set; }
   }
}
