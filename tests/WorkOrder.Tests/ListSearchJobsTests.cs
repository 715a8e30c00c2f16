using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using jalneRo.Forms;
using jalneRo.Model;
using WorkOrder.Model;
using WorkOrder.ViewModel;
using WorkOrder.Views.Home;
using WorkOrder.Views.SearchWorkOrder;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

using static WorkOrder.Tests.AppHarness;

namespace WorkOrder.Tests
{
    // Issue 11: the home list (paging, pull to refresh), the Reset bar, and the searches of the search hub, driven
    // through the pages as the phone does (AppHarness) and checked against what the server stand-in holds.
    [Collection("Forms")]
    public class ListSearchJobsTests : IDisposable
    {
        public void Dispose() => AppHarness.Stop();

        static readonly HttpClient Http = new HttpClient();
        WOHomePage home;

        static void Tool(string text) => Ui(() => ((IMenuItemController)Headless.CurrentPage.ToolbarItems.First(t => t.Text == text)).Activate());
        static IEnumerable<Element> All(Element e) => new[] { e }.Concat((e is TableView t ? t.Root.SelectMany(s => s).OfType<ViewCell>().Select(c => (Element)c.View)
            : ((IElementController)e).LogicalChildren).SelectMany(All));
        static T Find<T>(Func<T, bool> match = null) where T : Element => All(Headless.CurrentPage).OfType<T>().First(match ?? (_ => true));
        static void Shows<T>() { Assert.True(Headless.Until(() => Headless.CurrentPage is T, 20000), $"on {Headless.RunOnUi(() => Headless.CurrentPage)?.GetType().Name}, not on {typeof(T).Name}"); Headless.WaitIdle(); }

