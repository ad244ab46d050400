/*
 * Serves the property grid's service requests. As an IServiceProvider, it forwards every lookup to
 * SimplePropertyGrid.GetServiceInternal, which returns this same object for IUIService. As an
 * IUIService, a dialog request shows an error box with the selected object's ErrorMessage and is
 * reported as cancelled, a message request with buttons reports OK, and the other members do
 * nothing or return fixed values.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using DevExpress.XtraEditors;

namespace Tallatix.DevXPress.CustomControls
{
    public class SimplePropertyGridService : IServiceProvider, IUIService
    {
        #region Member variables

        private SimplePropertyGrid m_propertyGrid;

        public SimplePropertyGridService(SimplePropertyGrid propertyGrid)
        {
            m_propertyGrid = propertyGrid;
        }
        #endregion

        #region IServiceProvider Members

        public object GetService(Type serviceType)
        {
            // delegate to the control's GetService method
            return m_propertyGrid.GetServiceInternal(serviceType);
        }

        #endregion

        #region IUIService Members

        /// <summary>
        /// Ignores the form it is given. It looks up a public ErrorMessage property on the selected
        /// object's runtime type; if one exists, its value is shown in an error message box with an
        /// empty caption, and otherwise nothing is shown. Cancel is returned in both cases. The
        /// grid must have a non-null SelectedObject, because GetType is called on it.
        /// </summary>
        public DialogResult ShowDialog(Form form)
        {
            PropertyInfo eventInfo = m_propertyGrid.SelectedObject.GetType().GetProperty("ErrorMessage");
            if (eventInfo != null)
            {
                XtraMessageBox.Show(eventInfo.GetValue(m_propertyGrid.SelectedObject, null) as string, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return DialogResult.Cancel;
        }

        public IDictionary Styles
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Reports true for any component without checking it.
        /// </summary>
        public bool CanShowComponentEditor(object component)
        {
            return true;
        }

        public IWin32Window GetDialogOwnerWindow()
        {
            return null;
        }

        public void SetUIDirty()
        {
            // unused
        }

        /// <summary>
        /// Returns true without opening any editor.
        /// </summary>
        public bool ShowComponentEditor(object component, IWin32Window parent)
        {
            return true;
        }

        public void ShowMessage(string message)
        {
            // unused
        }

        public void ShowMessage(string message, string caption)
        {
            // unused
        }

        /// <summary>
        /// Shows nothing and returns OK whatever buttons are asked for.
        /// </summary>
        public DialogResult ShowMessage(string message, string caption, MessageBoxButtons buttons)
        {
            //In some cases of visibility propertys there's no return value
            return DialogResult.OK;
        }

        public bool ShowToolWindow(Guid toolWindow)
        {
            // unused
            return false;
        }

        public void ShowError(string message)
        {
			// unused
        }

        public void ShowError(Exception ex)
        {
			// unused
        }

        public void ShowError(Exception ex, string message)
        {
			// unused
        }

        #endregion
    }
}
