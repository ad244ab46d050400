using System;

namespace Tallatix.BusinessComponents.Core.Objects.PropertyAttributes
{
   /// <summary>
   /// Position of the property in the property grid; lower orders come first.
   /// </summary>
   [AttributeUsage(AttributeTargets.Property)]
   public sealed class PropertyOrderAttribute : Attribute
   {
      private readonly int _order;

      public PropertyOrderAttribute(int order)
      {
         _order = order;
      }

      public int Order
      {
         get { return _order; }
      }
   }
}
