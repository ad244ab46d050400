/*
 * A DevExpress property grid that lists only properties marked with DisplayPropertyAttribute,
 * orders them through SimplePropertyTab, and routes UI-service requests to a
 * SimplePropertyGridService. The constructor uses reflection to reach into the WinForms
 * PropertyGrid's private fields and put the custom service in place as the service provider. That
 * provider forwards its requests to GetServiceInternal, which answers IUIService itself and passes
 * every other service type to the base control. When the data source changes, the grid subscribes
 * to PropertyChanged on the selected object, and each change reported there redraws the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using DevExpress.XtraEditors;
using DevExpress.XtraVerticalGrid;
using Tallatix.BusinessComponents.Core.Objects.PropertyAttributes;

namespace Tallatix.DevXPress.CustomControls
{
    public class SimplePropertyGrid : PropertyGridControl
    {
        #region Events

        public event EventHandler SelectedPropertyNameChanged;

        #endregion Events

        #region Member variables

        private SimplePropertyGridService m_customPropertyGridService;

        /// <summary>
        /// Records by name the subscriptions made in the constructor.
        /// </summary>
        private List<String> AddedHandlers = new List<string>();

        private object _syncRoot = new Object();

        private string _selectedPropertyName;
        #endregion Member variables

        #region Properties

        [Bindable(true)]
        public string SelectedPropertyName
        {
            get { return this._selectedPropertyName; }
            set
            {
                lock (_syncRoot)
                {
                    this._selectedPropertyName = value;
                }
            }
        }

        #endregion Properties

        #region Constructor

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Scope = "member", Target="Tallatix.ApplicationFrame.SimplePropertyGrid.SimplePropertyGrid..ctor()")]
        public SimplePropertyGrid()
                : base()
        {
            // Constructor
            this.FindPanelVisible = false;

            // Assigned to BrowsableAttributes below, this makes the grid list only properties that
            // carry DisplayPropertyAttribute.
            AttributeCollection collection = new AttributeCollection(new Attribute[] { new DisplayPropertyAttribute() });

            this.BrowsableAttributes = collection;

            if (!AddedHandlers.Contains("SelectedObjectsChanged"))
            {
                base.DataSourceChanged += new EventHandler(SimplePropertyGrid_SelectedObjectsChanged);
                AddedHandlers.Add("SelectedObjectsChanged");
            }

            // custom property grid service
            m_customPropertyGridService = new SimplePropertyGridService(this);

            // get _gridView field via reflection (Mono's PropertyGrid has neither field and asks no
            // IUIService, so there the custom service is not hooked in)
            FieldInfo gridViewField = typeof(System.Windows.Forms.PropertyGrid).GetField("gridView", BindingFlags.NonPublic | BindingFlags.Instance);

            // get _serviceProvider from _gridView via reflection
            FieldInfo serviceProviderField = gridViewField?.FieldType.GetField("serviceProvider", BindingFlags.NonPublic | BindingFlags.Instance);

            // set SimplePropertyGrid's _gridView _serviceProvider to custom service provider
            serviceProviderField?.SetValue(gridViewField.GetValue(this), m_customPropertyGridService);

        }
        #endregion Constructor

        #region Service API

        /// <summary>
        /// Returns the custom service for IUIService and sends every other type to the base
        /// GetService. SimplePropertyGridService.GetService delegates here, and because no call
        /// leads from here back to the service provider, the two don't call each other in a loop.
        /// </summary>
        public object GetServiceInternal(Type service)
        {
            // check for IUIService
            if (service == typeof(IUIService))
            {
                return m_customPropertyGridService;
            }

            return base.GetService(service);
        }

        /// <summary>
        /// This hides the base GetService instead of overriding it: only callers holding a
        /// SimplePropertyGrid-typed reference reach it, while calls through a base-type reference
        /// use the base implementation.
        /// </summary>
        public new object GetService(Type service)
        {
            return GetServiceInternal(service);
        }

        /// <summary>
        /// Every requested tab type produces a SimplePropertyTab, whatever tabType is.
        /// </summary>
        protected override PropertyTab CreatePropertyTab(Type tabType)
        {
            return new SimplePropertyTab();
        }

        #endregion Service API

        #region Event handler methods

        /// <summary>
        /// The selected object that is currently subscribed to, kept so that its handler can be
        /// detached before a new object is hooked.
        /// </summary>
        private INotifyPropertyChanged oldSelected;

        /// <summary>
        /// Moves the PropertyChanged subscription from the previous selected object to the new one.
        /// If the new selection doesn't implement INotifyPropertyChanged, nothing stays subscribed.
        /// </summary>
        private void SimplePropertyGrid_SelectedObjectsChanged(object sender, EventArgs e)
        {
            if (oldSelected != null)
            {
                oldSelected.PropertyChanged -= new PropertyChangedEventHandler(SimplePropertyGrid_PropertyChanged);
            }
            // attach event here
            oldSelected = this.SelectedObject as INotifyPropertyChanged;
            if (oldSelected != null)
            {
                oldSelected.PropertyChanged += new PropertyChangedEventHandler(SimplePropertyGrid_PropertyChanged);
            }
        }

        /// <summary>
        /// Any property change on the selected object shows the grid and repaints it, so the
        /// displayed values follow the change.
        /// </summary>
        private void SimplePropertyGrid_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.Show();
            this.Refresh();
        }

        #endregion Event handler methods
    }
}
