/*
 * Adds three field-name settings to a grid column and keeps them when the column is copied through
 * Assign. The base Assign copies the standard column settings. This override then copies the three
 * extra names, but only when the source is also a SimpleGridColumn.
 */
using DevExpress.XtraGrid.Columns;

namespace Tallatix.DevXPress.CustomControls
{
   public class SimpleGridColumn : GridColumn
   {
      private string _fieldNameBackColor;
      private string _fieldNameReadOnly;
      private string _fieldNameColumnEditDataSource;

      
      public SimpleGridColumn()
      {
         // Only two of the names start as empty strings. FieldNameColumnEditDataSource starts as
         // null.
         _fieldNameBackColor = "";
         _fieldNameReadOnly = "";
      }
      

      public string FieldNameBackColor
      {
         get { return _fieldNameBackColor; }
         set { _fieldNameBackColor = value; }
      }

      public string FieldNameReadOnly
      {
         get { return _fieldNameReadOnly; }
         set { _fieldNameReadOnly = value; }
      }

      public string FieldNameColumnEditDataSource
      {
         get { return _fieldNameColumnEditDataSource; }
         set { _fieldNameColumnEditDataSource = value; }
      }

      protected override void Assign(GridColumn column)
      {
         base.Assign(column);

         SimpleGridColumn sgColumn = column as SimpleGridColumn;
         // If the source is a plain GridColumn, only the base settings are copied and the three
         // names stay unchanged.
         if (sgColumn == null)
            return ;

         FieldNameBackColor = sgColumn.FieldNameBackColor;
         FieldNameReadOnly = sgColumn.FieldNameReadOnly;
         FieldNameColumnEditDataSource = sgColumn.FieldNameColumnEditDataSource;
      }
   }
}