        /// <summary>A call to the server as that user (setup, and what the server holds).</summary>
        internal static string Call(string user, string password, string path, Dictionary<string, string> form = null)
        {
            var site = AppHarness.ServerUrl.TrimEnd('/') + "/north/";
            var login = Http.PostAsync(site + "oauth2/usercredential", new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = user, ["password"] = password })).Result;
            var req = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, site + "api/" + path) { Content = form == null ? null : new FormUrlEncodedContent(form) };
            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", JsonNode.Parse(login.Content.ReadAsStringAsync().Result)["access_token"].ToString());
            return Http.Send(req).Content.ReadAsStringAsync().Result;
        }
        /// <summary>The orders the server lists for the user (status descending, as the app asks for every role but the worker), each as the order object.</summary>
        static JsonObject[] Orders(string user, string password) =>
            JsonNode.Parse(Call(user, password, "getworkorderlist?order_field=status_id&limit=500&page=1&order_type=desc")).AsArray().Select(e => (JsonObject)((JsonObject)e).First().Value).ToArray();
        static string[] Ids(IEnumerable<JsonObject> orders) => orders.Select(o => o["workorder_id"].ToString()).ToArray();
        static string F(JsonObject o, string key) => o[key]?.ToString() ?? "";
        /// <summary>Saves an advanced search as the user's default query on the server (setup for saved queries).</summary>
        static void SaveQuery(string user, string password, string name, string building) =>
            Call(user, password, "getworkordersearchworkorderadvance", new Dictionary<string, string> { ["page"] = "1", ["limit"] = "25", ["building_id"] = building, ["is_default_setting"] = "1", ["query_name"] = name });

        void SignIn(string user, string password, bool start = true)
        {
            if (start) AppHarness.Start();
            Assert.True(Headless.Until(() => All(Headless.CurrentPage).OfType<ListView>().Any(l => l.ItemsSource?.Cast<object>().Any() == true), 20000), "no sites");
            home = (WOHomePage)AppHarness.SignIn("North Campus", user, password);
            Headless.WaitIdle();
        }
        string[] Shown() => home.VM.WorkOrders.Where(w => w.ItemType == ItemType.WO).Select(w => w.ID).ToArray();
        /// <summary>Waits until the home list shows these orders (in this order when ordered) and returns its rows.</summary>
        List<Model.WorkOrder> ShowsOrders(IEnumerable<string> expected, bool ordered = false)
        {
            Func<IEnumerable<string>, string[]> norm = ids => ordered ? ids.ToArray() : ids.OrderBy(i => i).ToArray();
            var exp = norm(expected);
            Headless.Until(() => Headless.CurrentPage == home && norm(Shown()).SequenceEqual(exp), 20000);
            Headless.WaitIdle();
            Assert.Same(home, Headless.RunOnUi(() => Headless.CurrentPage));
            Assert.Equal(exp, norm(Headless.RunOnUi(Shown)));
            return Headless.RunOnUi(() => home.VM.WorkOrders.ToList());
        }

        WOSearchNewVM Hub()
        {
            Tool("Search");
            Shows<WOSearchNewPage>();
            return (WOSearchNewVM)Headless.RunOnUi(() => Headless.CurrentPage.BindingContext);
        }
        static SearchWoMenu Menu(WOSearchNewVM hub, Func<SearchWoMenu, bool> match) => hub.Menus.SelectMany(s => s).First(match);
        static void Select(object row) => Ui(() => Find<ListView>().SelectedItem = row);
        internal static void Keyword(WOSearchNewVM hub, string keyword, bool withinFilters)
        {
            var row = Headless.RunOnUi(() => Menu(hub, m => m.Type == 2));
            Ui(() => { row.Param = keyword; row.UseCurrentFilters = withinFilters; row.ItemCommand.Execute(row); });   // the Go label
        }
        /// <summary>Taps a row of the filter page in view by its title.</summary>
        static void FilterRow(string title) => Select(Headless.RunOnUi(() => ((WOSearchFilterVM)Headless.CurrentPage.BindingContext).ViewingParams.First(r => r.Title == title)));
        static ViewingModel FilterValue(int id) => ((WOSearchFilterVM)Headless.CurrentPage.BindingContext).ViewingParams.First(r => r.ID == id);
        /// <summary>On a picker page (SelectionPage: ticks then Done; SearchPage: one tap) picks the choices by text.</summary>
        static void Pick(params string[] texts)
        {
            Assert.True(Headless.Until(() => Headless.CurrentPage is SelectionPage || Headless.CurrentPage is SearchPage, 20000), "no picker");
            var page = Headless.RunOnUi(() => Headless.CurrentPage);
            IEnumerable<SelectionModel> Items() => page is SelectionPage s ? s.VM.DataSource : ((SearchPage)page).VM.Selections;
            foreach (var text in texts)
            {
                Assert.True(Headless.Until(() => Items().Any(i => i.Text == text), 20000), "no choice " + text);
                Ui(() =>
                {
                    if (page is SelectionPage)
                    {
                        var table = Find<TableView>();
                        ((ITableViewController)table).Model.RowSelected(table.Root.SelectMany(r => r).First(c => ((SelectionModel)c.BindingContext).Text == text));
                    }
                    else Find<ListView>().SelectedItem = Items().First(i => i.Text == text);
                });
                Headless.WaitIdle();
            }
            if (page is SelectionPage) Tool("Done");
            Headless.WaitIdle();
        }

        [Fact] // J10: first page in the order asked, the load row brings the next page (none: the end row stays under the list) and then the end row;
               // pull to refresh reloads; a next page that failed comes with the next scroll
        public void HomeListPagesToTheEndThenShowsTheEndRowAndPullToRefreshReloads()
        {
            AppHarness.Start();
            for (int i = 0; i < 19; i++) Call("supervisor", "super123", "saveworkorder", new Dictionary<string, string> { ["description"] = "Extra " + i, ["building_id"] = "1" });
            SignIn("supervisor", "super123", false);
            var all = Ids(Orders("supervisor", "super123"));      // 25: one full page, the next one empty
            var rows = ShowsOrders(all, true);
            Assert.Equal(ItemType.Reload, rows.Last().ItemType);

            var list = Headless.RunOnUi(() => Find<ListView>());
            Ui(() => list.SendCellAppearing(list.TemplatedItems[25]));     // the load row scrolls into view
            Headless.WaitIdle();
            rows = ShowsOrders(all, true);
            Assert.Same(home.Resources["endTemplate"], Headless.RunOnUi(() => ((DataTemplateSelector)list.ItemTemplate).SelectTemplate(rows.Last(), list)));

            for (int i = 0; i < 3; i++) Call("supervisor", "super123", "saveworkorder", new Dictionary<string, string> { ["description"] = "After refresh " + i, ["building_id"] = "1" });
            Ui(() => list.BeginRefresh());
            all = Ids(Orders("supervisor", "super123"));
            ShowsOrders(all.Take(25), true);

            Environment.SetEnvironmentVariable("WORKORDER_SERVER", AppHarness.ServerUrl.TrimEnd('/') + "/unreachable");   // the network is gone
            try
            {
                Ui(() => list.SendCellAppearing(list.TemplatedItems[25]));
                Assert.Equal("Offline", AppHarness.Answer("OK").Title);
            }
            finally { Environment.SetEnvironmentVariable("WORKORDER_SERVER", AppHarness.ServerUrl); }
            Ui(() => list.SendCellAppearing(list.TemplatedItems[25]));     // and back: the load row scrolls into view again
            ShowsOrders(all, true);
        }

        [Fact] // J11: the Reset bar clears the active query and reloads the plain list
        public void ResetBarClearsTheQueryAndReloadsTheList()
        {
            SignIn("supervisor", "super123");
            var all = Ids(Orders("supervisor", "super123"));
            Keyword(Hub(), "Boiler", false);
            ShowsOrders(new[] { "103" });
            Assert.True(Headless.RunOnUi(() => home.VM.ShowReset));

            var reset = Headless.RunOnUi(() => Find<jalneRo.Controls.FlatButton>(b => b.Title == "Reset"));
            Ui(() => reset.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(reset));
            ShowsOrders(all);
            Assert.False(Headless.RunOnUi(() => home.VM.ShowReset));
        }

        [Fact] // J12a: keyword within the current filters gives the server's matches; the hub shows the keyword again in its row
        public void KeywordSearchShowsTheServersMatches()
        {
            SignIn("supervisor", "super123");
            var expected = Orders("supervisor", "super123").Where(o => new[] { "workorder_id", "workorder_description", "building_name", "location_name" }.Any(k => F(o, k).Contains("lab", StringComparison.OrdinalIgnoreCase)));
            Keyword(Hub(), "lab", true);
            ShowsOrders(Ids(expected));
            Assert.NotEmpty(Ids(expected));

            var hub = Hub();
            Assert.True(Headless.Until(() => hub.Menus.SelectMany(s => s).First(m => m.Type == 2).Param == "lab", 5000), "the keyword row does not show the keyword");
        }

        [Fact] // J12b: filter by status and worker, date range set as the default view
        public void FilterByParametersShowsTheServersMatches()
        {
            SignIn("admin", "admin123");
            var expected = Orders("admin", "admin123").Where(o => F(o, "workorder_status") == "4" && o["workers"] is JsonArray w && w.Any(x => F((JsonObject)x, "workorder_worker_worker_id") == "1"));
            var hub = Hub();
            Select(Menu(hub, m => m.RowTitle == "Filter parameters"));
            Shows<WOSearchFilterPage>();
            FilterRow("Status"); Pick("Assigned");
            FilterRow("Worker"); Pick("Worker, Wendy");
            FilterRow("Date Range"); Pick("Next 30 days");
            Ui(() => FilterValue(10).IsSelected = true);
            Tool("Go");
            ShowsOrders(Ids(expected));
            Assert.NotEmpty(Ids(expected));

            Select(Menu(Hub(), m => m.RowTitle == "Filter parameters"));
            Shows<WOSearchFilterPage>();
            Assert.Equal("Next 30 days", Headless.RunOnUi(() => FilterValue(14).Value));
            Assert.True(Headless.RunOnUi(() => FilterValue(10).IsSelected));
        }

        [Fact] // J12b as a requester: approver and sort rows (a requester's first filter has no date range yet)
        public void RequesterFiltersByApprover()
        {
            SignIn("requester", "req123");
            var expected = Orders("requester", "req123").Where(o => o["workorder_routes"] is JsonArray r && r.Any(x => F((JsonObject)x, "wor_user_id") == "1"));
            Select(Menu(Hub(), m => m.RowTitle == "Filter parameters"));
            Shows<WOSearchFilterPage>();
            FilterRow("Approver"); Pick("Sam Super");
            FilterRow("Sort by date submited"); Pick("Newest to Oldest");
            Tool("Go");
            ShowsOrders(Ids(expected));
            Assert.NotEmpty(Ids(expected));
        }

        [Fact] // J12c: advanced options with view by; as default it needs a name, then the server keeps it and the next start shows it
        public void AdvancedSearchAsDefaultNeedsANameAndIsTheListOnTheNextStart()
        {
            SignIn("admin", "admin123");
            var expected = Ids(Orders("admin", "admin123").Where(o => F(o, "workorder_building_id") == "2" && int.Parse(F(o, "workorder_id")) is >= 102 and <= 104));
            Select(Menu(Hub(), m => m.RowTitle == "Edit viewing options"));
            Shows<WOSearchFilterPage>();
            for (int i = 0; i < 2; i++)     // the second time the categories come from the cache
            {
                FilterRow("Category of Request");
                Shows<SearchPage>();
                Assert.True(Headless.Until(() => ((SearchPage)Headless.CurrentPage).VM.Selections?.Select(c => c.Text).SequenceEqual(new[] { "Electrical", "HVAC", "Plumbing" }) == true, 20000));
                Ui(() => Application.Current.MainPage.SendBackButtonPressed());
                Shows<WOSearchFilterPage>();
            }
            FilterRow("Building"); Pick("Science Center");
            FilterRow("View by"); Pick("#ID Range");
            Shows<WOViewBy>();
            Ui(() => { Find<Entry>(e => e.Placeholder == "#ID From").Text = "102"; Find<Entry>(e => e.Placeholder == "#ID To").Text = "104"; });
            Tool("Done");
            Shows<SearchPage>();
            Ui(() => Application.Current.MainPage.SendBackButtonPressed());     // back from the View by list
            Shows<WOSearchFilterPage>();
            Ui(() => FilterValue(10).IsSelected = true);
            Tool("Go");
            var refused = AppHarness.NextDialog();
            Assert.Contains("Query name is required", refused.Message);
            refused.Reply(null);
            Shows<WOSearchFilterPage>();
            Ui(() => FilterValue(11).Value = "Science");
            Tool("Go");
            ShowsOrders(expected);
            Assert.Equal(2, expected.Length);

            home = (WOHomePage)AppHarness.Restart();
            ShowsOrders(expected);
            Assert.Contains("Science", Call("admin", "admin123", "getsavequerylist"));
        }

        [Fact] // J12d: saved queries: delete one, pick another and search with it
        public void SavedQueryCanBeDeletedAndPicked()
        {
            AppHarness.Start();
            SaveQuery("admin", "admin123", "Main", "1");
            SaveQuery("admin", "admin123", "Science", "2");
            SignIn("admin", "admin123", false);
            var hub = Hub();
            Select(Menu(hub, m => m.RowTitle == "Saved Query"));
            Shows<SearchPage>();
            var page = (SearchPage)Headless.RunOnUi(() => Headless.CurrentPage);
            Assert.True(Headless.Until(() => page.VM.Selections.Count == 2, 20000));
            void Hold(string text) => Ui(() => AppHarness.Find<jalneRo.Controls.ExtListView>().ActionModeCommand.Execute(new ActionModeModel { Started = true, Position = page.VM.Selections.ToList().FindIndex(s => s.Text == text) }));   // a long press
            Hold("Main");
            Hold("Main");   // the same row again ends the action
            Assert.True(Headless.Until(() => page.ToolbarItems.Count == 0, 5000));
            Assert.True(Headless.RunOnUi(() => page.VM.ActionModeEnded));
            Hold("Science");
            Tool("Delete");
            AppHarness.Answer("Yes");
            Assert.True(Headless.Until(() => page.VM.Selections.Select(s => s.Text).SequenceEqual(new[] { "Main" }), 20000));
            Assert.DoesNotContain("Science", Call("admin", "admin123", "getsavequerylist"));
            Assert.True(Headless.Until(() => page.ToolbarItems.Count == 0 && NavigationPage.GetHasBackButton(page), 5000));

            Pick("Main");
            Shows<WOSearchNewPage>();
            Assert.True(Headless.Until(() => Menu(hub, m => m.RowTitle == "Saved Query").RowDetail == "Main", 20000));
            Keyword(hub, "", true);
            ShowsOrders(Ids(Orders("admin", "admin123").Where(o => F(o, "workorder_building_id") == "1")));
        }

        [Fact] // J12e: a recently viewed query runs again
        public void RecentlyViewedQueryRunsAgain()
        {
            SignIn("supervisor", "super123");
            Keyword(Hub(), "Boiler", true);
            ShowsOrders(new[] { "103" });
            Keyword(Hub(), "Lab", true);
            ShowsOrders(new[] { "102", "106" });
            var hub = Hub();
            Select(Headless.RunOnUi(() => Menu(hub, m => m.Type == 3 && m.RowTitle == "Boiler")));
            ShowsOrders(new[] { "103" });
        }

        [Fact] // J12f: resetting my default view deletes it on the server and the list shows every order again
        public void ResetMyDefaultViewShowsEveryOrderAgain()
        {
            AppHarness.Start();
            var all = Ids(Orders("admin", "admin123"));
            SaveQuery("admin", "admin123", "Science", "2");
            SignIn("admin", "admin123", false);
            ShowsOrders(Ids(Orders("admin", "admin123")));
            Assert.NotEqual(all.Length, Headless.RunOnUi(Shown).Length);

            var hub = Hub();
            var reset = Headless.RunOnUi(() => Menu(hub, m => m.Type == 4));
            Ui(() => reset.ItemCommand.Execute(reset));      // the "Reset my default view" button
            ShowsOrders(all);
            Assert.Equal("[]", Call("admin", "admin123", "getsavequerylist"));
        }
    }
}
