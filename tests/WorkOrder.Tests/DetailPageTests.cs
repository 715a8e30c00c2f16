/*
 * Opens a work order's detail page by signing in and selecting the order on the home list, then
 * reads the page's rows by flattening the groups of its view model's DataItems and searching them
 * by title. Every read or tap goes through Headless.RunOnUi or AppHarness.Ui, and every change
 * that loads from the server is waited for with Headless.Until. The schedule tests open the
 * recurrence page through OpenSchedule, change the schedule and save it. SaveAndReopen then saves
 * the detail, reloads the home list and opens the order again, so the Schedule row shows what the
 * server now holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalneRo.Forms;
using WorkOrder.Model;
using WorkOrder.ViewModel;
using WorkOrder.Views.EditWorkOrder;
using WorkOrder.Views.Home;
using WorkOrder.Views.SearchWorkOrder;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace WorkOrder.Tests
{
    // The work order detail page (WODetailPage + WODetailPageVM) and its recurrence page
    // (WORecurringPage) on the real App against the server stand-in: the rows of a work order, the
    // lists its rows open, and a schedule changed, saved and read back.
    [Collection("Forms")]
    public class DetailPageTests : IDisposable
    {
        /// <summary>
        /// Stops the app after each test, so the next OpenDetail starts a fresh harness.
        /// </summary>
        public void Dispose() => AppHarness.Stop();

        static T VM<T>(Page page) => (T)page.BindingContext;

        // Signs in as the supervisor of North Campus (after `seed` has run on the server) and taps work order `id` on the home list.
        static WODetailPage OpenDetail(string id, Action seed = null)
        {
            AppHarness.Start();
            // seed runs right after start and before sign-in, so any orders it adds are on the
            // server when the home list loads.
            seed?.Invoke();
            // Waits for the North Campus site by name, because SignIn picks it by that name.
            Assert.True(Headless.Until(() => AppHarness.Find<ListView>()?.ItemsSource?.Cast<ServerModel>().Any(s => s.ClientSiteName == "North Campus") == true, 20000));
            AppHarness.SignIn("North Campus", "supervisor", "super123");
            Assert.True(Headless.Until(() => Headless.CurrentPage is WOHomePage, 20000));
            var home = Headless.RunOnUi(() => VM<WOHomePageVM>(Headless.CurrentPage));
            // The home list fills asynchronously after sign-in.
            Assert.True(Headless.Until(() => home.WorkOrders.Any(w => w.ID == id), 20000));
            // RunOnUi takes a function, so the command is wrapped to return 0.
            Headless.RunOnUi(() => { home.SelectedItemCommand.Execute(home.WorkOrders.First(w => w.ID == id)); return 0; });
            // The wait checks that the detail shows this order, not just that some detail page is
            // current.
            Assert.True(Headless.Until(() => Headless.CurrentPage is WODetailPage page && page.VM.CurrentWO?.ID == id, 20000));
            return Headless.RunOnUi(() => (WODetailPage)Headless.CurrentPage);
        }

        // The row titled `title` (also inside Headless.Until, which runs on the UI thread).
        static DetailPageItem Row(WODetailPage page, string title)
        {
            DetailPageItem Find() => page.VM.DataItems.SelectMany(g => g).FirstOrDefault(r => r.Title == title);
            // Headless.Until already runs its condition on the UI thread, so there the lookup runs
            // directly; from any other thread it is moved onto the UI thread.
            return Headless.IsUiThread ? Find() : Headless.RunOnUi(Find);
        }

        [Fact]
        public void DetailShowsTheRowsOfTheWorkOrderAndItsPermit()
        {
            var page = OpenDetail("102");
            Assert.Equal("102", Row(page, "Work Order").Text);
            Assert.Equal("Replace lab light fixtures", Row(page, "Description").Text);
            Assert.False(string.IsNullOrEmpty(Row(page, "Requester").Text));
            Assert.False(string.IsNullOrEmpty(Row(page, "Building").Text));
            // The permit row is filled after the page opens, so its text is waited for, while the
            // other rows are read at once.
            Assert.True(Headless.Until(() => Row(page, "FS Permit")?.Text == "Lab open day", 20000));
            Assert.NotNull(Row(page, "Staff"));
        }

        [Fact] // J13: with 22 more orders (107 to 128) the list holds two pages of 25, status descending; 108 ends the first, 107, 105 and 101 make the second
        public void SwipingShowsTheNextOrdersOwnDetailAndLoadsMoreAtTheEnd()
        {
            // Twenty-two extra orders give a first page of 25 ending at 108 and a second page
            // holding 107, 105 and 101, which makes the 28 carousel children checked below.
            var page = OpenDetail("108", () => { for (int i = 0; i < 22; i++) ListSearchJobsTests.Call("supervisor", "super123", "saveworkorder", new Dictionary<string, string> { ["description"] = "Extra " + i, ["building_id"] = "1" }); });
            var carousel = Headless.RunOnUi(() => (CarouselPage)page.Parent);
            // Opening 108, the last order of the first page, makes the carousel fetch the next
            // page.
            Assert.True(Headless.Until(() => carousel.Children.Count >= 28, 20000), "the carousel did not load the next page");
            Headless.WaitIdle();
            // Once the app is idle the count must be exactly 28, which shows the next page was
            // added only once.
            Assert.Equal(28, Headless.RunOnUi(() => carousel.Children.Count));
            foreach (var id in new[] { "107", "105", "101" })
            {
                // Moves to the next child of the carousel.
                AppHarness.Ui(() => carousel.CurrentPage = carousel.Children[carousel.Children.IndexOf(carousel.CurrentPage) + 1]);   // swipe left
                // Each child must show its own order's detail, in the list's order.
                Assert.True(Headless.Until(() => Row((WODetailPage)carousel.CurrentPage, "Work Order")?.Text == id, 20000), "not the detail of " + id);
            }

            // the same from a keyword search's results ("1": every order, status ascending): 104 ends their first page
            AppHarness.Ui(() => carousel.Navigation.PopAsync());
            // The popped carousel leaves the home page current, and its view model is reused for
            // the search.
            var home = AppHarness.On<WOHomePage>().VM;
            AppHarness.Ui(() => home.SearchCommand.Execute(null));
            ListSearchJobsTests.Keyword(AppHarness.On<WOSearchNewPage>().VM, "1", false);
            // A keyword search replaces the home list; 25 rows of ItemType WO mean the first page
            // of results is in, with other kinds of rows left out of the count.
            Assert.True(Headless.Until(() => Headless.CurrentPage is WOHomePage && home.WorkOrders.Count(w => w.ItemType == ItemType.WO) == 25, 20000));
            AppHarness.Ui(() => home.SelectedItemCommand.Execute(home.WorkOrders.First(w => w.ID == "104")));
            page = AppHarness.On<WODetailPage>();
            carousel = Headless.RunOnUi(() => (CarouselPage)page.Parent);
            // Opening 104, the last order of the first page of results, loads the next page of the
            // search in the same way.
            Assert.True(Headless.Until(() => carousel.Children.Count >= 28, 20000), "the carousel did not load the next page of the search");
        }

        [Fact]
        public void PermitRowOpensThePermitList()
        {
            var page = OpenDetail("102");
            // The permit row can be selected only once its Allow is true.
            Assert.True(Headless.Until(() => Row(page, "FS Permit")?.Allow == true, 20000));
            var permit = Row(page, "FS Permit");
            // Calls the same ItemSelected that a tap on the row uses.
            Headless.RunOnUi(() => { page.VM.ItemSelected(permit); return 0; });
            Assert.True(Headless.Until(() => Headless.CurrentPage is WOListPage, 20000));
            var items = Headless.RunOnUi(() => VM<WOListPageVM>(Headless.CurrentPage).Items.ToList());
            // The permit list shows the permit's number in a row titled Permit#.
            Assert.Contains(items, i => i.Title == "Permit#" && i.Detail == "P-2026-014");
        }
        // Opens the Schedule row's recurrence page in edit mode.
        static WORecurringPage OpenSchedule(WODetailPage page)
        {
            // EditCommand turns edit mode on; the Schedule row allows selection only after that.
            Headless.RunOnUi(() => { page.VM.EditCommand.Execute(null); return 0; });
            Assert.True(Headless.Until(() => Row(page, "Schedule")?.Allow == true, 20000));
            var schedule = Row(page, "Schedule");
            Headless.RunOnUi(() => { page.VM.ItemSelected(schedule); return 0; });
            Assert.True(Headless.Until(() => Headless.CurrentPage is WORecurringPage, 20000));
            return Headless.RunOnUi(() => (WORecurringPage)Headless.CurrentPage);
        }

        // Done on the detail page answered with "Save"; then the home list is loaded again from the
        // server and the work order opened anew.
        static WODetailPage SaveAndReopen(WODetailPage page, string id)
        {
            // The recurrence page must have closed and returned to this detail page before Done is
            // pressed.
            Assert.True(Headless.Until(() => Headless.CurrentPage == page, 20000));
            // Answers only a dialog offering Save; any other dialog is left for the harness to
            // handle.
            void Save(Dialog d) { if (d.Choices?.Contains("Save") == true) d.Reply("Save"); }
            // Subscribed only around the Done step and removed in finally, so a failing assert
            // cannot leave it answering dialogs in later steps or tests.
            Headless.Asked += Save;
            try
            {
                Headless.RunOnUi(() => { page.VM.EditCommand.Execute(null); return 0; });
                // The second EditCommand ends edit mode; the save is finished when edit mode is
                // off and loading has stopped.
                Assert.True(Headless.Until(() => !page.VM.IsEdit && !page.VM.IsLoading, 20000));
                Headless.WaitIdle();
            }
            finally { Headless.Asked -= Save; }
            // Pops the detail to return to the home page.
            Headless.RunOnUi(() => Headless.CurrentPage.Navigation.PopAsync());
            Assert.True(Headless.Until(() => Headless.CurrentPage is WOHomePage, 20000));
            var home = VM<WOHomePageVM>(Headless.CurrentPage);
            // The list is cleared before it loads, so the row waited for below comes from the
            // reload and not from the earlier list.
            Headless.RunOnUi(() => { home.WorkOrders.Clear(); home.LoadDataCommand.Execute(null); return 0; });
            Assert.True(Headless.Until(() => home.WorkOrders.Any(w => w.ID == id), 20000));
            Headless.RunOnUi(() => { home.SelectedItemCommand.Execute(home.WorkOrders.First(w => w.ID == id)); return 0; });
            Assert.True(Headless.Until(() => Headless.CurrentPage is WODetailPage p && p.VM.CurrentWO?.ID == id, 20000));
            return Headless.RunOnUi(() => (WODetailPage)Headless.CurrentPage);
        }

        [Fact]
        public void WeeklyRepeatOnChosenDaysEndingAfterFiveIsSavedAndReadBack()
        {
            var recurring = OpenSchedule(OpenDetail("104"));
            // Two groups: the first holds the repeat rows and the second holds how the schedule
            // ends.
            Assert.True(Headless.Until(() => recurring.VM.Recurrings.Count == 2, 20000));
            // Choosing Quarterly shows a label row for the repeat days, and Weekly must then
            // replace it with the day selector, which shows that the rows follow the repeat type.
            foreach (var (repeat, row) in new[] { ("Quarterly", typeof(RepeatOnLabelTemplate)), ("Weekly", typeof(RepeatOnTemplate)) })   // a weekly schedule after a quarterly one
            {
                // The first row of the first group opens the list of repeat types on a SearchPage.
                Headless.RunOnUi(() => { ((WoRecurringModel)recurring.VM.Recurrings[0][0]).ItemAction(); return 0; });
                Assert.True(Headless.Until(() => Headless.CurrentPage is SearchPage sp && sp.VM.Selections.Any(), 20000));
                Headless.RunOnUi(() => { var vm = ((SearchPage)Headless.CurrentPage).VM; vm.SelectedItemCommand.Execute(vm.Selections.First(s => s.Text == repeat)); return 0; });
                // Back on the recurrence page with both groups and a row of the expected type; the
                // repeat name becomes the failure message.
                Assert.True(Headless.Until(() => Headless.CurrentPage == recurring && recurring.VM.Recurrings.Count == 2 && recurring.VM.Recurrings[0].Any(r => r.GetType() == row), 20000), repeat);
            }
            Headless.RunOnUi(() =>
            {
                // Monday and Wednesday are ticked, and the end is set to its second option with a
                // count of five.
                var days = recurring.VM.Recurrings[0].OfType<RepeatOnTemplate>().First();
                days.Monday = true;
                days.Wednesday = true;
                var ends = recurring.VM.Recurrings[1].OfType<SegmentedTemplate>().First();
                ends.SelectedIndex = 1;
                ends.EndAfter = 5;
                recurring.VM.SaveCommand.Execute(null);
                return 0;
            });
            // After the schedule is saved, the detail to finish is the current page of the most
            // recently shown carousel.
            var page = SaveAndReopen(Headless.RunOnUi(() => (WODetailPage)Headless.ShownPages.OfType<CarouselPage>().Last().CurrentPage), "104");
            var text = Row(page, "Schedule").Text;
            // The saved schedule comes back as text: the repeat type, the days joined by a comma,
            // and the end count.
            Assert.Contains("Repeat Type: Weekly", text);
            Assert.Contains("At: Monday,Wednesday", text);
            Assert.Contains("Ends On: after 5 occurrence", text);
        }

        [Fact] // R105's irregular schedule opens on the month of its latest date (January 2027)
        public void IrregularDatesAreSavedAndABlackoutDateIsRefused()
        {
            var recurring = OpenSchedule(OpenDetail("105"));
            // The calendar sits in the AbsoluteLayout that is the second child of the page's
            // StackLayout.
            var calendar = Headless.RunOnUi(() => ((AbsoluteLayout)((StackLayout)recurring.Content).Children[1]).Children.OfType<XamForms.Controls.Calendar>().First());
            Assert.True(Headless.Until(() => calendar.IsVisible, 20000));
            // Back to December 2026, whose 25th (Christmas, a blackout every year that allows no bookings) is refused.
            var christmas = new DateTime(2026, 12, 25);
            // The "<" button moves the calendar back one month.
            Headless.RunOnUi(() => { ((IButtonController)((Grid)calendar.Content).Children.OfType<Button>().First(b => b.Text == "<")).SendClicked(); return 0; });
            Headless.WaitIdle();
            // Each day button is clicked after the previous click has settled; the blackout day is
            // tried last.
            foreach (var day in new[] { 28, 29, 25 })
            {
                Headless.RunOnUi(() => { ((IButtonController)((Grid)calendar.Content).Children.OfType<Button>().First(b => b.Text == $"{day}")).SendClicked(); return 0; });
                Headless.WaitIdle();
            }
            // The 15th and 20th were selected already, so the two accepted picks make 15, 20, 28
            // and 29, and the refused 25th is absent.
            Assert.Equal(new[] { 15, 20, 28, 29 }, Headless.RunOnUi(() => recurring.VM.IrregularSelected.Values.Select(d => d.Day).OrderBy(d => d).ToArray()));
            Headless.RunOnUi(() => { recurring.VM.SaveCommand.Execute(null); return 0; });
            var page = SaveAndReopen(Headless.RunOnUi(() => (WODetailPage)Headless.ShownPages.OfType<CarouselPage>().Last().CurrentPage), "105");
            var text = Row(page, "Schedule").Text;
            Assert.StartsWith("Irregular Dates:", text);
            // Three and four days after the blackout day are the 28th and 29th, which must appear
            // in the saved schedule in month/day/year form.
            Assert.Contains(christmas.AddDays(3).ToString("MM/dd/yyyy"), text);
            Assert.Contains(christmas.AddDays(4).ToString("MM/dd/yyyy"), text);
        }
    }
}
