/*
 * Tests of the application frame. They run the program in this process through TestSupport.Run, or
 * in a child process through Spawn, and search its printed output; other tests build presenters
 * directly in WorkItem containers. A small object tree (Root, then Orders, then Lines) carries
 * focus paths and severities. TestView records every SetFocus call as one string, so the plausi
 * focus search, property replacements and the error check can be compared as text. The last tests
 * cover StateDependency links between a presenter and its work item's State, and values passed
 * between presenters in one work item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Tallatix.ApplicationFrame.CompositeUI;
using Tallatix.ApplicationFrame.Infrastructure;
using Tallatix.ApplicationFrame.Infrastructure.PF;
using Tallatix.ApplicationFrame.Infrastructure.Services;
using Tallatix.BusinessComponents.Core.Objects;
using Tallatix.HelpProvider;
using Valvavel.Core.Presentation.UniversalDataBinding;
using Security.FrameExample;
using Xunit;
using static Security.Tests.TestSupport;

namespace Security.Tests
{
    public class FrameTests
    {
        // `help`: a mapped screen opens its topic; an unknown one warns and opens the default help.
        [Theory]
        [InlineData("Security.FrameExample.ExampleView", "topic 10)", false)]
        [InlineData("No.Such.View", "topic 0)", true)]
        public void HelpOpensTheMappedTopicOrWarnsAndOpensTheDefault(string className, string topic, bool warning)
        {
            string output = Run(0, "help", className);
            // The help path is built from the test binary's base directory plus Help and
            // Tallatix.chm, so it only matches if the program resolves the file the same way. Each
            // topic string ends with ")", so "topic 10)" cannot match a longer number such as
            // "topic 100".
            Assert.Contains("LX:HELP " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help", "Tallatix.chm") + " (command 0, " + topic, output);
            // Equality with the flag is checked, not mere presence. The mapped view must print no
            // warning, and the unknown class must print one that names it.
            Assert.Equal(warning, output.Contains("dialog Warnung: Es wurden keine Eintrage zur Hilfe der Klasse " + className));
        }

        [Fact]
        public void HelpMappingIsParsedFromTheConfiguredFile()
        {
            // Exactly two entries are expected: the defaultHelpfile item and the one mapped view.
            // Adding a mapping to the configured file changes this count.
            Dictionary<string, HelpItem> items = HelpProviderParameters.HelpItemDetails;
            Assert.Equal(2, items.Count);
            Assert.Equal("Tallatix.chm", items["defaultHelpfile"].FilePath);
            Assert.Equal(10, items["Security.FrameExample.ExampleView"].Topic);
        }

        // `session-init`, in a process of its own: the session is a singleton, its fragments folder sits beside the program
        [Fact]
        public void SessionInitLoadsTheFragmentsFolder()
        {
            // The folder must exist before the child process starts, because initialization is
            // expected to find it beside the program. Spawn gives the singleton session a fresh
            // process.
            Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fragments"));
            Assert.Contains("session initialized: True", Spawn(0, null, null, "session-init"));
        }

        [Fact]
        public void PresenterExampleRunsEveryStep()
        {
            string output = Run(0, "presenter");
            // The plausi step must land on Kunden.Address.Zip at list index 1 with Warning
            // severity.
            Assert.Contains("plausi: SetFocus(Current, Kunden.Address.Zip, [1], Warning)", output);
            Assert.Contains("customers.Mandant = 1001", output);
            Assert.Contains("WorkItem.State[Mandant] = 1002", output);
            Assert.Contains("orderWizard.SelectedCustomer = Schmidt", output);
            // Closing must empty the workspace and also take the view out of the work item's
            // items, as the next line checks.
            Assert.Contains("close Anschrift: workspace shows 0 smart part(s)", output);
            Assert.Contains("in work item items False", output);
        }

        [Fact]
        public void TranslatorServiceTranslatesBothWaysAndRefusesOtherTypes()
        {
            var service = new EntityTranslatorService();
            // Translate works only through registered translators. One CustomerTranslator covers
            // both directions, while string has none and throws EntityTranslatorException.
            service.RegisterEntityTranslator(new CustomerTranslator());
            Customer customer = service.Translate<Customer>(new CustomerData("Weber", "50667", "Köln"));
            Assert.Equal("Köln", customer.Address.City);
            Assert.Equal("50667", service.Translate<CustomerData>(customer).Zip);
            Assert.Throws<EntityTranslatorException>(() => service.Translate<string>(customer));
        }

        // Plausi search, replacements, state and the event broker, on presenters built up in a work item

        public class Line : IBusinessObject
        {
            /// <summary>
            /// The plausi search reads these two properties. Lines whose path stays null are passed
            /// over, as the expected focus lists show.
            /// </summary>
            public string FocusPropertyPath { get; set; }
            public RuleSeverity FocusSeverity { get; set; }
        }

        /// <summary>
        /// The IBusinessCollection marker makes the search walk the list and record each element's
        /// position in the index array.
        /// </summary>
        public class BusinessList<T> : List<T>, IBusinessCollection
        {
        }

        public class Order : IBusinessObject
        {
            /// <summary>
            /// Lines is get-only and created with the order, so WithErrors can add to it at once.
            /// </summary>
            public BusinessList<Line> Lines { get; } = new BusinessList<Line>();
            public Order Parent { get; set; }
            public string FocusPropertyPath { get; set; }
            public RuleSeverity FocusSeverity { get; set; }
        }

        public class Root : IBusinessObject
        {
            public BusinessList<Order> Orders { get; } = new BusinessList<Order>();
            public string FocusPropertyPath { get; set; }
            public RuleSeverity FocusSeverity { get; set; }

            /// <summary>Orders[1].Lines[0] and Orders[2].Lines[1] carry errors; each order points back to its parent.</summary>
            public static Root WithErrors()
            {
                var root = new Root();
                for (int i = 0; i < 3; i++)
                {
                    var order = new Order();
                    // The order refers to itself here, which gives the search an object cycle. The
                    // focus test still expects exactly the two marked lines.
                    order.Parent = order;
                    order.Lines.Add(new Line());
                    order.Lines.Add(new Line());
                    root.Orders.Add(order);
                }
                // Only two lines carry a path. Orders[1].Lines[0] is marked Warning.
                // Orders[2].Lines[1] keeps the default severity, which the tests expect to print
                // as Error.
                root.Orders[1].Lines[0].FocusPropertyPath = "Amount";
                root.Orders[1].Lines[0].FocusSeverity = RuleSeverity.Warning;
                root.Orders[2].Lines[1].FocusPropertyPath = "Text";
                return root;
            }
        }

        /// <summary>
        /// IsSetFocusPossible answers true only for a path equal to FocusablePath. The replacement
        /// test sets that field to see which rewritten path the presenter checks.
        /// </summary>
        public class TestView : ISmartPartViewEx
        {
            public readonly List<string> Focus = new List<string>();
            public string FocusablePath;
            public DataBindingComponent DataBindingComponent { get; } = new DataBindingComponent();
            public IPresenterEx Presenter { get; set; }
            public bool IsSetFocusPossible(string bindingName, string propertyPath, int[] indexArray) { return propertyPath == FocusablePath; }
            public bool SetFocus(string bindingName, string propertyPath, int[] indexArray, RuleSeverity? severity)
            {
                // Binding "Current", path "Orders.Lines.Amount", indexes {1,0} and Warning give
                // "Current Orders.Lines.Amount [1,0] Warning".
                Focus.Add(bindingName + " " + propertyPath + " [" + string.Join(",", indexArray) + "] " + severity);
                return true;
            }
        }

        public class PlausiPresenter : Presenter
        {
            /// <summary>
            /// Focus and HasError expose the base class's plausi methods to the tests.
            /// PlausiBasePresenter repeats them, so both bases can be checked the same way.
            /// </summary>
            public void Focus() { SetFocusAccordingPlausi(); }
            public bool HasError() { return HasPlausiErrorInternal(); }

            /// <summary>
            /// The state test shows Year following WorkItem.State["Year"] in both directions.
            /// </summary>
            [StateDependency("Year")]
            public string Year { get; set; }
        }

        public class PlausiBasePresenter : BasePresenter
        {
            public void Focus() { SetFocusAccordingPlausi(); }
            public bool HasError() { return HasPlausiErrorInternal(); }

            /// <summary>
            /// The setter raises FirePropertyChanged for "Zip", the change the SmartPartDependency
            /// on Zip is expected to pass to dependent presenters.
            /// </summary>
            private string _zip;
            [SmartPartDependency("Zip")]
            public string Zip { get { return _zip; } set { _zip = value; FirePropertyChanged("Zip"); } }
        }

        /// <summary>
        /// The root is registered under the binding name "Current". That name is the first word of
        /// every recorded focus and the first segment of every replacement key.
        /// </summary>
        static TestView ViewOn(Root root)
        {
            var view = new TestView();
            view.DataBindingComponent.BindingDictionary.Add("Current", new Binding(root));
            return view;
        }

        [Fact]
        public void PlausiFocusFindsTheFirstErrorDepthFirstWithListIndexesAndClearsIt()
        {
            // Each presenter gets a work item of its own through Items.AddNew, with no id.
            var presenter = new WorkItem().Items.AddNew<PlausiPresenter>(null);
            TestView view = ViewOn(Root.WithErrors());
            presenter.View = view;
            var basePresenter = new WorkItem().Items.AddNew<PlausiBasePresenter>(null);
            TestView baseView = ViewOn(Root.WithErrors());
            basePresenter.View = baseView;

            // Each presenter is focused twice. The first call hits Orders[1].Lines[0]. Reaching
            // Orders[2].Lines[1] on the second call shows the first hit was cleared.
            presenter.Focus();
            presenter.Focus();
            basePresenter.Focus();
            basePresenter.Focus();

            // Indexes run from the outer list inward, so [1,0] means Orders[1].Lines[0].
            var expected = new[] { "Current Orders.Lines.Amount [1,0] Warning", "Current Orders.Lines.Text [2,1] Error" };
            Assert.Equal(expected, view.Focus);
            Assert.Equal(expected, baseView.Focus);
        }

        /// <summary>
        /// A key of binding plus path prefix replaces that many trailing segments with the name.
        /// "Current.Orders" with 1 gives "Auftraege.Lines.Amount". "Current.Orders.Lines" with 2
        /// gives "Zeilen.Amount"; with 1 it gives "Orders.Zeilen.Amount". "Current.Invoices"
        /// matches nothing, so the path stays as it is.
        /// </summary>
        [Theory]
        [InlineData("Current.Orders", 1, "Auftraege", "Auftraege.Lines.Amount")]
        [InlineData("Current.Orders.Lines", 2, "Zeilen", "Zeilen.Amount")]
        [InlineData("Current.Orders.Lines", 1, "Zeilen", "Orders.Zeilen.Amount")]
        [InlineData("Current.Invoices", 1, "Rechnungen", "Orders.Lines.Amount")]
        public void ReplacementsRewriteTheFocusPathAndTheFocusCheck(string key, int segments, string name, string path)
        {
            var presenter = new WorkItem().Items.AddNew<PlausiPresenter>(null);
            var basePresenter = new WorkItem().Items.AddNew<PlausiBasePresenter>(null);
            presenter.PropertyReplacements.Add(key, segments, name);
            basePresenter.PropertyReplacements.Add(key, segments, name);
            TestView view = ViewOn(Root.WithErrors());
            TestView baseView = ViewOn(Root.WithErrors());
            // The views accept focus only on the expected rewritten path. This shows that the
            // focus check uses the replaced path too.
            view.FocusablePath = baseView.FocusablePath = path;
            presenter.View = view;
            basePresenter.View = baseView;

            Assert.True(presenter.HasError());
            Assert.True(basePresenter.HasError());
            presenter.Focus();
            basePresenter.Focus();
            Assert.Equal("Current " + path + " [1,0] Warning", view.Focus[0]);
            Assert.Equal("Current " + path + " [1,0] Warning", baseView.Focus[0]);
        }

        [Fact]
        public void StateDependencyFollowsTheWorkItemStateAndWritesBack()
        {
            var workItem = new WorkItem();
            // The value is in State before the presenter is created, and the presenter must show
            // it once its view is set.
            workItem.State["Year"] = "2015";
            var presenter = workItem.Items.AddNew<PlausiPresenter>(null);
            presenter.View = ViewOn(new Root());
            Assert.Equal("2015", presenter.Year);

            // Changing State alone, with no call on the presenter, must update Year.
            workItem.State["Year"] = "2016";
            Assert.Equal("2016", presenter.Year);

            presenter.Year = "2017";
            // The change notification follows the assignment, and only then is State expected to
            // hold the new value.
            presenter.FirePropertyChanged("Year");
            Assert.Equal("2017", workItem.State["Year"]);
        }

        [Fact]
        public void EventBrokerTopicsCarryStateAndDependenciesBetweenPresenters()
        {
            var workItem = new WorkItem();
            var first = workItem.Items.AddNew<PlausiBasePresenter>("first");
            var second = workItem.Items.AddNew<PlausiBasePresenter>("second");
            // Second depends on first, so values flow from first to second only. Second's Zip
            // change below never reaches first.
            workItem.SmartPartDependencies.AddDependency("second", "first");

            first.ReturnStringValue = "Abschluss";
            Assert.Equal("Abschluss", second.ReturnStringValue);

            first.Zip = "10115";
            Assert.Equal("10115", second.Zip);
            second.Zip = "80331";
            Assert.Equal("10115", first.Zip);

            // Once second is removed from the items it no longer receives values, so it keeps
            // "Abschluss".
            workItem.Items.Remove(second);
            first.ReturnStringValue = "Storno";
            Assert.Equal("Abschluss", second.ReturnStringValue);
        }
    }
}
