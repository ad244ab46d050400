using System;

namespace Tallatix.BusinessComponents.Core.Objects
{
   /// <summary>
   /// Shows the marked property read-only in the property grid, whether or not it has a setter.
   /// </summary>
   [AttributeUsage(AttributeTargets.Property)]
   public sealed class IsPropertyReadOnly : Attribute
   {
   }
}
