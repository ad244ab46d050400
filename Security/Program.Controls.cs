/*
 * Adds a console command that opens a demo window with the custom grid, layout and property grid,
 * and prints the grid's state when the window closes. ControlsExample builds the form through
 * CreateControlsExample, which also hands back the grid view so that the closing handler can read
 * its row count, focus and filter. Inside the form, the grid's focus and filter events update the
 * layout's text boxes and the property grid. Employee objects raise change notifications and
 * report a validation error for a negative salary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using Tallatix.BusinessComponents.Core.Objects;
using Tallatix.BusinessComponents.Core.Objects.PropertyAttributes;
using Tallatix.DevXPress.CustomControls;

namespace Security
{
    public static partial class Program
    {
        static partial void AddControlCommands()
        {
            Add("controls", "[SECONDS]  the custom controls' example: grid, layout and property grid (closes after SECONDS)", ControlsExample);
        }

        static int ControlsExample(string[] args)
        {
            // SECONDS is optional; a non-numeric value makes int.Parse throw, and 0 means the
            // window stays open until it is closed by hand.
            int seconds = args.Length > 0 ? int.Parse(args[0]) : 0;
            SimpleGridView view;
            using (Form form = CreateControlsExample(out view))
            {
                // The WinForms timer rejects an interval below 1 ms, so 0 seconds is raised to 1
                // second here, even though the timer is then never started.
                Timer timer = new Timer { Interval = Math.Max(seconds, 1) * 1000 };
                timer.Tick += delegate { timer.Stop(); form.Close(); };
                if (seconds > 0)
                    timer.Start();
                string result = "";
                // The summary is built while the form is closing and the view still holds its rows
                // and filter; Application.Run returns only after that.
                form.FormClosing += delegate
                {
                    Employee focused = (Employee)view.FocusedObject;
                    result = "rows: " + view.RowCount + ", focused: " + (focused == null ? "-" : focused.Name + " (" + focused.Department + ")") + ", filter: " + view.ActiveFilterString;
                };
                Application.Run(form);
                Console.WriteLine(result);
            }
            return 0;
        }

        /// <summary>
        /// The example window: a SimpleGridView over a few employees (colour, read-only cells, a
        /// per-row department list, the filter dialog, a preview panel under the focused row), a
        /// SimpleLayoutControl with the focused name and the filter, and a SimplePropertyGrid on
        /// the focused employee.
        /// </summary>
        public static Form CreateControlsExample(out SimpleGridView view)
        {
            // A BindingList reports removals to the grid, so deleting an employee on Delete also
            // removes its row.
            BindingList<Employee> employees = new BindingList<Employee>
            {
                new Employee(1001, "Anna Berg", "Einkauf", 4200m, Color.LightYellow, false, "Einkauf", "Lager"),
                new Employee(1002, "Bernd Kaiser", "Vertrieb", 3900m, Color.Empty, true, "Vertrieb", "Marketing"),
                new Employee(1003, "Clara Wolf", "Lager", 3100m, Color.LightGreen, false, "Lager", "Einkauf", "Versand"),
                new Employee(1004, "Dieter Lang", "Verwaltung", 5100m, Color.Empty, false, "Verwaltung", "Personal"),
                new Employee(1005, "Eva Roth", "Versand", 2800m, Color.LightPink, true, "Versand", "Lager"),
            };

            Form form = new Form { Text = "Tallatix custom controls", ClientSize = new Size(900, 520) };
            GridControl grid = new GridControl { Dock = DockStyle.Fill };
            SimpleGridView gridView = new SimpleGridView(grid, "Mitarbeiter");
            view = gridView;
            // Field names must match Employee property names; FieldNameBackColor,
            // FieldNameColumnEditDataSource and FieldNameReadOnly point each cell at the per-row
            // property that supplies its colour, its combo list and its read-only flag.
            gridView.Columns.Add(new SimpleGridColumn { FieldName = "PersonnelNumber", Caption = "Nr.", Visible = true });
            gridView.Columns.Add(new SimpleGridColumn { FieldName = "Name", Caption = "Name", FieldNameBackColor = "Marker", Visible = true });
            gridView.Columns.Add(new SimpleGridColumn { FieldName = "Department", Caption = "Abteilung", FieldNameColumnEditDataSource = "Departments", Visible = true,
                ColumnEdit = new SimpleRepositoryItemCombo { DataSourceFieldName = "Departments" } });
            gridView.Columns.Add(new SimpleGridColumn { FieldName = "Salary", Caption = "Gehalt", FieldNameReadOnly = "Locked", Visible = true });
            gridView.RestrictedAccessibleCellsBackColor = Color.Gainsboro;
            gridView.UseSimpleFilterBuilder = true;
            gridView.CaptionAndCellTextMargin = 6;
            gridView.OptionsView.ShowFooter = true;
            // The preview label reads the focused employee at the moment the panel is created.
            gridView.CreateOverlayPanelPreview += (s, e) => e.OverlayPanel = new Label { BackColor = Color.AliceBlue, Text = "Bemerkung: " + ((Employee)gridView.FocusedObject).Remark };
            // The count is read each time the footer panel is created.
            gridView.CreateOverlayPanelFooter += (s, e) => e.OverlayPanel = new Label { Text = employees.Count + " Mitarbeiter (Entf löscht, Doppelklick meldet)" };
            gridView.DeleteKeyPressed += delegate { Console.WriteLine("delete: " + ((Employee)gridView.FocusedObject).Name); employees.Remove((Employee)gridView.FocusedObject); };
            gridView.RowDoubleClicked += delegate { Console.WriteLine("double click: " + ((Employee)gridView.FocusedObject).Name); };
            grid.MainView = gridView;
            grid.DataSource = employees;
            // BestFitColumns runs after DataSource is set, so the widths are measured against the
            // bound rows.
            gridView.BestFitColumns();

            SimpleLayoutControl layout = new SimpleLayoutControl { Dock = DockStyle.Bottom, Height = 110 };
            TextBox focusedName = new TextBox { ReadOnly = true };
            TextBox filter = new TextBox { ReadOnly = true };
            Button filterButton = new Button { Text = "Filter bearbeiten..." };
            filterButton.Click += delegate { gridView.ShowFilterEditor(gridView.FocusedColumn); };
            layout.Root.AddItem("Mitarbeiter", focusedName);
            layout.Root.AddItem("Filter", filter);
            // The button row hides its caption, so only the button shows.
            layout.Root.AddItem("", filterButton).TextVisible = false;

            SimplePropertyGrid properties = new SimplePropertyGrid { Dock = DockStyle.Fill };
            // Shared by the focus event and the initial call below; with no focused row, the
            // property grid is cleared and the name box emptied.
            EventHandler showFocused = delegate
            {
                Employee e = (Employee)gridView.FocusedObject;
                properties.SelectedObject = e;
                focusedName.Text = e == null ? "" : e.Name;
            };
            gridView.FocusedObjectChanged += showFocused;
            gridView.ColumnFilterChanged += delegate { filter.Text = gridView.ActiveFilterString; };
            // Called once by hand so the panels show the row focused at start, before any
            // FocusedObjectChanged occurs.
            showFocused(null, EventArgs.Empty);

            SplitContainer split = new SplitContainer { Dock = DockStyle.Fill, SplitterDistance = 560 };
            // The grid is added before the bottom-docked layout: docking handles the last-added
            // control first, so the layout takes its strip and the grid fills what remains.
            split.Panel1.Controls.Add(grid);
            split.Panel1.Controls.Add(layout);
            split.Panel2.Controls.Add(properties);
            form.Controls.Add(split);
            return form;
        }

        /// <summary>The example's business object.</summary>
        public sealed class Employee : INotifyPropertyChanged, IDataErrorInfo
        {
            private string _name;
            private string _department;
            private decimal _salary;
            private bool _locked;

            /// <summary>
            /// departments becomes the per-row list for the department combo; Remark adds
            /// personnelNumber modulo 20 to 2000, so 1001 and 1021 get the same remark.
            /// </summary>
            public Employee(int personnelNumber, string name, string department, decimal salary, Color marker, bool locked, params string[] departments)
            {
                // The constructor sets the backing fields directly, so no PropertyChanged is
                // raised during construction.
                PersonnelNumber = personnelNumber;
                _name = name;
                _department = department;
                _salary = salary;
                Marker = marker;
                _locked = locked;
                Departments = new List<string>(departments);
                Remark = "seit " + (2000 + personnelNumber % 20) + " im Haus";
            }

            public event PropertyChangedEventHandler PropertyChanged;

            [DisplayProperty, PropertyOrder(0), IsPropertyReadOnly]
            public int PersonnelNumber { get; set; }

            /// <summary>
            /// Only Name, Department, Salary and Locked raise PropertyChanged; PersonnelNumber,
            /// Marker, Departments and Remark change without notification.
            /// </summary>
            [DisplayProperty, PropertyOrder(1)]
            public string Name { get { return _name; } set { _name = value; Changed("Name"); } }

            [DisplayProperty, PropertyOrder(2)]
            public string Department { get { return _department; } set { _department = value; Changed("Department"); } }

            [DisplayProperty, PropertyOrder(3)]
            public decimal Salary { get { return _salary; } set { _salary = value; Changed("Salary"); } }

            /// <summary>Locks the salary cell.</summary>
            [DisplayProperty, PropertyOrder(4)]
            public bool Locked { get { return _locked; } set { _locked = value; Changed("Locked"); } }

            public Color Marker { get; set; }
            public List<string> Departments { get; private set; }
            public string Remark { get; set; }

            /// <summary>
            /// ErrorMessage and Error both return the Salary check, so a negative salary is the
            /// only row-level error.
            /// </summary>
            public string ErrorMessage
            {
                get { return Error; }
            }

            public string Error
            {
                get { return this["Salary"]; }
            }

            public string this[string columnName]
            {
                // An empty string means no error; any column other than Salary, and any salary of
                // zero or more, gives one. Example: -100 gives the message, and 0 gives an empty
                // string.
                get { return columnName == "Salary" && _salary < 0 ? "Das Gehalt darf nicht negativ sein." : ""; }
            }

            private void Changed(string property)
            {
                // The handler is copied to a local first, so a subscriber removed between the null
                // check and the call cannot cause a null reference.
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs(property));
            }

            /// <summary>
            /// Wherever the object is converted to text, it shows as its name.
            /// </summary>
            public override string ToString()
            {
                return _name;
            }
        }
    }
}
