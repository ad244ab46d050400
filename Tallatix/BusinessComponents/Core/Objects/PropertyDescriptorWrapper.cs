/*
 * Presents a property of one fixed component as a read-only descriptor. GetValue and
 * ShouldSerializeValue ignore the component they are given and always ask the wrapped descriptor
 * about the component passed at construction, so every caller sees that object's value.
 */
using System;
using System.ComponentModel;

namespace Tallatix.BusinessComponents.Core.Objects
{
   /// <summary>
   /// Read-only view of a property of one component: the value is read from the wrapped
   /// descriptor for that component, and cannot be set.
   /// </summary>
   public class PropertyDescriptorWrapper : PropertyDescriptor
   {
      private readonly object _component;
      private readonly PropertyDescriptor _descriptor;

      /// <summary>
      /// The base constructor takes the name and attributes from the wrapped descriptor and adds
      /// ReadOnlyAttribute.Yes, so code that reads attributes also sees the property as read-only.
      /// </summary>
      public PropertyDescriptorWrapper(object component, PropertyDescriptor descriptor)
         : base(descriptor, new Attribute[] { ReadOnlyAttribute.Yes })
      {
         _component = component;
         _descriptor = descriptor;
      }

      public override Type ComponentType
      {
         get { return _descriptor.ComponentType; }
      }

      public override bool IsReadOnly
      {
         get { return true; }
      }

      public override Type PropertyType
      {
         get { return _descriptor.PropertyType; }
      }

      public override object GetValue(object component)
      {
         return _descriptor.GetValue(_component);
      }

      public override void SetValue(object component, object value)
      {
         throw new NotSupportedException("Property " + Name + " is read-only.");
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
         return _descriptor.ShouldSerializeValue(_component);
      }
   }
}
