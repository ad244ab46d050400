// Stand-in for DevExpress.Data (DevExpress WinForms suite, not available here): the grid's data
// controller. It reads the rows of a data source (IList / IListSource), keeps the visible
// (filtered) rows and follows IBindingList.ListChanged. Only the members the callers use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.Data
{
   public class BaseGridController : IDisposable
   {
      private object _dataSource;
      private IList _list;
      private readonly List<int> _visible = new List<int>();
      private Predicate<object> _filter;

      /// <summary>Raised after the rows were rebuilt for a change of the list.</summary>
      internal event EventHandler ListChanged;

      public object DataSource
      {
         get { return _dataSource; }
         set
         {
            IBindingList old = _list as IBindingList;
            if (old != null)
               old.ListChanged -= OnListChanged;
            _dataSource = value;
            _list = value == null ? null : ListBindingHelper.GetList(value) as IList;
            IBindingList bl = _list as IBindingList;
            if (bl != null)
               bl.ListChanged += OnListChanged;
            Rebuild();
         }
      }

      internal Predicate<object> Filter
      {
         get { return _filter; }
         set { _filter = value; Rebuild(); }
      }

      /// <summary>Number of visible rows; row handles run from 0 to VisibleCount - 1.</summary>
      public int VisibleCount
      {
         get { return _visible.Count; }
      }

      public object GetRow(int controllerRow)
      {
         if (controllerRow < 0 || controllerRow >= _visible.Count)
            return null;
         return _list[_visible[controllerRow]];
      }

      /// <summary>Row handle of the list row, or -1 when it is not visible.</summary>
      public int GetControllerRow(int listSourceRow)
      {
         return _visible.IndexOf(listSourceRow);
      }

      internal PropertyDescriptor GetProperty(string fieldName)
      {
         if (_list == null || string.IsNullOrEmpty(fieldName))
            return null;
         return ListBindingHelper.GetListItemProperties(_list).Find(fieldName, false);
      }

      public object GetRowValue(int controllerRow, string fieldName)
      {
         object row = GetRow(controllerRow);
         PropertyDescriptor pd = row == null ? null : GetProperty(fieldName);
         return pd == null ? null : pd.GetValue(row);
      }

      public void SetRowValue(int controllerRow, string fieldName, object value)
      {
         object row = GetRow(controllerRow);
         PropertyDescriptor pd = row == null ? null : GetProperty(fieldName);
         if (pd == null || pd.IsReadOnly)
            return;
         if (value != null && !pd.PropertyType.IsInstanceOfType(value))
            value = pd.Converter.ConvertFrom(value);
         pd.SetValue(row, value);
      }

      /// <summary>Error text of one field of the row (IDataErrorInfo[field]), empty if none.</summary>
      public string GetColumnErrorText(int controllerRow, string fieldName)
      {
         IDataErrorInfo info = GetRowErrorInfo(controllerRow);
         return info == null ? "" : info[fieldName] ?? "";
      }

      protected virtual IDataErrorInfo GetRowErrorInfo(int controllerRow)
      {
         return GetRow(controllerRow) as IDataErrorInfo;
      }

      /// <summary>Called after a change of the bound list has been taken over.</summary>
      protected virtual void OnBindingListChangingEnd()
      {
      }

      private void OnListChanged(object sender, ListChangedEventArgs e)
      {
         Rebuild();
         OnBindingListChangingEnd();
      }

      private void Rebuild()
      {
         _visible.Clear();
         if (_list != null)
         {
            for (int i = 0; i < _list.Count; i++)
               if (_filter == null || _filter(_list[i]))
                  _visible.Add(i);
         }
         EventHandler handler = ListChanged;
         if (handler != null)
            handler(this, EventArgs.Empty);
      }

      public virtual void Dispose()
      {
         DataSource = null;
      }
   }

   /// <summary>The controller DevExpress uses for sources with a currency manager.</summary>
   public class CurrencyDataController : BaseGridController
   {
   }
}
