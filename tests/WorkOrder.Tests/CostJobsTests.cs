/*
 * Drives the work order app headlessly through the cost groups of an order's detail page and
 * checks both the on-screen totals and what the server stored. OpenDetail starts the app, signs
 * in, opens an order and turns on edit. Tap, Choose and RemoveStaff move between the detail page
 * and its group pages. Save leaves edit mode by answering the Save prompt. Server and Stored then
 * fetch the order straight from the API with their own token, so each test compares the page with
 * the server's copy after a round trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using jalneRo.Forms;
using WorkOrder.Model;
using WorkOrder.ViewModel;
using WorkOrder.Views.AddOrder;
using WorkOrder.Views.EditWorkOrder;
using WorkOrder.Views.Home;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

using static WorkOrder.Tests.AppHarness;

namespace WorkOrder.Tests
{
    // The cost groups of the work order detail (issue 15): staff and their working time, materials, inventory items
    // and supply parts, each added from its group's heading on the detail page, saved, and read back from the server.
    [Collection("Forms")]
    public class CostJobsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so the harness is stopped after each one,
        /// and the next OpenDetail starts a fresh app.
        /// </summary>
        public void Dispose() => AppHarness.Stop();

        /// <summary>
        /// One client is shared by all tests. It keeps no auth state, because Server sets its own
        /// header on each request.
        /// </summary>
        static readonly HttpClient Http = new HttpClient();

        // Signs in as the North Campus supervisor (after `seed` has run on the server), taps work order `id` on the home list and turns on edit.
        static WODetailPage OpenDetail(string id, Action seed = null)
        {
            AppHarness.Start();
            seed?.Invoke();
            // Waits until the home list holds at least one server entry, so signing in does not
            // run before the server list has loaded.
            Assert.True(Headless.Until(() => AppHarness.Find<ListView>()?.ItemsSource?.Cast<ServerModel>().Any() == true, 20000));
            AppHarness.SignIn("North Campus", "supervisor", "super123");
            var home = On<WOHomePage>().VM;
            Assert.True(Headless.Until(() => home.WorkOrders.Any(w => w.ID == id), 20000));
            Ui(() => home.SelectedItemCommand.Execute(home.WorkOrders.First(w => w.ID == id)));
            var page = On<WODetailPage>();
            Ui(() => page.VM.EditCommand.Execute(null));
            Assert.True(Headless.Until(() => page.VM.IsEdit, 20000));
            return page;
        }

        static DetailPageItem Row(WODetailPage page, string title)
        {
            // Rows with no title are matched by their Text, which lets worker rows be found by the
            // text they show.
            DetailPageItem Find() => page.VM.DataItems.SelectMany(g => g).FirstOrDefault(r => r.Title == title || (r.Title == null && r.Text == title));
            // Tap calls this off the UI thread, so the search is marshalled there. When the caller
            // is already on the UI thread, it runs directly.
            return Headless.IsUiThread ? Find() : Headless.RunOnUi(Find);
        }
        /// <summary>
        /// The row is looked up before switching to the UI thread, so a missing title reaches
        /// ItemSelected as null.
        /// </summary>
        static void Tap(WODetailPage page, string title) { var row = Row(page, title); Ui(() => page.VM.ItemSelected(row)); }

        // Picks `text` on the search page the command opened; back on `from` afterwards.
        static void Choose(Page from, string text)
        {
            var vm = On<SearchPage>().VM;
            Assert.True(Headless.Until(() => vm.Selections?.Any(s => s.Text == text) == true, 20000));
            Ui(() => vm.SelectedItemCommand.Execute(vm.Selections.First(s => s.Text == text)));
            Assert.True(Headless.Until(() => Headless.CurrentPage == from, 20000));
            Headless.WaitIdle();
        }

        // Done on the detail page answered with Save; waits until the saved order is read back.
        static void Save(WODetailPage page)
        {
            // Only dialogs that offer a Save choice are answered. Any other prompt is left for the
            // test to handle.
            void Reply(Dialog d) { if (d.Choices?.Contains("Save") == true) d.Reply("Save"); }
            Headless.Asked += Reply;
            try
            {
                // Executing EditCommand while in edit mode is the Done action that raises the Save
                // prompt answered above.
                Ui(() => page.VM.EditCommand.Execute(null));
                // Both flags are needed: edit mode ends first, while loading stays true until the
                // saved order has been read back.
                Assert.True(Headless.Until(() => !page.VM.IsEdit && !page.VM.IsLoading, 20000));
                Headless.WaitIdle();
            }
            finally { Headless.Asked -= Reply; }
        }

        // What the server holds (as the supervisor reads it).
        static JsonNode Server(string path)
        {
            var site = AppHarness.ServerUrl.TrimEnd('/') + "/north/";
            // A password grant is made on every call, so each read uses a fresh bearer token. The
            // blocking .Result calls keep the helper synchronous.
            var login = Http.PostAsync(site + "oauth2/usercredential", new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = "supervisor", ["password"] = "super123" })).Result;
            var req = new HttpRequestMessage(HttpMethod.Get, site + "api/" + path);
            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", JsonNode.Parse(login.Content.ReadAsStringAsync().Result)["access_token"].ToString());
            return JsonNode.Parse(Http.Send(req).Content.ReadAsStringAsync().Result);
        }
        /// <summary>
        /// The response is an array whose first element maps the order id to the order, hence the
        /// two indexes.
        /// </summary>
        static JsonNode Stored(string id) => Server("getworkorderlistbyworkorderid/work_order_id/" + id)[0][id];

        // The staff page of a worker row (or of the heading): Remove, confirmed.
        static void RemoveStaff(WODetailPage page, string row)
        {
            Tap(page, row);
            var staff = On<WOStaffDetailPage>();
            Ui(() => staff.VM.RemoveCommand.Execute(null));
            // Answer replies Yes to the pending confirm and returns that dialog; its first choice
            // is checked to be Yes.
            Assert.Equal("Yes", AppHarness.Answer("Yes").Choices[0]);
            Assert.True(Headless.Until(() => Headless.CurrentPage == page, 20000));
        }

        [Fact]
        public void WorkerWithTwoWorkingDatesMovesTheOrderInProgressAndRemovingItMovesItBack()
        {
            var page = OpenDetail("102");
            RemoveStaff(page, "Wendy Worker");
            // With the order's only worker removed, the status falls back to assigned.
            Assert.Equal(WOStatus.WOStatusAssigned, page.VM.CurrentWO.Status);

            Tap(page, "Staff");
            var staff = On<WOStaffDetailPage>();
            // The list is fetched on the UI thread, since the view tree is only read there.
            var list = Headless.RunOnUi(() => AppHarness.Find<ListView>());
            // its rows as the screen shows them (the working-time rows sum what their entries show)
            Ui(() => { var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems; for (int g = 0; g < rows.Count; g++) rows.GetGroup(g).ToList(); });
            // the Staff Person row, selected in the page's list
            Ui(() => list.SelectedItem = staff.VM.DetailSource[0][0]);
            // Selecting the person row before Choose makes the search page fill that row; the
            // second row then shows the chosen person's role.
            Choose(staff, "Helper Hank");
            Assert.Equal("Helper", Headless.RunOnUi(() => staff.VM.DetailSource[0][1].Detail));
            void Date(Action open, DateTime day, string hours, string minutes)
            {
                Ui(open);
                var date = On<WOAddWorkingDate>();
                Ui(() => { date.VM.WorkDate = day; date.VM.HoursText = hours; date.VM.MinutesText = minutes; date.VM.SaveCommand.Execute(null); });
                Assert.True(Headless.Until(() => Headless.CurrentPage == staff, 20000));
            }
            // The first date edits the working-time row the page already holds at WorkTimes[0];
            // the second adds a new one.
            Date(() => staff.VM.EditWorkingDate.Execute(staff.VM.WorkTimes[0]), new DateTime(2026, 12, 3), "2", "30");
            Date(() => staff.VM.AddOtherDateCommand.Execute(null), new DateTime(2026, 12, 4), "1", "15");
            // 2:30 plus 1:15 gives 3.75 hours, and 3.75 × 25.50 = 95.625, shown as 95.63.
            Assert.Equal("$ 95.63", staff.VM.TotalCost);    // 3 h 45 min at 25.50
            // Adding the worker with working dates returns to the detail page, where the order is
            // now in progress before any save.
            Ui(() => staff.VM.AddCommand.Execute(null));
            Assert.True(Headless.Until(() => Headless.CurrentPage == page, 20000));
            Assert.Equal(WOStatus.WOStatusInProgress, page.VM.CurrentWO.Status);
            Assert.Equal("$ 95.63", Row(page, "Staff").Text);

            Save(page);
            var wo = Stored("102");
            Assert.Equal("8", wo["workorder_status"].ToString());
            var worker = wo["workers"].AsArray().Single();
            Assert.Equal("3", worker["workorder_worker_worker_id"].ToString());
            // The dates are formatted as date, hours and minutes in the order the server's object
            // lists them, so both entries and their order are checked.
            Assert.Equal(new[] { "2026-12-03 2:30", "2026-12-04 1:15" }, worker["dates"].AsObject().Select(d => $"{d.Value["workorder_date_date"]} {d.Value["workorder_date_hours"]}:{d.Value["workorder_date_minutes"]}"));
            // After the reload that Save waits for, the page must still show the same status and
            // staff total.
            Assert.Equal(WOStatus.WOStatusInProgress, page.VM.CurrentWO.Status);
            Assert.Equal("$ 95.63", Row(page, "Staff").Text);

            // Save left edit mode, so it is turned on again before the worker row can be removed.
            Ui(() => page.VM.EditCommand.Execute(null));
            Assert.True(Headless.Until(() => page.VM.IsEdit, 20000));
            RemoveStaff(page, "Hank Helper");
            Assert.Equal(WOStatus.WOStatusAssigned, page.VM.CurrentWO.Status);
            Save(page);
            // Stored is called twice, and each call fetches and signs in again.
            Assert.Equal("4", Stored("102")["workorder_status"].ToString());
            Assert.Empty(Stored("102")["workers"].AsArray());
        }

        [Fact]
        public void MaterialWithItsExpenseIsAddedToTheMaterialsTotalAndSaved()
        {
            var page = OpenDetail("102");
            Tap(page, "Materials");
            var material = On<WOMaterialDetailPage>();
            // Cost is entered as text; the server later returns it as 42.5, which is the form the
            // saved check expects.
            Ui(() => { material.VM.Material = "Copper pipe"; material.VM.Cost = "42.50"; material.VM.ExpenseCommand.Execute(null); });
            Choose(material, "MAT");
            Ui(() => material.VM.AddCommand.Execute(null));
            Assert.True(Headless.Until(() => Headless.CurrentPage == page, 20000));
            Assert.Equal("$ 106.50", Row(page, "Materials").Text);    // LED tubes 64.00 + 42.50

            Save(page);
            Assert.Contains(Stored("102")["materials"].AsArray(), m => m["wom_name"].ToString() == "Copper pipe" && m["wom_cost"].ToString() == "42.5" && m["wom_expense_code"].ToString() == "2");
            Assert.Equal("$ 106.50", Row(page, "Materials").Text);
        }

        [Fact]
        public void InventoryItemBeyondStockIsRefusedAndWithinStockIsAddedAndSaved()
        {
            var page = OpenDetail("102");
            // Only the cost row type exposes DeleteCommand, so the row is cast. Removing the
            // existing line leaves the group at zero before a new line is added.
            var valve = (DetailPageCostItem<InventoryModel>)Row(page, "Ball valve 1in");
            Ui(() => valve.DeleteCommand.Execute(valve.Value));
            Assert.Equal("$ 0.00", Row(page, "Inventory").Text);

            Tap(page, "Inventory");
            var inventory = On<WOInventoryPage>();
            Ui(() => inventory.VM.CategoryCommand.Execute(null));
            Choose(inventory, "Fittings");
            Assert.True(Headless.Until(() => inventory.VM.QTY == 6 && inventory.VM.Cost == 12, 20000));    // on hand and price of the one valve
            Ui(() => inventory.VM.ExpenseCommand.Execute(null));
            Choose(inventory, "MAT");
            // Setting a quantity above the 6 on hand raises the alert at once, before any save.
            Ui(() => inventory.VM.QTY = 7);
            Assert.Equal("Quantity entered should be less than inventory quantity on hand", AppHarness.Answer("OK").Message);
            Ui(() => inventory.VM.SaveCommand.Execute(null));
            // Saving with the same quantity is refused again, and the inventory page stays open.
            Assert.Equal("Quantity entered should be less than inventory quantity on hand", AppHarness.Answer("OK").Message);
            Assert.Same(inventory, Headless.RunOnUi(() => Headless.CurrentPage));

            // Two units are within stock, so this save returns to the detail page; 2 × 12 gives
            // the 24.00 total.
            Ui(() => { inventory.VM.QTY = 2; inventory.VM.SaveCommand.Execute(null); });
            Assert.True(Headless.Until(() => Headless.CurrentPage == page, 20000));
            Assert.Equal("$ 24.00", Row(page, "Inventory").Text);

            Save(page);
            var item = Stored("102")["workorder_user_inventory_items"]["200"];
            // Quantity, unit cost and expense code are compared together as one tuple of strings.
            Assert.Equal(("2", "12", "2"), (item["item_quantity"].ToString(), item["item_cost"].ToString(), item["expensecode_id"].ToString()));
            Assert.Equal("$ 24.00", Row(page, "Inventory").Text);
        }

        [Fact] // a line whose item is not the first of its sub-category, opened again, is checked against that item's stock
        public void EditedInventoryLineIsCheckedAgainstItsOwnItemsStock()
        {
            // The seed saves a new order on the server before sign-in, and the test opens it as
            // 107.
            var page = OpenDetail("107", () => ListSearchJobsTests.Call("supervisor", "super123", "saveworkorder", new Dictionary<string, string> { ["description"] = "Filter change", ["building_id"] = "1", ["location_id"] = "12" }));
            Tap(page, "Inventory");
            var inventory = On<WOInventoryPage>();
            Ui(() => inventory.VM.CategoryCommand.Execute(null));
            Choose(inventory, "Filters");
            // The item is picked explicitly, so the line is not the sub-category's first item.
            Ui(() => inventory.VM.InventoryItemCommand.Execute(null));
            Choose(inventory, "Filter 20x25");
            Assert.True(Headless.Until(() => inventory.VM.QTY == 12 && inventory.VM.Cost == 5.25, 20000));    // its stock and price
            Ui(() => inventory.VM.ExpenseCommand.Execute(null));
            Choose(inventory, "MAT");
            Ui(() => inventory.VM.SaveCommand.Execute(null));
            Assert.True(Headless.Until(() => Headless.CurrentPage == page, 20000));

            // Tapping the saved line by its item name reopens it on a new inventory page.
            Tap(page, "Filter 20x25");
            inventory = On<WOInventoryPage>();
            Ui(() => inventory.VM.QTY = 25);     // 12 on hand and the 12 of this unsaved line allow 24
            Assert.Equal("Quantity entered should be less than inventory quantity on hand", AppHarness.Answer("OK").Message);
        }

        [Fact]
        public void SupplyPartIsAddedToTheEquipmentOrdersSupplyTotalAndSaved()
        {
            var page = OpenDetail("103");
            Tap(page, "Supply/Parts");
            var supply = On<WOSupplyPage>();
            Ui(() => { supply.VM.MaterialName = "Gasket"; supply.VM.SizeText = "M"; supply.VM.QtyText = 3; supply.VM.Notes = "spare"; supply.VM.CostValue = 4.25; supply.VM.ExpenseCommand.Execute(null); });
            var expenses = On<SearchPage>().VM;
            // The expense list is pulled to reload before choosing, so the choice must still work
            // on the reloaded list.
            Ui(() => expenses.IsRefreshing = true);     // pulled to reload the expenses
            Choose(supply, "MAT");
            Ui(() => supply.VM.AddCommand.Execute(null));
            Assert.True(Headless.Until(() => Headless.CurrentPage == page, 20000));
            Assert.Equal("$ 49.75", Row(page, "Supply/Parts").Text);    // burner nozzles 2 x 18.50 + 3 x 4.25

            Save(page);
            // Each element of the parts response is an object with a single property;
            // First().Value unwraps the part itself.
            Assert.Contains(Server("getequipmentsupplyparts/workorder_id/103").AsArray().Select(p => p.AsObject().First().Value),
                p => p["esp_name"].ToString() == "Gasket" && p["esp_qty"].ToString() == "3" && p["esp_cost"].ToString() == "4.25" && p["esp_expense_code"].ToString() == "2");
            // The check polls because the row's total may be rewritten while the saved order is
            // read back.
            Assert.True(Headless.Until(() => Row(page, "Supply/Parts")?.Text == "$ 49.75", 20000));
        }
    }
}
