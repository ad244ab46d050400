// Stand-in for DevExpress.XtraGrid.FilterEditor.FilterBuilder and the criteria it writes
// (DevExpress WinForms suite, not available here): a small dialog with one condition (column,
// operator, value) above a SidePanel holding the sbOk / sbCancel / sbApply buttons, and the
// parser of the view's ActiveFilterString. Only the members the callers use.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.LookAndFeel;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Filtering;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid.FilterEditor
{
   public class FilterBuilder : Form
   {
      /// <summary>
      /// Only these five operators and a single condition are offered, while the DevExpress filter
      /// builder edits whole condition trees, with groups joined by And or Or and many more
      /// operators.
      /// </summary>
      private static readonly string[] _operators = { "=", "<>", ">", "<", "Contains" };
      private readonly ColumnView _view;
      private readonly ComboBox _column;
      private readonly ComboBox _operator;
      private readonly TextBox _value;

      public FilterBuilder(FilterColumnCollection columns, IDXMenuManager manager, UserLookAndFeel lookAndFeel, ColumnView view, FilterColumn fColumn)
      {
         _view = view;
         Text = "Filter Editor";
         FormBorderStyle = FormBorderStyle.FixedDialog;
         MinimizeBox = false;
         MaximizeBox = false;
         StartPosition = FormStartPosition.CenterParent;
         ClientSize = new Size(470, 100);

         Panel editor = new Panel();
         editor.Dock = DockStyle.Fill;
         _column = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(12, 16), Width = 150 };
         foreach (FilterColumn c in columns)
            _column.Items.Add(c);
         _operator = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(170, 16), Width = 90 };
         _operator.Items.AddRange(_operators);
         _operator.SelectedIndex = 0;
         _value = new TextBox { Location = new Point(268, 16), Width = 190 };
         editor.Controls.AddRange(new Control[] { _column, _operator, _value });

         string field, op, value;
         // A filter that is not one such condition is not shown here: the dialog starts with '=',
         // an empty value and the column passed in, and applying it replaces that filter.
         // DevExpress shows the whole existing filter.
         if (FilterCriteria.TryParse(view.ActiveFilterString, out field, out op, out value))
         {
            foreach (FilterColumn c in columns)
               if (c.FieldName == field)
                  fColumn = c;
            _operator.SelectedItem = op;
            _value.Text = value;
         }
         if (fColumn != null)
            _column.SelectedItem = fColumn;
         else if (_column.Items.Count > 0)
            _column.SelectedIndex = 0;

         SidePanel buttons = new SidePanel();
         buttons.Dock = DockStyle.Bottom;
         buttons.Height = 40;
         SimpleButton ok = NewButton("sbOk", "OK", 224);
         SimpleButton cancel = NewButton("sbCancel", "Cancel", 305);
         SimpleButton apply = NewButton("sbApply", "Apply", 386);
         buttons.Controls.AddRange(new Control[] { ok, cancel, apply });
         ok.Click += delegate { ApplyFilter(); DialogResult = DialogResult.OK; };
         cancel.Click += delegate { DialogResult = DialogResult.Cancel; };
         apply.Click += delegate { ApplyFilter(); };
         AcceptButton = ok;
         CancelButton = cancel;

         // Controls[0] is the condition, Controls[1] the button panel.
         Controls.Add(editor);
         Controls.Add(buttons);
      }

      private static SimpleButton NewButton(string name, string text, int x)
      {
         return new SimpleButton { Name = name, Text = text, Location = new Point(x, 8), Size = new Size(75, 24) };
      }

      /// <summary>An empty value clears the filter.</summary>
      private void ApplyFilter()
      {
         FilterColumn column = _column.SelectedItem as FilterColumn;
         if (column == null || _value.Text.Length == 0)
            _view.ActiveFilterString = "";
         else
            _view.ActiveFilterString = FilterCriteria.Build(column.FieldName, (string)_operator.SelectedItem, _value.Text);
      }
   }

   /// <summary>One condition in DevExpress criteria syntax: "[Field] op 'value'" or "Contains([Field], 'value')".</summary>
   internal static class FilterCriteria
   {
      private static readonly Regex _binary = new Regex(@"^\s*\[(?<f>[^\]]+)\]\s*(?<o>=|<>|>|<)\s*'(?<v>(?:[^']|'')*)'\s*$");
      private static readonly Regex _contains = new Regex(@"^\s*Contains\(\s*\[(?<f>[^\]]+)\]\s*,\s*'(?<v>(?:[^']|'')*)'\s*\)\s*$", RegexOptions.IgnoreCase);

      public static string Build(string field, string op, string value)
      {
         string quoted = "'" + value.Replace("'", "''") + "'";
         if (op == "Contains")
            return "Contains([" + field + "], " + quoted + ")";
         return "[" + field + "] " + op + " " + quoted;
      }

      public static bool TryParse(string criteria, out string field, out string op, out string value)
      {
         field = op = value = null;
         if (string.IsNullOrEmpty(criteria))
            return false;
         Match m = _binary.Match(criteria);
         if (m.Success)
            op = m.Groups["o"].Value;
         else
         {
            m = _contains.Match(criteria);
            if (!m.Success)
               return false;
            op = "Contains";
         }
         field = m.Groups["f"].Value;
         value = m.Groups["v"].Value.Replace("''", "'");
         return true;
      }

      /// <summary>The row filter of a criteria string; null for an empty one. Unknown syntax throws.</summary>
      public static Predicate<object> Parse(string criteria, BaseGridController controller)
      {
         string field, op, value;
         if (string.IsNullOrEmpty(criteria))
            return null;
         // Only one condition is understood here, while DevExpress parses the full criteria
         // language in ActiveFilterString, including And, Or and functions.
         if (!TryParse(criteria, out field, out op, out value))
            throw new FormatException("Filter not understood: " + criteria);
         return delegate(object row)
         {
            PropertyDescriptor pd = controller.GetProperty(field);
            object cell = pd == null ? null : pd.GetValue(row);
            string text = Convert.ToString(cell, CultureInfo.CurrentCulture);
            switch (op)
            {
               case "=": return string.Equals(text, value, StringComparison.CurrentCultureIgnoreCase);
               case "<>": return !string.Equals(text, value, StringComparison.CurrentCultureIgnoreCase);
               case "Contains": return text.IndexOf(value, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }
            object operand = pd == null || pd.PropertyType == typeof(string) ? value : pd.Converter.ConvertFromString(null, CultureInfo.CurrentCulture, value);
            int cmp = cell == null ? -1 : Comparer.Default.Compare(cell, operand);
            return op == ">" ? cmp > 0 : cmp < 0;
         };
      }
   }
}
