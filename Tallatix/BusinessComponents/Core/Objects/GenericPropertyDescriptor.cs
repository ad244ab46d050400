using System;
using System.ComponentModel;

namespace Tallatix.BusinessComponents.Core.Objects
{
   /// <summary>
   /// Property descriptor of a run-time property: reads and writes the value held by its
   /// definition. Its type is the type of the current value (string while there is none).
   /// </summary>
   public class GenericPropertyDescriptor : PropertyDescriptor
   {
      private readonly IGenericPropertyDef _def;

      public GenericPropertyDescriptor(IGenericPropertyDef def)
         : base(def.Name, null)
      {
         _def = def;
      }

      public override Type ComponentType
      {
         get { return typeof(IGenericProperties); }
      }

      public override bool IsReadOnly
      {
         get { return false; }
      }

      public override Type PropertyType
      {
         get { return _def.Value == null ? typeof(string) : _def.Value.GetType(); }
      }

      public override object GetValue(object component)
      {
         return _def.Value;
      }

      public override void SetValue(object component, object value)
      {
         _def.Value = value;
         OnValueChanged(component, EventArgs.Empty);
      }

      public override bool CanResetValue(object component)
      {
         return false;
      }

      public override void ResetValue(object component)
      {
      }

      public override bool ShouldSerializeValue(object component)
      {
         return false;
      }
   }
}
