/*
 * A grid repository item that opens a popup list box for choosing a value and writes the choice
 * into the grid view's editor. Connect stores the grid column the item is attached to,
 * OnPropertiesChanged takes that column's view and subscribes once to its focused-row changes, and
 * Disconnect removes that subscription. On a focused-row change, and on a popup close when
 * ValueMember is set, the list's DataSource is reloaded from the focused value's property named by
 * DataSourceFieldName, so the choices can depend on the current row. Closing the popup other than
 * by Cancel writes the selected list value to the view's EditingValue, and double-clicking an item
 * asks the view to close its editor.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;

namespace Tallatix.DevXPress.CustomControls
{
    public sealed class SimpleRepositoryItemCombo : RepositoryItemPopupContainerEdit
    {
        private ColumnView _view;
        private ListBoxControl _listBoxControl;
        private object _dataSource;
        private string _dataSourceFieldName;
        private string _displayMember;
        private GridColumn _column;
        private string _valueMember;
        /// <summary>
        /// Set once the FocusedRowChanged handler is attached, so repeated OnPropertiesChanged
        /// calls don't subscribe again; Disconnect clears it.
        /// </summary>
        private bool _initView;

        public SimpleRepositoryItemCombo()
            : base()
        {
            this.CloseOnLostFocus = true;
            this.CloseOnOuterMouseClick = true;

            this._listBoxControl = new ListBoxControl();
            this._listBoxControl.Location = new Point(32, 70);
            this._listBoxControl.Name = "ListBoxControl";
            this._listBoxControl.Size = new Size(176, 168);
            this._listBoxControl.TabIndex = 1;
            // Dock.Fill makes the list box fill the popup container, so the Location and Size set
            // above are only its starting values.
            this._listBoxControl.Dock = DockStyle.Fill;
            this._listBoxControl.DoubleClick += new EventHandler(ListBoxControl_DoubleClick);

            PopupContainerControl popupCtrl = new PopupContainerControl();
            popupCtrl.Controls.Add(this._listBoxControl);
            base.PopupControl = popupCtrl;
            base.PopupControl.AutoSize = true;
            base.Closed += new DevExpress.XtraEditors.Controls.ClosedEventHandler(this.SimpleRepositoryItemCombo_Closed);
        }

        /// <summary>
        /// Writes back only when the popup wasn't cancelled, the list has a selection and a view is
        /// known. Without ValueMember, SelectedValue is the selected item and is written directly.
        /// With ValueMember, the selected value is read before DataSource is reassigned, because
        /// reassigning it rebinds the list box.
        /// </summary>
        private void SimpleRepositoryItemCombo_Closed(object sender, DevExpress.XtraEditors.Controls.ClosedEventArgs e)
        {
            if (e.CloseMode != DevExpress.XtraEditors.PopupCloseMode.Cancel && this._listBoxControl.SelectedValue != null && this._view != null)
            {
                if (String.IsNullOrEmpty(this._valueMember))
                {
                    this._view.EditingValue = this._listBoxControl.SelectedValue;
                }
                else
                {
                    //DataSource delegieren
                    //Daten für Dependentpopups
                    object selectedValue = this._listBoxControl.SelectedValue;
                    // The data source stays unchanged if FocusedValue is null or has no property
                    // with that name. DataSourceFieldName must be set whenever ValueMember is,
                    // because GetProperty throws on a null name.
                    PropertyInfo prop = this._view.FocusedValue == null ? null : this._view.FocusedValue.GetType().GetProperty(this._dataSourceFieldName);
                    if (prop != null)
                    {
                        DataSource = prop.GetValue(this._view.FocusedValue, null);
                    }
                    this._view.EditingValue = selectedValue;
                }
            }
        }

        private void ListBoxControl_DoubleClick(object sender, EventArgs e)
        {
            if (this._listBoxControl.SelectedValue != null && this._view != null)
            {
                this._view.CloseEditor();
            }
        }

        public string ValueMember
        {
            get
            {
                return this._valueMember;
            }
            set
            {
                this._valueMember = value;
                this._listBoxControl.ValueMember = value;
            }
        }

        /// <summary>
        /// Setting this also rebinds the list box, and the field keeps the same object for the
        /// getter.
        /// </summary>
        public object DataSource
        {
            get
            {
                return this._dataSource;
            }
            set
            {
                this._dataSource = value;
                this._listBoxControl.DataSource = value;
            }
        }

        public string DataSourceFieldName
        {
            get
            {
                return this._dataSourceFieldName;
            }
            set
            {
                this._dataSourceFieldName = value;
            }
        }

        public string DisplayMember
        {
            get
            {
                return this._displayMember;
            }
            set
            {
                this._displayMember = value;
                this._listBoxControl.DisplayMember = value;
            }
        }

        /// <summary>
        /// Does nothing until Connect has supplied a column. Each later call refreshes _view from
        /// the column, but the handler is attached only once.
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();

            if (_column == null)
            {
                return;
            }

            this._view = this._column.View;

            if (this._view != null && !this._initView)
            {
                this._initView = true;
                this._view.FocusedRowChanged += new FocusedRowChangedEventHandler(this.View_FocusedRowChanged);
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        public override object InitializeLifetimeService()
        {
            return base.InitializeLifetimeService();
        }

        public override BaseEditViewInfo CreateViewInfo()
        {
            return base.CreateViewInfo();
        }

        /// <summary>
        /// Only a GridColumn connector is stored; any other connector type leaves _column as it
        /// was.
        /// </summary>
        public override void Connect(object connector)
        {
            base.Connect(connector);

            GridColumn column = connector as GridColumn;

            if (column != null)
            {
                this._column = column;
            }
        }

        /// <summary>
        /// Detaches the focused-row handler and forgets the view, so the next OnPropertiesChanged
        /// can subscribe again; _column is kept.
        /// </summary>
        public override void Disconnect(object connector)
        {
            base.Disconnect(connector);

            if (this._view != null && this._view != null)
            {
                this._view.FocusedRowChanged -= new FocusedRowChangedEventHandler(this.View_FocusedRowChanged);
                this._view = null;
                this._initView = false;
            }
        }

        /// <summary>
        /// Each focus change reloads the list's choices from the focused value's
        /// DataSourceFieldName property; a row without that property keeps the previous list.
        /// </summary>
        private void View_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
        {
            if (this._view != null && this._view.FocusedValue != null)
            {
                //DataSource delegieren
                //Daten für Dependentpopups
                PropertyInfo prop = this._view.FocusedValue.GetType().GetProperty(this._dataSourceFieldName);
                if (prop != null)
                {
                    DataSource = prop.GetValue(this._view.FocusedValue, null);
                }
            }
        }
    }
}
