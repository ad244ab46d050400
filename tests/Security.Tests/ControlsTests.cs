/*
 * Exercises the grid, layout, property-grid and filter controls through real WinForms forms. Most
 * tests build the program's controls example or a small three-row grid, show it, and pump messages
 * with Application.DoEvents. They then drive the DataGridView hosted inside the grid control
 * directly. Input that the controls only handle in protected methods is injected by calling
 * Control's protected On... methods through reflection. Rows are reached through the BindingList
 * bound as DataSource, so assertions compare object identity with Assert.Same. Each form is
 * disposed by its using block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors.Filtering;
using DevExpress.XtraGrid;
using Tallatix.BusinessComponents.Core.Objects;
using Tallatix.BusinessComponents.Core.Objects.PropertyAttributes;
using Tallatix.DevXPress.CustomControls;
using Xunit;
using Employee = Security.Program.Employee;

namespace Security.Tests
{
    public class ControlsTests
    {
        // ---- the jobs ----

        [Fact]
        public void U1to3_controls_command_opens_and_closes_the_example()
        {
            // With argument 1 the controls command must print the example's summary: five rows,
            // the focused object's name with its department, and nothing yet after "filter: ".
            Assert.Contains("rows: 5, focused: Anna Berg (Einkauf), filter: ", TestSupport.Run(0, "controls", "1"));
        }

        [Fact]
        public void grid_popup_list_writes_the_chosen_value_and_filter_keeps_the_focused_object()
        {
            SimpleGridView view;
            using (Form form = Show(out view))
            {
                DataGridView grid = Grid(view);
                BindingList<Employee> employees = (BindingList<Employee>)view.GridControl.DataSource;
                // Column 2 is the department column, since the combo sits on view.Columns[2] and
                // the asserts read back employees[2].Department for row 2.
                grid.CurrentCell = grid[2, 2];
                view.ShowEditor();
                // DoEvents lets pending messages run, so the editor and its popup list exist
                // before they are read.
                Application.DoEvents();
                SimpleRepositoryItemCombo combo = (SimpleRepositoryItemCombo)view.Columns[2].ColumnEdit;
                ListBox list = (ListBox)combo.PopupControl.Controls[0];
                Assert.Equal(new[] { "Lager", "Einkauf", "Versand" }, list.Items.Cast<string>());
                list.SelectedIndex = 1;
                ((ToolStripDropDown)combo.PopupControl.Parent).Close(ToolStripDropDownCloseReason.Keyboard);
                Assert.Equal("Lager", employees[2].Department);
                view.ShowEditor();
                Application.DoEvents();
                list.SelectedIndex = 2;
                view.CloseEditor();
                Assert.Equal("Versand", employees[2].Department);

                // Filtering must keep the same object focused and move only its handle. With the
                // filter on 'e', four rows remain and employees[3] is now at handle 2, so one row
                // before it was dropped.
                view.FocusedObject = employees[3];
                view.ActiveFilterString = "Contains([Name], 'e')";
                Assert.Equal(4, view.RowCount);
                Assert.Same(employees[3], view.FocusedObject);
                Assert.Equal(2, view.FocusedRowHandle);
                // A second filter change must again leave the focused object in place.
                view.ActiveFilterString = "Contains([Name], 't')";
                Assert.Same(employees[3], view.FocusedObject);
            }
        }

        [Fact]
        public void layout_shows_each_item_with_its_label_beside_its_control()
        {
            SimpleGridView view;
            using (Form form = Show(out view))
            {
                // Find searches the whole control tree, and Single requires exactly one layout
                // control in the example form.
                SimpleLayoutControl layout = Find<SimpleLayoutControl>(form).Single();
                TextBox[] boxes = layout.Controls.OfType<TextBox>().ToArray();
                Button button = layout.Controls.OfType<Button>().Single();
                Assert.Equal("Anna Berg", boxes[0].Text);
                Assert.IsType<SimpleLayoutControlItem>(layout.Root.Items[0]);
                // Equal Left edges mean both labels take one column width, so the text boxes start
                // at the same x. The Top checks require the items to be stacked in order without
                // overlap.
                Assert.Equal(boxes[0].Left, boxes[1].Left);
                Assert.True(boxes[1].Top > boxes[0].Bottom && button.Top > boxes[1].Bottom);
                Assert.True(button.Left < boxes[0].Left, "an item without text has no label");
            }
        }

        [Fact]
        public void property_grid_shows_only_display_properties_of_the_focused_object()
        {
            SimpleGridView view;
            using (Form form = Show(out view))
            {
                SimplePropertyGrid properties = Find<SimplePropertyGrid>(form).Single();
                BindingList<Employee> employees = (BindingList<Employee>)view.GridControl.DataSource;
                // Setting FocusedObject alone must push the object into the property grid's
                // SelectedObject.
                view.FocusedObject = employees[1];
                Assert.Same(employees[1], properties.SelectedObject);
                GridItem root = properties.SelectedGridItem;
                // SelectedGridItem can be a nested item, so the loop climbs to the root to list
                // every top-level property. The labels are sorted, so the check does not depend on
                // the grid's own display order.
                while (root.Parent != null)
                    root = root.Parent;
                string[] labels = root.GridItems.Cast<GridItem>().Select(i => i.Label).OrderBy(l => l).ToArray();
                Assert.Equal(new[] { "Department", "Locked", "Name", "PersonnelNumber", "Salary" }, labels);
                Assert.True(root.GridItems["PersonnelNumber"].PropertyDescriptor.IsReadOnly);
            }
        }

        // ---- the rules ----

        [Fact]
        public void Property_tab_filters_orders_appends_generic_properties_and_wraps_read_only_ones()
        {
            Item item = new Item();
            // Filtering by DisplayPropertyAttribute drops Hidden and PropertyDefList. B, which has
            // no PropertyOrder, comes first, then C, A and D by order 1, 2 and 3. The visible
            // generic definitions follow by OrderId, Size (1) before Colour (2). Weight is left
            // out because its Visible is false.
            PropertyDescriptorCollection pdc = new SimplePropertyTab().GetProperties(item, new Attribute[] { new DisplayPropertyAttribute() });
            Assert.Equal(new[] { "B", "C", "A", "D", "Size", "Colour" }, pdc.Cast<PropertyDescriptor>().Select(p => p.Name));
            Assert.IsType<PropertyDescriptorWrapper>(pdc["D"]);
            // D has a setter, so its read-only state can only come from IsPropertyReadOnly through
            // the wrapper. GetValue(null) still gives 4, so the wrapper does not need the
            // component argument to read the value.
            Assert.True(pdc["D"].IsReadOnly);
            Assert.Equal(4, pdc["D"].GetValue(null));
            Assert.Equal("XL", pdc["Size"].GetValue(item));
            // Without the attribute filter, Item's six public properties (A, B, C, D, Hidden,
            // PropertyDefList) plus the two visible generic ones give 8.
            Assert.Equal(8, new SimplePropertyTab().GetProperties(item).Count);
        }

        [Fact]
        public void Focused_object_binds_both_ways_and_follows_its_row()
        {
            SimpleGridView view;
            using (Form form = Show(out view))
            {
                BindingList<Employee> employees = (BindingList<Employee>)view.GridControl.DataSource;
                List<object> changes = new List<object>();
                int terminations = 0;
                view.FocusedObjectChanged += delegate { changes.Add(view.FocusedObject); };
                view.NavigateFocusTermination += delegate { terminations++; };

                view.FocusedObject = employees[3];
                Assert.Equal(3, view.FocusedRowHandle);
                Grid(view).CurrentCell = Grid(view)[0, 1];
                Assert.Same(employees[1], view.FocusedObject);
                // Inserting at index 0 shifts every row down, and the focus follows its object:
                // the former employees[1] is now employees[2] at handle 2. The change list holds
                // the two earlier focus moves, now at indexes 4 and 2, and no entry for the
                // insert, since the focused object did not change.
                employees.Insert(0, new Employee(1000, "Neu", "Lager", 1m, Color.Empty, false));
                Assert.Equal(2, view.FocusedRowHandle);
                Assert.Equal(new object[] { employees[4], employees[2] }, changes);

                // With this flag on, focusing an object that is not in the list leaves the focus
                // where it was and raises NavigateFocusTermination once.
                view.NavigateFocusTerminationAtPropertyPathPartNotFound = true;
                view.FocusedObject = new Employee(9, "fremd", "", 0m, Color.Empty, false);
                Assert.Same(employees[2], view.FocusedObject);
                Assert.Equal(1, terminations);
                Application.DoEvents();
                // Delete on the focused row must make the example show a label inside the grid
                // control with that employee's Remark. The DoEvents calls let the key handling and
                // the label creation run first.
                Raise(Grid(view), "OnKeyDown", new KeyEventArgs(Keys.Delete));
                Application.DoEvents();
                Assert.Contains("Bemerkung: " + employees[2].Remark, view.GridControl.Controls.OfType<Label>().Select(l => l.Text));
            }
        }

        [Fact]
        public void Cells_take_colour_and_read_only_state_from_the_row()
        {
            SimpleGridView view;
            using (Form form = Show(out view))
            {
                DataGridView grid = Grid(view);
                // The grid is drawn into a bitmap so that cell backgrounds can be read as pixels.
                // Cell (1,2) must be LightGreen, the read-only cell (3,1) Gainsboro, and cell
                // (3,2) the normal window colour.
                using (Bitmap bitmap = new Bitmap(grid.Width, grid.Height))
                {
                    grid.DrawToBitmap(bitmap, new Rectangle(Point.Empty, grid.Size));
                    Assert.Equal(Color.LightGreen.ToArgb(), CellPixel(grid, bitmap, 1, 2));
                    Assert.Equal(Color.Gainsboro.ToArgb(), CellPixel(grid, bitmap, 3, 1));
                    Assert.Equal(SystemColors.Window.ToArgb(), CellPixel(grid, bitmap, 3, 2));
                }
                // ShowEditor must not enter edit mode on the read-only cell, but must on row 2.
                // CancelEdit then drops that edit before the form closes.
                grid.CurrentCell = grid[3, 1];
                view.ShowEditor();
                Assert.False(grid.IsCurrentCellInEditMode);
                grid.CurrentCell = grid[3, 2];
                view.ShowEditor();
                Assert.True(grid.IsCurrentCellInEditMode);
                grid.CancelEdit();
            }
        }

        [Fact]
        public void Delete_key_and_row_double_click_are_raised_as_events()
        {
            SimpleGridView view;
            using (Form form = ShowGrid(out view, new SimpleGridColumn { FieldName = "Name", Visible = true }))
            {
                DataGridView grid = Grid(view);
                List<string> events = new List<string>();
                view.DeleteKeyPressed += delegate { events.Add("delete " + view.FocusedObject); };
                view.RowDoubleClicked += delegate { events.Add("double " + view.FocusedObject); };
                // Plain Delete on the initially focused row a raises DeleteKeyPressed.
                // Shift+Delete raises nothing, so only one delete event appears.
                Raise(grid, "OnKeyDown", new KeyEventArgs(Keys.Delete));
                Raise(grid, "OnKeyDown", new KeyEventArgs(Keys.Delete | Keys.Shift));
                grid.CurrentCell = grid[0, 1];
                Rectangle cell = grid.GetCellDisplayRectangle(0, 1, false);
                // A double click inside row b's cell raises RowDoubleClicked. The one near the
                // grid's bottom-right corner lands below the three rows and must raise nothing.
                Raise(grid, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, cell.X + 3, cell.Y + 3, 0));
                Raise(grid, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, grid.Width - 5, grid.Height - 5, 0));
                Assert.Equal(new[] { "delete a", "double b" }, events);
            }
        }

        [Fact]
        public void Filter_dialog_saves_and_applies()
        {
            SimpleGridView view;
            using (Form form = Show(out view))
            {
                // A single Name column is offered to the filter builder. The builder is tied to
                // the view, so applying sets the view's ActiveFilterString.
                FilterColumnCollection columns = new FilterColumnCollection { new FilterColumn("Name", "Name", typeof(string)) };
                using (SimpleFilterBuilder dialog = new SimpleFilterBuilder(columns, null, null, view, columns[0]))
                {
                    List<string> events = new List<string>();
                    dialog.ApplyButtonClicked += delegate { events.Add("apply " + view.RowCount); };
                    dialog.SaveButtonClicked += delegate { events.Add("save"); };
                    dialog.Show();
                    // The value box and the last combo box are set as a user would set them,
                    // giving Contains([Name], 'an').
                    dialog.Controls[0].Controls.OfType<TextBox>().Single().Text = "an";
                    dialog.Controls[0].Controls.OfType<ComboBox>().Last().SelectedItem = "Contains";
                    // The OK button is labelled as a save button; the & marks its access key.
                    Assert.Equal("&Speichern", Button(dialog, "sbOk").Text);
                    Button(dialog, "sbApply").PerformClick();
                    Button(dialog, "sbOk").PerformClick();
                    // "apply 2" shows that the filter is already on the view when
                    // ApplyButtonClicked fires: two of the example's rows contain 'an'.
                    Assert.Equal(new[] { "apply 2", "save" }, events);
                    Assert.Equal("Contains([Name], 'an')", view.ActiveFilterString);
                }
            }
        }

        [Fact]
        public void Combo_reloads_its_list_per_row_also_after_reconnecting()
        {
            // The combo takes its item list from the Choices member of the value in the focused
            // row's Group cell.
            SimpleRepositoryItemCombo combo = new SimpleRepositoryItemCombo { DataSourceFieldName = "Choices" };
            SimpleGridColumn column = new SimpleGridColumn { FieldName = "Group", Visible = true, ColumnEdit = combo };
            SimpleGridView view;
            using (Form form = ShowGrid(out view, column))
            {
                BindingList<Row> rows = (BindingList<Row>)view.GridControl.DataSource;
                view.FocusedColumn = column;
                // Removing ColumnEdit and setting it again must reconnect the combo, so it still
                // reloads its list on every row change.
                column.ColumnEdit = null;
                column.ColumnEdit = combo;
                view.FocusedRowHandle = 1;
                // DataSource must be the row's own list, not a copy, which is why it is compared
                // by reference after each focus change.
                Assert.Same(rows[1].Group.Choices, combo.DataSource);
                view.FocusedRowHandle = 0;
                Assert.Same(rows[0].Group.Choices, combo.DataSource);
            }
        }

        [Fact]
        public void Layout_item_keeps_its_settings_when_its_control_is_swapped()
        {
            SimpleLayoutControl layout = new SimpleLayoutControl();
            // AddItem returns the new item already owned by the layout and placed under Root.
            SimpleLayoutControlItem item = (SimpleLayoutControlItem)layout.Root.AddItem("Name", new TextBox());
            Assert.Same(layout, item.Owner);
            Assert.Same(layout.Root, item.Parent);
            item.Height = 60;
            item.TextVisible = false;
            item.Padding = new DevExpress.XtraLayout.Utils.Padding(2);
            Button button = new Button { Height = 23 };
            // Swapping the control must keep the item's height, text visibility and padding, and
            // the new control is reparented to the layout.
            item.Control = button;
            Assert.Same(button, item.Control);
            Assert.Equal(60, item.Height);
            Assert.False(item.TextVisible);
            Assert.Equal(2, item.Padding.Top);
            Assert.Same(layout, button.Parent);
            // The layout never joins a form, so it is disposed here.
            layout.Dispose();
        }

        // ---- helpers and test objects ----

        static Form Show(out SimpleGridView view)
        {
            // The program's own example form is shown and its messages pumped, so handles, layout
            // and data binding are in place before a test reads them.
            Form form = Program.CreateControlsExample(out view);
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>A grid of three rows a, b, c (Name, Group) with the given columns.</summary>
        static Form ShowGrid(out SimpleGridView view, SimpleGridColumn column)
        {
            Form form = new Form();
            GridControl grid = new GridControl { Dock = DockStyle.Fill };
            view = new SimpleGridView(grid);
            view.Columns.Add(column);
            grid.MainView = view;
            // Row c has no Group, so its Group stays null.
            grid.DataSource = new BindingList<Row>
            {
                new Row { Name = "a", Group = new Group("a1", "a2") }, new Row { Name = "b", Group = new Group("b1") }, new Row { Name = "c" }
            };
            form.Controls.Add(grid);
            form.Show();
            Application.DoEvents();
            return form;
        }

        static DataGridView Grid(SimpleGridView view)
        {
            // The view's GridControl must host exactly one DataGridView; Single throws otherwise.
            return view.GridControl.Controls.OfType<DataGridView>().Single();
        }

        static IEnumerable<T> Find<T>(Control parent) where T : Control
        {
            // Depth first: each child is yielded before its own descendants, and the children of a
            // match are searched too.
            foreach (Control c in parent.Controls)
            {
                if (c is T)
                    yield return (T)c;
                foreach (T t in Find<T>(c))
                    yield return t;
            }
        }

        static Button Button(Form dialog, string name)
        {
            // The search includes all nested children, and Single requires exactly one control
            // with that name.
            return (Button)dialog.Controls.Find(name, true).Single();
        }

        static int CellPixel(DataGridView grid, Bitmap bitmap, int column, int row)
        {
            Rectangle r = grid.GetCellDisplayRectangle(column, row, false);
            // Samples a pixel 4 in from the right edge and 3 below the top, inside the cell but
            // off its border lines.
            return bitmap.GetPixel(r.Right - 4, r.Top + 3).ToArgb();
        }

        static void Raise(Control control, string method, EventArgs e)
        {
            // The On... handlers are protected, so they are looked up on Control through
            // reflection. Invoke dispatches virtually, so the override of the given control runs.
            typeof(Control).GetMethod(method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        /// <summary>
        /// Test object for the property tab: four display properties in mixed order, one property
        /// without the attribute, and three generic definitions, one of them invisible.
        /// </summary>
        public class Item : IGenericProperties
        {
            [DisplayProperty, PropertyOrder(2)] public int A { get; set; }
            [DisplayProperty] public int B { get; set; }
            [DisplayProperty, PropertyOrder(1)] public int C { get; set; }
            [DisplayProperty, PropertyOrder(3), IsPropertyReadOnly] public int D { get { return 4; } set { } }
            public int Hidden { get; set; }
            public IEnumerable<IGenericPropertyDef> PropertyDefList { get; } = new IGenericPropertyDef[]
            {
                new Def { Name = "Colour", Visible = true, OrderId = 2, Value = "blau" },
                new Def { Name = "Weight", Visible = false, OrderId = 0, Value = 3 },
                new Def { Name = "Size", Visible = true, OrderId = 1, Value = "XL" },
            };
        }

        /// <summary>
        /// A plain settable IGenericPropertyDef, used to list Item's generic properties.
        /// </summary>
        public class Def : IGenericPropertyDef
        {
            public string Name { get; set; }
            public bool Visible { get; set; }
            public int OrderId { get; set; }
            public object Value { get; set; }
        }

        public class Group
        {
            /// <summary>
            /// Choices is a new list built from the arguments; the combo test checks this exact
            /// instance.
            /// </summary>
            public Group(params string[] choices) { Choices = new List<string>(choices); }
            public List<string> Choices { get; private set; }
        }

        public class Row
        {
            public string Name { get; set; }
            public Group Group { get; set; }
            /// <summary>
            /// ToString returns Name, which is what the event strings in the Delete test print for
            /// the focused row.
            /// </summary>
            public override string ToString() { return Name; }
        }
    }
}
