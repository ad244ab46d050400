/*
 * Wraps a layout item created elsewhere so that its designer-visible settings carry over to this
 * item, and keeps the item's layout settings when its hosted control is swapped. Assigning
 * CurrentLayoutControlItem copies every serializable, non-default property of the given item onto
 * this one through TypeDescriptor, and for read-only properties it copies their sub-properties
 * instead. Setting Control first takes a snapshot of about forty layout properties into a
 * dictionary. It then lets the base class attach the new control and writes the snapshot back, so
 * whatever the base assignment changed among those properties is restored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraLayout;
using DevExpress.XtraLayout.Utils;

namespace Tallatix.DevXPress.CustomControls
{
    /// <summary>
    /// Derives from LayoutControlItem, so the snapshot and copy helpers read and write the same
    /// properties on this object that the base type exposes.
    /// </summary>
    public class SimpleLayoutControlItem : LayoutControlItem
    {
        #region Member variables
        /// <summary>
        /// Property values keyed by property name. SaveProperties builds a new one and
        /// SetProperties reads it, and every key SetProperties reads must have been added by
        /// SaveProperties, so the two name lists have to stay identical.
        /// </summary>
        private Dictionary<string, object> layoutControlItemProperties;
        #endregion Member variables

        #region Properties
        /// <summary>
        /// Gets or sets the current LayoutControlItem
        /// </summary>
        public LayoutControlItem CurrentLayoutControlItem
        {
            get { return _currentLayoutControlItem; }
            set
            {
                // A null assignment is ignored entirely: the getter keeps returning the previous
                // item and no properties are copied.
                if (value != null)
                {
                    _currentLayoutControlItem = value;
                    // Match properties
                    MatchProperties(value, this);
                }
            }
        }
        private LayoutControlItem _currentLayoutControlItem = null;

        public override Control Control
        {
            get { return base.Control; }
            // The order is required: the snapshot must be taken before base.Control runs so that
            // anything the base assignment alters can be written back afterwards. SetProperties
            // depends on the dictionary that SaveProperties has just filled.
            set
            {
                this.SaveProperties();
                base.Control = value;
                this.SetProperties();
            }
        }
        #endregion Properties

        #region SimpleLayoutControlItem constructor
        public SimpleLayoutControlItem()
        {
        }
        #endregion SimpleLayoutControlItem constructor

        #region Helper methods

        /// <summary>
        /// Writes back each captured value, casting each dictionary entry to its property's type. A
        /// missing key makes the indexer throw KeyNotFoundException, and a null entry for a
        /// value-typed property such as a bool or int makes the unboxing cast throw.
        /// </summary>
        private void SetProperties()
        {
            this.ActualItemVisibility = (bool)layoutControlItemProperties["ActualItemVisibility"];
            this.AllowHide = (bool)layoutControlItemProperties["AllowHide"];
            this.AllowHotTrack = (bool)layoutControlItemProperties["AllowHotTrack"];
            this.ControlAlignment = (ContentAlignment)layoutControlItemProperties["ControlAlignment"];
            this.ControlMaxSize = (Size)layoutControlItemProperties["ControlMaxSize"];
            this.ControlMinSize = (Size)layoutControlItemProperties["ControlMinSize"];
            this.CustomizationFormText = (string)layoutControlItemProperties["CustomizationFormText"];
            this.FillControlToClientArea = (bool)layoutControlItemProperties["FillControlToClientArea"];
            this.Height = (int)layoutControlItemProperties["Height"];
            this.Image = (Image)layoutControlItemProperties["Image"];
            this.ImageAlignment = (ContentAlignment)layoutControlItemProperties["ImageAlignment"];
            this.ImageIndex = (int)layoutControlItemProperties["ImageIndex"];
            this.ImageToTextDistance = (int)layoutControlItemProperties["ImageToTextDistance"];
            // Location, Size, Width, Height, X and Y overlap, but all of them come from the same
            // snapshot, so the later writes restore the same geometry as the earlier ones.
            this.Location = (Point)layoutControlItemProperties["Location"];
            this.MaxSize = (Size)layoutControlItemProperties["MaxSize"];
            this.MinSize = (Size)layoutControlItemProperties["MinSize"];
            this.Name = (string)layoutControlItemProperties["Name"];
            this.Owner = (ILayoutControl)layoutControlItemProperties["Owner"];
            this.Padding = (DevExpress.XtraLayout.Utils.Padding)layoutControlItemProperties["Padding"];
            // Owner and Parent are given back the same object references that were captured, not
            // copies of them.
            this.Parent = (LayoutGroup)layoutControlItemProperties["Parent"];
            this.ParentName = (string)layoutControlItemProperties["ParentName"];
            this.Selected = (bool)layoutControlItemProperties["Selected"];
            this.ShowInCustomizationForm = (bool)layoutControlItemProperties["ShowInCustomizationForm"];
            ((Component)this).Site = (ISite)layoutControlItemProperties["Site"];
            this.Size = (Size)layoutControlItemProperties["Size"];
            this.SizeConstraintsType = (SizeConstraintsType)layoutControlItemProperties["SizeConstraintsType"];
            this.Spacing = (DevExpress.XtraLayout.Utils.Padding)layoutControlItemProperties["Spacing"];
            this.Tag = layoutControlItemProperties["Tag"];
            this.Text = (string)layoutControlItemProperties["Text"];
            this.TextAlignMode = (TextAlignModeItem)layoutControlItemProperties["TextAlignMode"];
            this.TextLocation = (DevExpress.Utils.Locations)layoutControlItemProperties["TextLocation"];
            this.TextSize = (Size)layoutControlItemProperties["TextSize"];
            this.TextToControlDistance = (int)layoutControlItemProperties["TextToControlDistance"];
            this.TextVisible = (bool)layoutControlItemProperties["TextVisible"];
            this.TrimClientAreaToControl = (bool)layoutControlItemProperties["TrimClientAreaToControl"];
            this.Visibility = (LayoutVisibility)layoutControlItemProperties["Visibility"];
            this.Width = (int)layoutControlItemProperties["Width"];
            this.X = (int)layoutControlItemProperties["X"];
            this.Y = (int)layoutControlItemProperties["Y"];
        }

        /// <summary>
        /// Replaces any earlier snapshot with a new dictionary. Value-type entries such as Size,
        /// Point and Padding are boxed copies, so later changes to the item don't alter them, while
        /// Image, Tag, Owner, Parent and Site are stored by reference. Dictionary.Add throws on a
        /// repeated key, so each name may appear only once.
        /// </summary>
        private void SaveProperties()
        {
            layoutControlItemProperties = new Dictionary<string, object>();
            layoutControlItemProperties.Add("ActualItemVisibility", this.ActualItemVisibility);
            layoutControlItemProperties.Add("AllowHide", this.AllowHide);
            layoutControlItemProperties.Add("AllowHotTrack", this.AllowHotTrack);
            layoutControlItemProperties.Add("ControlAlignment", this.ControlAlignment);
            layoutControlItemProperties.Add("ControlMaxSize", this.ControlMaxSize);
            layoutControlItemProperties.Add("ControlMinSize", this.ControlMinSize);
            layoutControlItemProperties.Add("CustomizationFormText", this.CustomizationFormText);
            layoutControlItemProperties.Add("FillControlToClientArea", this.FillControlToClientArea);
            layoutControlItemProperties.Add("Height", this.Height);
            layoutControlItemProperties.Add("Image", this.Image);
            layoutControlItemProperties.Add("ImageAlignment", this.ImageAlignment);
            layoutControlItemProperties.Add("ImageIndex", this.ImageIndex);
            layoutControlItemProperties.Add("ImageToTextDistance", this.ImageToTextDistance);
            layoutControlItemProperties.Add("Location", this.Location);
            layoutControlItemProperties.Add("MaxSize", this.MaxSize);
            layoutControlItemProperties.Add("MinSize", this.MinSize);
            layoutControlItemProperties.Add("Name", this.Name);
            layoutControlItemProperties.Add("Owner", this.Owner);
            layoutControlItemProperties.Add("Padding", this.Padding);
            layoutControlItemProperties.Add("Parent", this.Parent);
            layoutControlItemProperties.Add("ParentName", this.ParentName);
            layoutControlItemProperties.Add("Selected", this.Selected);
            layoutControlItemProperties.Add("ShowInCustomizationForm", this.ShowInCustomizationForm);
            layoutControlItemProperties.Add("Site", ((Component)this).Site);
            layoutControlItemProperties.Add("Size", this.Size);
            layoutControlItemProperties.Add("SizeConstraintsType", this.SizeConstraintsType);
            layoutControlItemProperties.Add("Spacing", this.Spacing);
            layoutControlItemProperties.Add("Tag", this.Tag);
            layoutControlItemProperties.Add("Text", this.Text);
            layoutControlItemProperties.Add("TextAlignMode", this.TextAlignMode);
            layoutControlItemProperties.Add("TextLocation", this.TextLocation);
            layoutControlItemProperties.Add("TextSize", this.TextSize);
            layoutControlItemProperties.Add("TextToControlDistance", this.TextToControlDistance);
            layoutControlItemProperties.Add("TextVisible", this.TextVisible);
            layoutControlItemProperties.Add("TrimClientAreaToControl", this.TrimClientAreaToControl);
            layoutControlItemProperties.Add("Visibility", this.Visibility);
            layoutControlItemProperties.Add("Width", this.Width);
            layoutControlItemProperties.Add("X", this.X);
            layoutControlItemProperties.Add("Y", this.Y);
        }

        /// <summary>
        /// Walks the source item's descriptors and copies each one that passes the filter onto the
        /// target by property name. Writable properties are set directly, and read-only ones are
        /// handed to SetDeepTargetProperty so that the object already held by the target receives
        /// the source object's sub-property values.
        /// </summary>
        private static void MatchProperties(LayoutControlItem source, SimpleLayoutControlItem target)
        {
            if (source == null || target == null)
            {
                return;
            }

            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(source))
            {
                // For example, a Padding that differs from its default passes all four checks and
                // is copied, while a property that is still at its default, or that has any
                // ICollection type, is left untouched on the target.
                if (property.SerializationVisibility != System.ComponentModel.DesignerSerializationVisibility.Hidden && // only copy values that are marked serializable
                    property.ShouldSerializeValue(source) && // only copy values that are not default
                    !typeof(System.Collections.ICollection).IsAssignableFrom(property.PropertyType) && // don't mess with collections
                    !"Text".Equals(property.Name)) // don't mess with text - it makes the control give trouble
                {
                    object sourceValue = property.GetValue(source);
                    // The target descriptor is found by the source property's name, so the copy
                    // relies on the target exposing a property with the same name.
                    PropertyDescriptor targetProperty = TypeDescriptor.GetProperties(target)[property.Name];
                    // In the read-only branch the target keeps its own object for this property,
                    // and only that object's contents are changed.
                    if (property.IsReadOnly)
                    {
                        // Since there is no way to set the 
                        // property value (no setter), enter 
                        // this method again for each of its own 
                        // properties.
                        SetDeepTargetProperty(sourceValue, targetProperty.GetValue(target));
                    }
                    else
                    {
                        targetProperty.SetValue(target, sourceValue);
                    }
                }
            }
        }

        /// <summary>
        /// Recursive counterpart of MatchProperties for nested objects. It applies the same filters
        /// as MatchProperties except the Text exclusion, sets writable sub-properties on the object
        /// found by name in targetProperty, and recurses again into sub-properties that are
        /// read-only. The recursion stops at an object that has no qualifying read-only
        /// sub-properties.
        /// </summary>
        private static void SetDeepTargetProperty(object sourceProperty, object targetProperty)
        {
            // Since sourceProperty is readonly, go 
            // through all of its own properties 
            foreach (PropertyDescriptor srcSubProperty in TypeDescriptor.GetProperties(sourceProperty))
            {
                if (srcSubProperty.SerializationVisibility != System.ComponentModel.DesignerSerializationVisibility.Hidden && // only copy values that are marked serializable
                    srcSubProperty.ShouldSerializeValue(sourceProperty) && // only copy values that are not default
                    !typeof(System.Collections.ICollection).IsAssignableFrom(srcSubProperty.PropertyType)) // don't mess with collections
                {
                    object srcSubPropertyValue = srcSubProperty.GetValue(sourceProperty);
                    // Collect the corresponding target 
                    // subproperty out of targetProperty.
                    PropertyDescriptor targetSubProperty = TypeDescriptor.GetProperties(targetProperty)[srcSubProperty.Name];
                    if (srcSubProperty.IsReadOnly)
                    {
                        // If the source property is in fact 
                        // read-only, enter this method again 
                        // just like above.
                        SetDeepTargetProperty(srcSubPropertyValue, targetSubProperty.GetValue(targetProperty));
                    }
                    else
                    {
                        // targetProperty is the object obtained from the target's read-only
                        // property, so this write changes that object in place.
                        targetSubProperty.SetValue(targetProperty, srcSubPropertyValue);
                    }
                }
            }
        }

        #endregion Helper methods
    }
}
