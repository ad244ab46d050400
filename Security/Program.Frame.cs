/*
 * Registers commands that exercise the application frame: opening a help topic, initialising a
 * session instance, and a scripted presenter example. Each command runs inside WatchDialogs, which
 * prints and closes modal dialogs unless --show is given. The example builds business objects, a
 * translator from flat service entities, one view class and three presenters, then drives them
 * through save, plausi focus, state, smart-part dependency, help and closing, printing each
 * outcome.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Security.FrameExample;
using Tallatix.ApplicationFrame.CompositeUI;
using Tallatix.ApplicationFrame.CompositeUI.WinForms;
using Tallatix.ApplicationFrame.Infrastructure.Services;
using Tallatix.ApplicationFrame.Modules.HelpProvider.Services;
using Tallatix.ApplicationFrame.Modules.SessionInstanceInit;
using Tallatix.ApplicationFrame.Modules.SessionInstanceInitStd.Services;
using Tallatix.BusinessComponents.Core.Objects;
using Tallatix.PayrollModules.ConfigurationService;

namespace Security
{
    public static partial class Program
    {
        static partial void AddFrameCommands()
        {
            Add("help", "CLASSNAME [--show]  open the help topic of a screen (application frame)", FrameHelp);
            Add("session-init", "[--show]  initialise the session instance from the Fragments folder beside the program", SessionInit);
            Add("presenter", "[--show]  application frame example: presenters, plausi focus, state, smart-part dependency, help, translation, closing", PresenterExample);
        }

        static int FrameHelp(string[] args)
        {
            Need(args, 1, "help CLASSNAME [--show]");
            using (WatchDialogs(args))
            {
                WorkItem workItem = new WorkItem();
                workItem.Services.AddNew(typeof(AppConfigurationService));
                workItem.Services.AddNew(typeof(HelpProviderService));
                // The configuration service is added before the help service, which then opens the
                // topic for the given class name.
                workItem.Services.Get<IHelpProviderService>().CallHelp(args[0]);
            }
            return 0;
        }

        static int SessionInit(string[] args)
        {
            using (WatchDialogs(args))
            {
                WorkItem workItem = new WorkItem();
                workItem.Services.AddNew(typeof(SessionInstanceInitStdService));
                ISessionInstance instance = workItem.Services.Get<ISessionInstanceInitService>().Instance;
                Console.WriteLine("fragments: " + Path.Combine(Application.StartupPath, "Fragments"));
                Console.WriteLine("session initialized: " + instance.Initialized);
                // The exit code is 0 only when the instance reports itself initialised.
                return instance.Initialized ? 0 : 1;
            }
        }

        /// <summary>
        /// The host's part for the application frame: a work item with its services, a window with a
        /// workspace, one view class and presenters derived from Presenter, WizardPresenter and
        /// BasePresenter, each built up by the work item before it gets its view.
        /// </summary>
        static int PresenterExample(string[] args)
        {
            bool show = args.Contains("--show");
            using (WatchDialogs(args))
            {
                WorkItem workItem = new WorkItem();
                workItem.Services.AddNew(typeof(AppConfigurationService));
                workItem.Services.AddNew(typeof(HelpProviderService));
                workItem.Services.AddNew(typeof(WorkspaceLocatorService));
                IEntityTranslatorService translator = (IEntityTranslatorService)workItem.Services.AddNew(typeof(EntityTranslatorService));
                // The customer translator must be registered before any Translate call below, or
                // the service has nothing to map Customer and CustomerData with.
                translator.RegisterEntityTranslator(new CustomerTranslator());

                Form form = new Form { Text = "Tallatix Anwendungsrahmen - Beispiel", ClientSize = new Size(560, 360) };
                DeckWorkspace workspace = new DeckWorkspace { Dock = DockStyle.Fill };
                form.Controls.Add(workspace);
                // The workspace is added under "main" after it is placed on the form.
                workItem.Workspaces.Add(workspace, "main");
                // The dependency names smart parts by the ids given to SmartParts.Add below
                // ("orderWizard", "customers"), so those ids must stay in step with it.
                workItem.SmartPartDependencies.AddDependency("orderWizard", "customers");
                form.Show();

                // Presenter: customers loaded from service entities (translation service -> business)
                ExampleView customersView = workItem.SmartParts.Add(new ExampleView("Kunden"), "customers") as ExampleView;
                CustomerPresenter customers = workItem.Items.AddNew<CustomerPresenter>("customersPresenter");
                // Schmidt's zip "8033" has four digits, so the first save below fails the plausi
                // rule for that customer.
                foreach (CustomerData data in new[] { new CustomerData("Müller", "10115", "Berlin"), new CustomerData("Schmidt", "8033", "München"), new CustomerData("Weber", "50667", "Köln") })
                {
                    Customer customer = translator.Translate<Customer>(data);
                    customers.Index.Customers.Add(customer);
                    Console.WriteLine("translate: " + data + " -> " + customer);
                }
                customers.View = customersView;
                workspace.Show(customersView);

                // WizardPresenter with two pages
                ExampleView wizardView = workItem.SmartParts.Add(new ExampleView("Auftrag"), "orderWizard") as ExampleView;
                OrderWizardPresenter wizard = workItem.Items.AddNew<OrderWizardPresenter>("orderWizardPresenter");
                wizard.View = wizardView;
                workspace.Show(wizardView);

                // BasePresenter, shown in the workspace as a smart part of its own
                AddressPresenter address = workItem.Items.AddNew<AddressPresenter>("address");
                address.View = new ExampleView("Anschrift");
                workspace.Show(address);
                // Pending window messages are handled here, before the scripted actions run
                // against the shown views.
                Application.DoEvents();

                // The first save stops at the four-digit zip of the customer at index 1 and
                // records a focus request. After the zip is corrected to "80331", the second save
                // passes and fills Saved.
                customersView.DataBindingComponent.RunAction("SaveAction");
                Console.WriteLine("plausi: " + customersView.LastFocus);
                customers.Index.Customers[1].Address.Zip = "80331";
                customersView.DataBindingComponent.RunAction("SaveAction");
                foreach (CustomerData data in customers.Saved)
                    Console.WriteLine("save, translate: -> " + data);

                // Writing the work item's state is expected to reach the presenter's Mandant
                // through its StateDependency, and setting Mandant is expected to reach the state;
                // both directions are printed.
                workItem.State["Mandant"] = "1001";
                Console.WriteLine("state: WorkItem.State[Mandant] = 1001 -> customers.Mandant = " + customers.Mandant);
                customers.Mandant = "1002";
                Console.WriteLine("state: customers.Mandant = 1002 -> WorkItem.State[Mandant] = " + workItem.State["Mandant"]);

                // Setting SelectedCustomer on the customer presenter is printed next to the wizard
                // presenter's property of the same name, which is linked by the dependency above.
                customers.SelectedCustomer = "Schmidt";
                Console.WriteLine("smart-part dependency: customers.SelectedCustomer = Schmidt -> orderWizard.SelectedCustomer = " + wizard.SelectedCustomer);

                Console.WriteLine("help, customers:");
                customersView.DataBindingComponent.RunAction("HelpAction");
                Console.WriteLine("help, wizard (active page " + ((ExampleView)wizardView.WizardWorkspace.ActiveSmartPart).Title + "):");
                wizardView.DataBindingComponent.RunAction("HelpAction");
                Console.WriteLine("help, address:");
                address.View.DataBindingComponent.RunAction("HelpAction");

                // With --show the form runs its message loop until the user closes it, and the
                // scripted closing below is skipped.
                if (show)
                {
                    workspace.Activate(customersView);
                    Application.Run(form);
                    return 0;
                }
                // Each view's cancel action closes it; the printed count shows how many smart
                // parts the workspace still holds.
                foreach (ExampleView view in new[] { customersView, wizardView, (ExampleView)address.View })
                {
                    view.DataBindingComponent.RunAction("CancelAction");
                    Console.WriteLine("close " + view.Title + ": workspace shows " + workspace.SmartParts.Count + " smart part(s)");
                }
                customers.Dispose();
                // Prints whether the disposed presenter is still among the work item's items.
                Console.WriteLine("customers presenter disposed: in work item items " + workItem.Items.Any(i => i.Value == customers));
                form.Close();
            }
            return 0;
        }

        /// <summary>
        /// Without --show, every dialog a job opens (message boxes, error dialogs) is printed and closed,
        /// so the job runs unattended; with --show it waits for the user.
        /// </summary>
        static IDisposable WatchDialogs(string[] args)
        {
            // Returning null is allowed, since a using block skips Dispose on null.
            if (args.Contains("--show"))
                return null;
            // A Windows Forms timer ticks on the UI thread whenever a message loop runs, including
            // the loop of a modal dialog, so it can close dialogs the job is waiting on. Disposing
            // the returned timer stops it.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // The open-forms list is copied with ToArray before forms are closed, because
                // closing changes that collection.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                {
                    // Mono's message box keeps its text in this field
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    // If the field does not exist, only the dialog's title is printed; line breaks
                    // are flattened so each dialog takes one output line.
                    Console.WriteLine("dialog " + form.Text + ": " + (text != null ? (string)text.GetValue(form) : "").Replace("\r", "").Replace("\n", " "));
                    form.Close();
                }
            };
            timer.Start();
            return timer;
        }
    }
}

namespace Security.FrameExample
{
    using System.Collections.Generic;
    using Tallatix.ApplicationFrame.CompositeUI.SmartParts;
    using Tallatix.ApplicationFrame.Infrastructure;
    using Tallatix.ApplicationFrame.Infrastructure.EntityTranslators;
    using Tallatix.ApplicationFrame.Infrastructure.PF;
    using Valvavel.Core.Presentation.UniversalDataBinding;

    /// <summary>Business objects of the example: an index of customers with addresses.</summary>
    public class Address : IBusinessObject
    {
        public string Zip { get; set; }
        public string City { get; set; }
        public string FocusPropertyPath { get; set; }
        public RuleSeverity FocusSeverity { get; set; }

        /// <summary>Plausi rule: a zip code has five digits.</summary>
        public void Validate()
        {
            // A zip counts as valid only when it is non-null, exactly five characters long and all
            // digits. "8033" fails on length, while "80331" passes.
            bool valid = Zip != null && Zip.Length == 5 && Zip.All(char.IsDigit);
            // An empty path means no finding; "Zip" points the plausi focus at the failing
            // property. The severity is always Warning.
            FocusPropertyPath = valid ? "" : "Zip";
            FocusSeverity = RuleSeverity.Warning;
        }
    }

    public class Customer : IBusinessObject
    {
        public string Name { get; set; }
        public Address Address { get; set; }
        public string FocusPropertyPath { get; set; }
        /// <summary>
        /// The severity is fixed at Error and cannot be set.
        /// </summary>
        public RuleSeverity FocusSeverity { get { return RuleSeverity.Error; } }
        /// <summary>
        /// Assumes Address is set, as it is by the translator below.
        /// </summary>
        public override string ToString() { return "Customer " + Name + ", " + Address.Zip + " " + Address.City; }
    }

    public class CustomerList : List<Customer>, IBusinessCollection
    {
    }

    public class CustomerIndex : IBusinessObject
    {
        private readonly CustomerList _customers = new CustomerList();
        public CustomerList Customers { get { return _customers; } }
        public string FocusPropertyPath { get; set; }
        public RuleSeverity FocusSeverity { get { return RuleSeverity.Error; } }
    }

    /// <summary>Service entity of the example (flat).</summary>
    public class CustomerData
    {
        public CustomerData(string name, string zip, string city) { Name = name; Zip = zip; City = city; }
        public string Name { get; private set; }
        public string Zip { get; private set; }
        public string City { get; private set; }
        public override string ToString() { return "CustomerData {" + Name + ", " + Zip + ", " + City + "}"; }
    }

    public class CustomerTranslator : EntityMapperTranslator<Customer, CustomerData>
    {
        protected override CustomerData BusinessToService(IEntityTranslatorService service, Customer value)
        {
            // Flattens the nested address back into the service entity when saving.
            return new CustomerData(value.Name, value.Address.Zip, value.Address.City);
        }

        protected override Customer ServiceToBusiness(IEntityTranslatorService service, CustomerData value)
        {
            // Builds the nested Address from the flat zip and city, so every translated customer
            // has a non-null address.
            return new Customer { Name = value.Name, Address = new Address { Zip = value.Zip, City = value.City } };
        }
    }

    /// <summary>
    /// The one view of the example: a title, a list, a status line, Hilfe/Schließen buttons that run the
    /// presenter's actions, and a page area that is the wizard workspace when the view is a wizard.
    /// </summary>
    public class ExampleView : UserControl, ISmartPartViewEx, IBaseWizardView
    {
        private readonly DataBindingComponent _dataBindingComponent = new DataBindingComponent();
        private readonly ListBox _list = new ListBox { Dock = DockStyle.Fill };
        private readonly Label _status = new Label { Dock = DockStyle.Bottom, Height = 24 };
        /// <summary>
        /// The page area starts hidden and becomes visible only once a control is added to it, so
        /// only wizard views show it.
        /// </summary>
        private readonly DeckWorkspace _pages = new DeckWorkspace { Dock = DockStyle.Bottom, Height = 110, Visible = false, BorderStyle = BorderStyle.FixedSingle };
        private string _focusPath;

        public ExampleView(string title)
        {
            Title = title;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34 };
            Button help = new Button { Text = "Hilfe" };
            help.Click += delegate { _dataBindingComponent.RunAction("HelpAction"); };
            Button close = new Button { Text = "Schließen" };
            close.Click += delegate { _dataBindingComponent.RunAction("CancelAction"); };
            buttons.Controls.AddRange(new Control[] { help, close });
            _pages.ControlAdded += delegate { _pages.Visible = true; };
            // The Fill list is added first so that it takes the space left after the docked
            // controls. Among the bottom-docked ones, controls added later sit lower, so the order
            // from the bottom up is buttons, status line, page area.
            Controls.Add(_list);
            Controls.Add(_pages);
            Controls.Add(_status);
            Controls.Add(buttons);
            Controls.Add(new Label { Dock = DockStyle.Top, Height = 24, Text = title, Font = new Font(Font, FontStyle.Bold) });
        }

        public string Title { get; private set; }

        /// <summary>The last SetFocus call, as text.</summary>
        public string LastFocus { get; private set; }

        /// <summary>Shows the items; focusPath is the property path of an item the view can focus.</summary>
        public void ShowList(IEnumerable items, string focusPath)
        {
            _list.Items.Clear();
            foreach (object item in items)
                _list.Items.Add(item);
            // Only this one property path can be focused, so it must match the path the
            // presenter's plausi focus asks for.
            _focusPath = focusPath;
        }

        public DataBindingComponent DataBindingComponent { get { return _dataBindingComponent; } }

        public IPresenterEx Presenter { get; set; }

        public IWorkspace WizardWorkspace { get { return _pages; } }

        public bool IsSetFocusPossible(string bindingName, string propertyPath, int[] indexArray)
        {
            // The path must match exactly, exactly one index must be given, and that index must
            // lie within the list. For example, "Kunden.Address.Zip" with index 1 passes for a
            // three-item list.
            return propertyPath == _focusPath && indexArray != null && indexArray.Length == 1 && indexArray[0] < _list.Items.Count;
        }

        public bool SetFocus(string bindingName, string propertyPath, int[] indexArray, RuleSeverity? severity)
        {
            // The request is recorded before the check, so LastFocus also shows calls that are
            // refused; a null index array is printed as [].
            LastFocus = "SetFocus(" + bindingName + ", " + propertyPath + ", [" + string.Join(", ", indexArray ?? new int[0]) + "], " + severity + ")";
            if (!IsSetFocusPossible(bindingName, propertyPath, indexArray))
                return false;
            _list.SelectedIndex = indexArray[0];
            _list.Focus();
            _status.Text = "Bitte prüfen: " + propertyPath + " (" + severity + ")";
            // Error severity colours the status line light coral; any other severity colours it
            // light yellow.
            _status.BackColor = severity == RuleSeverity.Error ? Color.LightCoral : Color.LightYellow;
            return true;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The presenter is told the view is ready only when the binding component has one; a
            // view without one just loads.
            if (_dataBindingComponent.Presenter != null)
                _dataBindingComponent.Presenter.OnViewReady();
        }
    }

    /// <summary>Presenter of the customer list: plausi focus, a state value, a smart-part dependency, translation on save.</summary>
    public class CustomerPresenter : Presenter
    {
        private readonly CustomerIndex _index = new CustomerIndex();
        private string _mandant;
        private string _selectedCustomer;

        public CustomerIndex Index { get { return _index; } }

        /// <summary>The view shows the customers as "Kunden": plausi paths below Current.Customers are focused there.</summary>
        [PropertyReplacement("Current.Customers", 1)]
        public CustomerList Kunden { get { return _index.Customers; } }

        [StateDependency("Mandant")]
        public string Mandant
        {
            get { return _mandant; }
            set { _mandant = value; FirePropertyChanged("Mandant"); }
        }

        [SmartPartDependency("SelectedCustomer")]
        public string SelectedCustomer
        {
            get { return _selectedCustomer; }
            set { _selectedCustomer = value; FirePropertyChanged("SelectedCustomer"); }
        }

        [ServiceDependency]
        public IEntityTranslatorService Translator { get; set; }

        /// <summary>The service entities of the last save.</summary>
        public List<CustomerData> Saved { get; private set; }

        protected override void InitBindings()
        {
            // The binding name "Current" is the one the plausi calls in Save use, and ShowList's
            // path is the replaced form of Current.Customers.
            View.DataBindingComponent.BindingDictionary["Current"] = new Binding(_index);
            ((ExampleView)View).ShowList(Kunden, "Kunden.Address.Zip");
        }

        [BindingAction("SaveAction")]
        public void Save()
        {
            // Validate sets each address's focus path first, so the plausi check below sees the
            // current findings.
            foreach (Customer customer in _index.Customers)
                customer.Address.Validate();
            if (HasPlausiErrorInternal("Current", "*"))
            {
                // On a finding, focus is requested and Saved keeps its earlier value, so it is
                // null until a save passes.
                SetFocusAccordingPlausi("Current", "*");
                return;
            }
            // Translator is the injected service; this needs the customer translator registered
            // with it.
            Saved = _index.Customers.Select(c => Translator.Translate<CustomerData>(c)).ToList();
        }

        [BindingAction("CancelAction")]
        public void Cancel()
        {
            CloseView();
        }
    }

    /// <summary>Wizard presenter: two pages, follows the customer list's selected customer.</summary>
    public class OrderWizardPresenter : WizardPresenter
    {
        private string _selectedCustomer;

        [SmartPartDependency("SelectedCustomer")]
        public string SelectedCustomer
        {
            get { return _selectedCustomer; }
            set { _selectedCustomer = value; FirePropertyChanged("SelectedCustomer"); }
        }

        protected override void InitBindings()
        {
            // Both pages go into the view's page area, which makes that area visible.
            WizardView.WizardWorkspace.Show(new ExampleView("Seite 1: Kunde"));
            WizardView.WizardWorkspace.Show(new ExampleView("Seite 2: Positionen"));
        }

        [BindingAction("CancelAction")]
        public void Cancel()
        {
            CloseView();
        }
    }

    /// <summary>A BasePresenter shown in the workspace as a smart part itself.</summary>
    public class AddressPresenter : BasePresenter
    {
        [BindingAction("CancelAction")]
        public void Cancel()
        {
            CloseView();
        }
    }
}
