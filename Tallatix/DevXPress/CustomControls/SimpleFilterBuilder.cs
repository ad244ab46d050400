/*
 * Customizes the grid's filter editor dialog by relabeling its built-in buttons and adding two
 * events to them. The constructor looks up the OK, Cancel and Apply buttons in the dialog's button
 * panel and hooks their clicks. Save raises SaveButtonClicked and then closes the dialog. Apply
 * raises ApplyButtonClicked and leaves the dialog open. SaveButtonEnableState lets the owner
 * enable or disable the save button from outside.
 */
using System;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Filtering;
using DevExpress.XtraGrid.FilterEditor;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace Tallatix.DevXPress.CustomControls
{
   public class SimpleFilterBuilder : FilterBuilder
   {
      private readonly SimpleButton _saveButton;
      
      public event EventHandler SaveButtonClicked;
      public event EventHandler ApplyButtonClicked;

      public SimpleFilterBuilder(FilterColumnCollection columns, IDXMenuManager manager, UserLookAndFeel lookAndFeel,
         ColumnView view, FilterColumn fColumn) : base(columns, manager, lookAndFeel, view, fColumn)
      {
         ShowIcon = false;
         Text = "Filter bearbeiten";

         // The buttons are expected in a SidePanel that is the second child control. If that
         // layout is not found, the constructor returns with nothing hooked and _saveButton left
         // null.
         if (this.Controls.Count < 2)
            return;

         SidePanel buttonPanel = this.Controls[1] as SidePanel;
         if (buttonPanel == null)
            return;

         // Missing OK or Apply buttons throw. A missing Cancel button only ends setup early, which
         // skips the relabeling and the click wiring below.
         SimpleButton okButton = GetButtonByName(buttonPanel.Controls, "sbOk");
         if (okButton == null)
            throw new InvalidCastException("Ok button cannot be found in SimpleFilterBuilder.");

         SimpleButton cancelButton = GetButtonByName(buttonPanel.Controls, "sbCancel");
         if (cancelButton == null)
            return;

         SimpleButton applyButton = GetButtonByName(buttonPanel.Controls, "sbApply");
         if (applyButton == null)
            throw new InvalidCastException("Apply button cannot be found in SimpleFilterBuilder.");

         okButton.Text = "&Speichern";
         okButton.Click += OnSaveButtonClicked;
         _saveButton = okButton;

         cancelButton.Text = "Abbrechen";

         applyButton.Click += OnApplyButtonClicked;
      }

      public bool SaveButtonEnableState
      {
         set { _saveButton.Enabled = value; } 
      }

      private void OnSaveButtonClicked(object sender, EventArgs e)
      {
         var handler = SaveButtonClicked;
         if (handler != null)
            handler(sender, e);
         // Subscribers run before Close, so they still see the dialog's current filter state.
         Close();
      }

      private void OnApplyButtonClicked(object sender, EventArgs e)
      {
         var handler = ApplyButtonClicked;
         if (handler != null)
            handler(sender, e);
      }

      private static SimpleButton GetButtonByName(Control.ControlCollection controls, string name)
      {
         // With the second argument true, Find searches nested child controls as well. The first
         // match wins. A match that is not a SimpleButton yields null.
         Control[] findButton = controls.Find(name, true);
         if (findButton.Length == 0)
            return null;

         return findButton[0] as SimpleButton;
      }
   }
}
