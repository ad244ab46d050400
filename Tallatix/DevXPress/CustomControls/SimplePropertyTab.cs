/*
 * Builds the property list that the grid shows for a component, ordered by PropertyOrderAttribute
 * value and then by name. GetProperties sorts the component's regular descriptors with
 * PropertyOrderPair. For components implementing IGenericProperties, it then appends a descriptor
 * for each visible generic definition in that definition's order. Finally, it replaces each
 * descriptor marked IsPropertyReadOnly with a PropertyDescriptorWrapper at the same position.
 * PropertyOrderPair holds the ordering rule: lower order comes first, and equal orders are sorted
 * by name.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms.Design;
using Tallatix.BusinessComponents.Core.Objects;
using Tallatix.BusinessComponents.Core.Objects.PropertyAttributes;

namespace Tallatix.DevXPress.CustomControls
{
    public class SimplePropertyTab : PropertyTab
    {
        public SimplePropertyTab()
            : base()
        {
        }
        #region PropertyTab Members
        /// <summary>
        /// Example: properties A with order 2, B with no attribute and so order 0, and C with order
        /// 2 sort to the name list B, A, C. That array is passed to
        /// PropertyDescriptorCollection.Sort, which returns the descriptors in that order, and the
        /// empty collection created first is replaced.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(object component, Attribute[] attributes)
        {
            PropertyDescriptorCollection pdc = new PropertyDescriptorCollection(null);
            ArrayList orderedProps = new ArrayList();
            ArrayList propNames;

            // When attributes is null, as the one-argument overload passes, TypeDescriptor doesn't
            // filter the properties.
            foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(component, attributes))
            {
                Attribute attr = pd.Attributes[typeof(PropertyOrderAttribute)];

                if (attr != null)
                {
                    PropertyOrderAttribute poa = (PropertyOrderAttribute)attr;
                    orderedProps.Add(new PropertyOrderPair(pd.Name, poa.Order));
                }
                else
                {
                    orderedProps.Add(new PropertyOrderPair(pd.Name, 0));
                }
            }

            orderedProps.Sort();

            propNames = new ArrayList();

            foreach (PropertyOrderPair pop in orderedProps)
            {
                propNames.Add(pop.Name);
            }

            pdc = TypeDescriptor.GetProperties(component, attributes).Sort((string[])propNames.ToArray(typeof(string)));

            //Properties für Inventurpositionen dynamich anzeigen
            IGenericProperties obj = component as IGenericProperties;

            if (obj != null)
            {
                ArrayList propertyOrderList = new ArrayList();

                // Only Visible definitions are ordered, by OrderId and then by name, and they are
                // appended after the sorted regular properties.
                foreach (IGenericPropertyDef def in obj.PropertyDefList)
                {
                    if (def.Visible)
                    {
                        propertyOrderList.Add(new PropertyOrderPair(def.Name, def.OrderId));
                    }
                }

                propertyOrderList.Sort();

                foreach (PropertyOrderPair pop in propertyOrderList)
                {
                    propNames.Add(pop.Name);
                    // Each ordered name is matched back to its visible definition to build a
                    // GenericPropertyDescriptor.
                    foreach (IGenericPropertyDef def in obj.PropertyDefList)
                    {
                        if (def.Visible && def.Name == pop.Name)
                        {
                            GenericPropertyDescriptor propDesc = new GenericPropertyDescriptor(def);
                            pdc.Add(propDesc);
                        }
                    }
                }
            }

            // take every property and check if read-only
            for (int i = (pdc.Count - 1); i >= 0; i--)
            {
                // Removing the descriptor at i and inserting the wrapper at the same i keeps the
                // order built above.
                PropertyDescriptor pd = pdc[i];
                if (pd.Attributes[typeof(Tallatix.BusinessComponents.Core.Objects.IsPropertyReadOnly)] != null)
                {
                    // wrap
                    PropertyDescriptorWrapper wrapper = new PropertyDescriptorWrapper(component, pd);
                    // remove
                    pdc.RemoveAt(i);
                    // re-add
                    pdc.Insert(i, wrapper);
                }
            }

            return pdc;
            
        }

        /// <summary>
        /// Passes null attributes, so every property TypeDescriptor returns is considered.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(object component)
        {
            return GetProperties(component, null);
        }

        public override string TabName
        {
            get { return "Properties"; }
        }

        public override Bitmap Bitmap
        {
            get
            {
                // Each read creates a new, blank 16x16 bitmap.
                return new Bitmap(16, 16);
            }
        }

        public class PropertyOrderPair : IComparable
        {
            public string Name
            {
                get { return _name; }
            }

            public PropertyOrderPair(string name, int order)
            {
                _order = order;
                _name = name;
            }

            private int _order;
            private string _name;

            #region IComparable Members
            /// <summary>
            /// Example: ("Zip", 1) sorts before ("Age", 5) because the lower order wins, and
            /// ("Age", 5) sorts before ("Name", 5) by string.Compare, which is culture-sensitive.
            /// The cast throws InvalidCastException if obj is not a PropertyOrderPair.
            /// </summary>
            public int CompareTo(object obj)
            {
                PropertyOrderPair comp = (PropertyOrderPair)obj;
                int compOrderVal = comp._order;
                //Order beider Items gleich
                if (compOrderVal == this._order)
                {
                    string compareNameVal = comp._name;
                    return string.Compare(this._name, compareNameVal);
                }
                //Order von Item x größer beim comparen mit Item y
                if (compOrderVal > this._order)
                {
                    return -1;
                }
                //Order von Item x kleiner beim comparen mit Item y
                return 1;
            }

            #endregion
            /// <summary>
            /// Uses the base reference equality, so == below compares object identity, not name or
            /// order.
            /// </summary>
            public override bool Equals(Object obj)
            {
                return base.Equals(obj);
            }

            public static bool operator ==(PropertyOrderPair r1, PropertyOrderPair r2)
            {
                if ((object)r1 == null)
                {
                    return false;
                }
                if ((object)r2 == null)
                {
                    return false;
                }
                return r1.Equals(r2);
            }

            /// <summary>
            /// Like ==, this returns false when either operand is null.
            /// </summary>
            public static bool operator !=(PropertyOrderPair r1, PropertyOrderPair r2)
            {
                if ((object)r1 == null)
                {
                    return false;
                }
                if ((object)r2 == null)
                {
                    return false;
                }
                return !(r1 == r2);
            }

            /// <summary>
            /// Agrees with CompareTo, so it compares order first and name second; it returns false
            /// if either operand is null.
            /// </summary>
            public static bool operator <(PropertyOrderPair r1, PropertyOrderPair r2)
            {
                if ((object)r1 == null)
                {
                    return false;
                }
                if ((object)r2 == null)
                {
                    return false;
                }
                return r1.CompareTo(r2) < 0;
            }

            public static bool operator >(PropertyOrderPair r1, PropertyOrderPair r2)
            {
                if ((object)r1 == null)
                {
                    return false;
                }
                if ((object)r2 == null)
                {
                    return false;
                }
                return r1.CompareTo(r2) > 0;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        #endregion
    }
}
