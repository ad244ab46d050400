// Stand-in for DevExpress.XtraGrid.Columns (DevExpress WinForms suite, not available here): grid
// columns naming the field they show, their caption, width, visibility and cell editor. Only the
// members the callers use.
using System.Collections.ObjectModel;
using System.ComponentModel;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid.Columns
{
   public class GridColumn : Component
   {
      private RepositoryItem _columnEdit;
      private bool _visible;
      private int _width = 75;

      public string FieldName { get; set; }

      public string Caption { get; set; }

      public string GetCaption()
      {
         return string.IsNullOrEmpty(Caption) ? FieldName : Caption;
      }

      /// <summary>A new column is hidden until Visible is set, as in DevExpress.</summary>
      public bool Visible
      {
         get { return _visible; }
         set { _visible = value; Changed(); }
      }

      public int Width
      {
         get { return _width; }
         set { _width = value; Changed(); }
      }

      public ColumnView View { get; internal set; }

      /// <summary>The cell editor; it is connected to the column and told when the column joins a view.</summary>
      public RepositoryItem ColumnEdit
      {
         get { return _columnEdit; }
         set
         {
            if (_columnEdit == value)
               return;
            if (_columnEdit != null)
               _columnEdit.Disconnect(this);
            _columnEdit = value;
            if (value != null)
            {
               value.Connect(this);
               value.RaisePropertiesChanged();
            }
         }
      }

      protected virtual void Assign(GridColumn column)
      {
         FieldName = column.FieldName;
         Caption = column.Caption;
         Visible = column.Visible;
         Width = column.Width;
         ColumnEdit = column.ColumnEdit;
      }

      internal void AssignFrom(GridColumn column)
      {
         Assign(column);
      }

      private void Changed()
      {
         if (View != null)
            View.ColumnsChanged();
      }
   }

   public class GridColumnCollection : Collection<GridColumn>
   {
      private readonly ColumnView _view;

      internal GridColumnCollection(ColumnView view)
      {
         _view = view;
      }

      public GridColumn this[string fieldName]
      {
         get
         {
            foreach (GridColumn c in this)
               if (c.FieldName == fieldName)
                  return c;
            return null;
         }
      }

      protected override void InsertItem(int index, GridColumn item)
      {
         base.InsertItem(index, item);
         item.View = _view;
         if (item.ColumnEdit != null)
            item.ColumnEdit.RaisePropertiesChanged();
         _view.ColumnsChanged();
      }

      protected override void RemoveItem(int index)
      {
         GridColumn item = this[index];
         base.RemoveItem(index);
         if (item.ColumnEdit != null)
            item.ColumnEdit.Disconnect(item);
         item.View = null;
         _view.ColumnsChanged();
      }
   }
}
