// Stand-in for DevExpress.XtraVerticalGrid.PropertyGridControl (DevExpress WinForms suite, not
// available here): the WinForms PropertyGrid, showing the rows in the order its property tab
// gives them. Only the members the callers use.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraVerticalGrid
{
   public class PropertyGridControl : PropertyGrid
   {
      public PropertyGridControl()
      {
         // Mono's BrowsableAttributes setter tests the collection it replaces, not the new one, and
         // drops the new one while none was made: reading it first makes the default one.
         AttributeCollection browsable = BrowsableAttributes;
         PropertySort = PropertySort.NoSort;
         ToolbarVisible = false;
         SelectedObjectsChanged += delegate { OnDataSourceChanged(EventArgs.Empty); };
      }

      /// <summary>The search box above the rows; the stand-in has none.</summary>
      public bool FindPanelVisible { get; set; }

      /// <summary>Raised when another object is selected.</summary>
      public event EventHandler DataSourceChanged;

      protected virtual void OnDataSourceChanged(EventArgs e)
      {
         EventHandler handler = DataSourceChanged;
         if (handler != null)
            handler(this, e);
      }
   }
}
