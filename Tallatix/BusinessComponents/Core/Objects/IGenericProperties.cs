using System.Collections.Generic;

namespace Tallatix.BusinessComponents.Core.Objects
{
   /// <summary>
   /// Business object with properties defined at run time (e.g. the fields of an inventory
   /// position), in addition to its class properties.
   /// </summary>
   public interface IGenericProperties
   {
      IEnumerable<IGenericPropertyDef> PropertyDefList { get; }
   }
}
