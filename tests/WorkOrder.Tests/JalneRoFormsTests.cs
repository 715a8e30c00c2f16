/*
 * Tests the app's two picker pages by running them under a headless Xamarin.Forms host and reading
 * their rows back from the list or table cells. Each test follows the same path: load a PickerApp,
 * build and push the page on the UI thread, and wait with Headless.Until for rows that arrive
 * through bindings. Then it types into the SearchBar header or selects rows, and checks what
 * reaches the callback. A last test checks that PageService animates only when asked to, and that
 * it swaps a drawer's detail page. The class is in the "Forms" xUnit collection, so it never runs
 * in parallel with ServerTests.
 */
using System.Linq;
using jalneRo;
using jalneRo.Forms;
using jalneRo.Model;
using jalneRo.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace WorkOrder.Tests
{
    // The two picker pages about 25 of the app's choices open: rows come through their view-models'
    // bindings, search text filters them, and a choice reaches the caller's callback.
    [Collection("Forms")]
    public class JalneRoFormsTests
    {
        /// <summary>
        /// A minimal application that gives the pages one resource, the backgroundColor key, and a
        /// PageService. The tests read the PageService through IServices. AppService stays null
        /// because no test here uses it.
        /// </summary>
        class PickerApp : Application, IServices
        {
            public PickerApp() => Resources = new ResourceDictionary { ["backgroundColor"] = Color.White };
            public IAppServices AppService => null;
            public IPageService PageService { get; } = new Pages();
            class Pages : PageService { }
        }

        /// <summary>
        /// Builds three rows with IDs "1" to "3" in the order Pump, Boiler, Lift. The pages show
        /// them sorted by text, so the expected order is Boiler, Lift, Pump.
        /// </summary>
        static BindList<SelectionModel> Rows() => new BindList<SelectionModel>(new[] { "Pump", "Boiler", "Lift" }
            .Select((t, i) => new SelectionModel { ID = (i + 1).ToString(), Text = t }));

        /// <summary>
        /// Reads the first Label of each cell's StackLayout. A cell with another layout yields
        /// null, so the arrays compared in the asserts would not match.
        /// </summary>
        static string[] Texts(ListView list) => list.TemplatedItems.OfType<ViewCell>()
            .Select(c => ((c.View as StackLayout)?.Children[0] as Label)?.Text).ToArray();

        [Fact]
        public void SearchPageListsFiltersAndCallsBackWithTheChosenRow()
        {
            var app = Headless.Load(() => new PickerApp());
            SelectionModel chosen = null;
            var page = Headless.RunOnUi(() =>
            {
                // The data delegate calls load at once with the rows, yet they still reach the
                // ListView through the view-model's bindings. That is why the test waits for them
                // below.
                var p = new SearchPage().SetTitle("Choose Building")
                    .SetData((reload, load) => load(Rows())).SetCallback(m => chosen = m);
                app.MainPage = new NavigationPage(new ContentPage());
                app.MainPage.Navigation.PushAsync(p);
                return p;
            });
            var list = Headless.RunOnUi(() => page.FindByName<ListView>("SearchList"));
            // Polls for up to 5000 ms until all three cells exist.
            Assert.True(Headless.Until(() => Texts(list).Length == 3, 5000));
            Assert.Equal(new[] { "Boiler", "Lift", "Pump" }, Headless.RunOnUi(() => Texts(list)));

            // The filter ignores case: "li" matches "Lift" but not "Boiler", which only contains
            // "il".
            Headless.RunOnUi(() => ((SearchBar)list.Header).Text = "li");
            Assert.Equal(new[] { "Lift" }, Headless.RunOnUi(() => Texts(list)));

            // With one row left after filtering, selecting it should pop the page and pass that
            // row to the callback.
            Headless.RunOnUi(() => list.SelectedItem = list.ItemsSource.Cast<SelectionModel>().Single());
            Assert.True(Headless.Until(() => Headless.CurrentPage != page, 5000));
            Assert.Equal("Lift", chosen?.Text);
            // The callback gets the row marked as selected, not just the row itself.
            Assert.True(chosen.IsSelected);
        }

        [Fact]
        public void OnPlatformRunsTheActionOfThisPlatform()
        {
            Headless.Load(() => new PickerApp());
            var ran = "";
            // The headless host runs as Android, so only the second action runs.
            jalneRo.Extensions.OnPlatform(() => ran = "iOS", () => ran = "Android");
            Assert.Equal("Android", ran);
        }

        [Fact]
        public void SelectionPageFiltersAndHandsBackTheTickedRowsOnDone()
        {
            var app = Headless.Load(() => new PickerApp());
            BindList<SelectionModel> done = null;
            var page = Headless.RunOnUi(() =>
            {
                // With true, the page's content is a ListView that keeps several ticks. The page
                // below builds a TableView instead.
                var p = new SelectionPage(true);
                p.SetData("Choose Status", r => done = r, Rows());
                app.MainPage = new NavigationPage(new ContentPage());
                app.MainPage.Navigation.PushAsync(p);
                return p;
            });
            var list = (ListView)page.Content;
            // The rows are passed to SetData directly, so the cells can be read without waiting.
            Assert.Equal(new[] { "Boiler", "Lift", "Pump" }, Headless.RunOnUi(() => Texts(list)));

            Headless.RunOnUi(() =>
            {
                ((SearchBar)list.Header).Text = "p";
                var rows = list.ItemsSource.Cast<SelectionModel>().ToList();
                Assert.Equal(new[] { "Pump" }, rows.Select(r => r.Text));
                // Pump is ticked while the filter is on. Clearing the filter must not lose that
                // tick.
                list.SelectedItem = rows[0];
                ((SearchBar)list.Header).Text = "";
                list.SelectedItem = list.ItemsSource.Cast<SelectionModel>().First(r => r.Text == "Boiler");
                // Done is found by its toolbar text. Running its command hands back the ticked
                // rows and closes the page.
                page.ToolbarItems.Single(t => t.Text == "Done").Command.Execute(null);
                return 0;
            });
            Assert.True(Headless.Until(() => done != null, 5000));
            // The rows come back in the order they were ticked, Pump and then Boiler, not in the
            // list's sorted order.
            Assert.Equal(new[] { "Pump", "Boiler" }, done.Select(r => r.Text));
            Assert.True(Headless.Until(() => Headless.CurrentPage != page, 5000));
        }

        [Fact]
        public void SelectionTableShowsRowsLoadedLaterAndHandsBackEachTickOnceAfterAReload()
        {
            var app = Headless.Load(() => new PickerApp());
            BindList<SelectionModel> done = null;
            System.Action<BindList<SelectionModel>> load = null;
            var page = Headless.RunOnUi(() =>
            {
                var p = new SelectionPage();
                // The loader only keeps the result callback, so the rows arrive after the page is
                // already showing.
                p.SetData("Choose Status", r => done = r, (reload, result) => load = result);    // the rows come later
                app.MainPage = new NavigationPage(new ContentPage());
                app.MainPage.Navigation.PushAsync(p);
                return p;
            });
            // Each call builds fresh row objects with Pump ticked. The second load therefore
            // brings different instances of the same rows.
            BindList<SelectionModel> Ticked() { var rows = Rows(); rows[0].IsSelected = true; return rows; }
            ViewCell[] Cells() => ((TableView)page.Content).Root.SelectMany(s => s).OfType<ViewCell>().ToArray();
            load(Ticked());
            load(Ticked());     // loaded again, with Pump still ticked
            // The table must end up with three rows, not six, after the two loads.
            Assert.True(Headless.Until(() => Cells().Select(c => ((SelectionModel)c.BindingContext).Text).SequenceEqual(new[] { "Boiler", "Lift", "Pump" }), 5000));

            Headless.RunOnUi(() =>
            {
                var table = (TableView)page.Content;
                ((ITableViewController)table).Model.RowSelected(Cells().First(c => ((SelectionModel)c.BindingContext).Text == "Lift"));
                page.ToolbarItems.Single(t => t.Text == "Done").Command.Execute(null);
                return 0;
            });
            Assert.True(Headless.Until(() => done != null, 5000));
            // Pump appears once even though it was loaded ticked twice, followed by the newly
            // ticked Lift.
            Assert.Equal(new[] { "Pump", "Lift" }, done.Select(r => r.Text));
        }

        [Fact]
        public void PageServiceAnimatesOnlyWhenAskedAndSwapsTheDrawersDetail()
        {
            var app = Headless.Load(() => new PickerApp());
            var pages = app.PageService;
            var animated = new System.Collections.Generic.List<bool>();
            // Records the Animated flag of every push and pop request that the NavigationPage
            // receives from PageService.
            Headless.RunOnUi(async () =>
            {
                var nav = new NavigationPage(new ContentPage());
                var c = (INavigationPageController)nav;
                c.PushRequested += (s, e) => animated.Add(e.Animated);
                c.PopRequested += (s, e) => animated.Add(e.Animated);
                c.PopToRootRequested += (s, e) => animated.Add(e.Animated);
                app.MainPage = nav;
                await pages.PushAsync(new ContentPage());
                await pages.PushAsync(new ContentPage(), true);
                await pages.PopAsync();
                await pages.PopToRootAsync();
            });
            // Only the push that passed true is animated. Plain pushes, pops and pop-to-root
            // default to no animation.
            Assert.Equal(new[] { false, true, false, false }, animated);

            var drawer = Headless.RunOnUi(() =>
            {
                var d = new MasterDetailPage { Master = new ContentPage { Title = "Menu" }, Detail = new ContentPage(), IsPresented = true };
                app.MainPage = d;
                return d;
            });
            var next = new ContentPage();
            // ChangeDrawerDetail wraps the page in a NavigationPage as the new Detail and closes
            // the open drawer.
            Headless.RunOnUi(() => { pages.ChangeDrawerDetail(next); return 0; });
            Assert.Same(next, Headless.RunOnUi(() => ((NavigationPage)drawer.Detail).CurrentPage));
            Assert.False(drawer.IsPresented);
        }
    }
}
