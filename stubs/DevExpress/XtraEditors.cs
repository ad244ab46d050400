// Stand-in for DevExpress.XtraEditors (DevExpress WinForms suite, not available here): buttons,
// panels, list box and popup container as plain WinForms controls, the message box, the popup
// container repository item and the filter column types. Only the members the callers use.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
   public class SimpleButton : Button
   {
   }

   public class SidePanel : Panel
   {
   }

   public class ListBoxControl : ListBox
   {
   }

   /// <summary>The control shown in the drop-down of a popup container editor.</summary>
   public class PopupContainerControl : Panel
   {
   }

   public enum PopupCloseMode
   {
      Normal,
      Cancel,
      Immediate
   }

   public static class XtraMessageBox
   {
      public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
      {
         return MessageBox.Show(text, caption, buttons, icon);
      }
   }
}

namespace DevExpress.XtraEditors.Controls
{
   public class ClosedEventArgs : EventArgs
   {
      public ClosedEventArgs(PopupCloseMode closeMode)
      {
         CloseMode = closeMode;
      }

      public PopupCloseMode CloseMode { get; private set; }
   }

   public delegate void ClosedEventHandler(object sender, ClosedEventArgs e);
}

namespace DevExpress.XtraEditors.ViewInfo
{
   /// <summary>Display data of an editor; the stand-in draws editors as text, so it holds none.</summary>
   public class BaseEditViewInfo
   {
   }
}

namespace DevExpress.XtraEditors.Repository
{
   /// <summary>Editor settings shared by the cells of a column (GridColumn.ColumnEdit).</summary>
   public class RepositoryItem : Component
   {
      /// <summary>Called when the item is attached to a column.</summary>
      public virtual void Connect(object connector)
      {
      }

      /// <summary>Called when the item is taken from a column.</summary>
      public virtual void Disconnect(object connector)
      {
      }

      protected virtual void OnPropertiesChanged()
      {
      }

      internal void RaisePropertiesChanged()
      {
         OnPropertiesChanged();
      }

      public virtual ViewInfo.BaseEditViewInfo CreateViewInfo()
      {
         return new ViewInfo.BaseEditViewInfo();
      }
   }

   /// <summary>Editor that shows PopupControl in a drop-down below the cell.</summary>
   public class RepositoryItemPopupContainerEdit : RepositoryItem
   {
      public bool CloseOnLostFocus { get; set; }
      public bool CloseOnOuterMouseClick { get; set; }
      public PopupContainerControl PopupControl { get; set; }

      public event Controls.ClosedEventHandler Closed;

      internal void RaiseClosed(Controls.ClosedEventArgs e)
      {
         Controls.ClosedEventHandler handler = Closed;
         if (handler != null)
            handler(this, e);
      }
   }
}

namespace DevExpress.XtraEditors.Filtering
{
   /// <summary>A column the filter editor offers.</summary>
   public class FilterColumn
   {
      public FilterColumn(string caption, string fieldName, Type columnType)
      {
         ColumnCaption = caption;
         FieldName = fieldName;
         ColumnType = columnType;
      }

      public string ColumnCaption { get; private set; }
      public string FieldName { get; private set; }
      public Type ColumnType { get; private set; }

      public override string ToString()
      {
         return ColumnCaption;
      }
   }

   public class FilterColumnCollection : Collection<FilterColumn>
   {
   }
}

namespace DevExpress.XtraEditors.Registrator
{
   /// <summary>Present only so that the namespace the callers import exists.</summary>
   internal sealed class EditorRegistrationInfo
   {
   }
}

namespace DevExpress.XtraEditors.DXErrorProvider
{
   /// <summary>Present only so that the namespace the callers import exists.</summary>
   internal sealed class DXErrorProvider
   {
   }
}
