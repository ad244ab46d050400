using System;

namespace Tallatix.BusinessComponents.Core.Objects.PropertyAttributes
{
   /// <summary>
   /// Shows the marked property in the property grid; unmarked properties stay hidden.
   /// </summary>
   [AttributeUsage(AttributeTargets.Property)]
   public sealed class DisplayPropertyAttribute : Attribute
   {
   }
}
