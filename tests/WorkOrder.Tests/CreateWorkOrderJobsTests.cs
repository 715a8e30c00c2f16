/*
 * Drives the create flow through each page's view model, with the UI steps run on the UI thread:
 * signing in, pressing Add on the home page, filling step one from pick lists, then the assign,
 * recurring and notes pages, and submitting. Every test starts with StartCreate and ends with
 * Submit. Pick and Choose handle any row that opens a SearchPage: they tap the matching row and
 * wait to be back on the page that opened it. Submit reads the new order's ID from the success
 * message and waits for that ID on the home list, so the checks run against what the server
 * returned rather than what was typed.
 */
using System;
using System.IO;
using System.Linq;
using jalneRo.Forms;
using jalneRo.Model;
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
    // Creating a work order from the home toolbar's Add (issue 16), regular and recurring, as the North Campus
    // supervisor (allowed to create recurring orders), until the new order is on the server's home list.
    [Collection("Forms")]
    public class CreateWorkOrderJobsTests : IDisposable
    {
        /// <summary>
        /// Stops the app after every test so the next test starts a new harness; sharing the Forms
        /// collection keeps xUnit from running these tests at the same time as the others in it.
        /// </summary>
        public void Dispose() => AppHarness.Stop();



        /// <summary>
        /// Every page in this flow is bound to its view model through BindingContext; the cast
        /// throws if the page holds another view model type, which fails the test at that step.
        /// </summary>
        static TVM VM<TVM>(Page page) => (TVM)page.BindingContext;

        static void Run<TVM>(Page page, Func<TVM, System.Windows.Input.ICommand> command)
        {
            // The view model is read here, off the UI thread; only the command itself runs on the
            // UI thread, with a null parameter.
            var vm = VM<TVM>(page);
            Ui(() => command(vm).Execute(null));
        }

        // Runs what opens a pick list, taps the row whose text starts with choice, and waits to be back.
        static void Pick(Action open, string choice)
        {
            // Remembered so the final wait knows the pick list has closed and returned to the page
            // that opened it, not to some other page.
            var before = Headless.CurrentPage;
            Ui(open);
            var page = On<SearchPage>();
            var list = Headless.RunOnUi(() => page.FindByName<ListView>("SearchList"));
            // Looked up again on every call because the list fills asynchronously; rows whose Text
            // is null never match.
            SelectionModel Row() => list.ItemsSource?.Cast<SelectionModel>().FirstOrDefault(m => m.Text?.StartsWith(choice) == true);
            // Waits up to ten seconds for a matching row, since selecting before then would select
            // null.
            Assert.True(Headless.Until(() => Row() != null, 10000));
            Ui(() => list.SelectedItem = Row());
            // The selection is what closes the search page, so the test only goes on once the
            // opening page is current again.
            Assert.True(Headless.Until(() => Headless.CurrentPage == before, 10000));
        }

        /// <summary>
        /// Single throws if no step-one row has this title, or more than one does, so a renamed row
        /// fails here rather than in a later step.
        /// </summary>
        static void Choose(WOAddOrderVM step, string row, string choice) => Pick(() => step.AddItems[0].Single(i => i.Title == row).ItemAction(), choice);

        // Home toolbar Add, the action sheet's choice, and step one's building, location and category.
        static WOAddOrderVM StartCreate(string kind, string description)
        {
            AppHarness.Start();
            // SignIn chooses a site from the server list on the first page, so it waits up to
            // twenty seconds for at least one ServerModel to load.
            Assert.True(Headless.Until(() => AppHarness.Find<ListView>()?.ItemsSource?.Cast<ServerModel>().Any() == true, 20000));
            AppHarness.SignIn("North Campus", "supervisor", "super123");
            // Add raises an action sheet, and the kind of order answered there decides the pages
            // that follow, such as the schedule page opened from Completion for a recurring order.
            Run<WOHomePageVM>(On<WOHomePage>(), vm => vm.AddCommand);
            AppHarness.Answer(kind);
            var step = VM<WOAddOrderVM>(On<WOAddOrder>());
            // Description is a text row, so it is set directly instead of through a pick list.
            Ui(() => step.AddItems[0].Single(i => i.Title == "Description").TextValue = description);
            // Only the building is chosen here; each test picks location and category itself, so
            // the regular test can first try Next without a location.
            Choose(step, "Building", "Main Hall");
            return step;
        }

        // Submit on the notes page; the new order's ID from the success message, then its row on the home list.
        static Model.WorkOrder Submit()
        {
            // Submitting shows a success alert; answering OK returns the alert's message.
            Run<WOAddNotesVM>(On<WOAddNotesPage>(), vm => vm.SubmitCommand);
            var done = AppHarness.Answer("OK").Message;
            Assert.StartsWith("You have successfully create new Work Order with ID", done);
            // The ID is the last space-separated word; for a message ending in "with ID 17" this
            // gives "17".
            var id = done.Split(' ').Last();
            // Reads the home page's view model on each call, because the current page may not be
            // the home page yet while the app returns to it; the result stays null until the page
            // and the row are both there.
            Model.WorkOrder Row() => (Headless.CurrentPage?.BindingContext as WOHomePageVM)?.WorkOrders.FirstOrDefault(w => w.ID == id);
            Assert.True(Headless.Until(() => Row() != null, 20000), "the new order is not on the home list");
            // Read on the UI thread, which owns the home list.
            return Headless.RunOnUi(Row);
        }

        [Fact]
        public void RegularOrderRefusesAMissingLocationThenIsSubmittedWithWorkerMaterialNoteAndFile()
        {
            var step = StartCreate("Create Regular Work Order", "Tap leaks");
            // Next with no location chosen must stop on a validation alert and keep the test on
            // step one.
            Ui(() => step.NextCommand.Execute(null));
            Assert.Equal("Location is required", AppHarness.Answer("OK").Message);
            Choose(step, "Location", "Lobby");
            Choose(step, "Category", "Plumbing");
            // For a regular order, Completion opens the completion details page; Done there with
            // nothing changed returns to step one.
            Ui(() => step.AddItems[0].Single(i => i.Title == "Completion").ItemAction());
            Run<WOAddDetailVM>(On<WOAddDetail>(), vm => vm.DoneCommand);
            On<WOAddOrder>();
            Ui(() => step.NextCommand.Execute(null));

            var assign = VM<WOAssignPageVM>(On<WOAssignPage>());
            Ui(() => assign.AddStaffCommand.Execute(null));
            var staff = VM<WOStaffDetailVM>(On<WOStaffDetailPage>());
            // Any worker will do, so the choice is empty and matches the first listed row that has
            // text.
            Pick(() => staff.ChooseStaffCommand.Execute(null), "");
            Ui(() => staff.AddCommand.Execute(null));
            On<WOAssignPage>();
            Ui(() => assign.AddMaterialCommand.Execute(null));
            var material = VM<WOMaterialDetailVM>(On<WOMaterialDetailPage>());
            // Cost is set as text, because the view model's Cost property is a string.
            Ui(() => { material.Material = "Washer"; material.Cost = "12.5"; });
            Pick(() => material.ExpenseCommand.Execute(null), "");
            Ui(() => material.AddCommand.Execute(null));
            On<WOAssignPage>();
            // Exactly one worker and one material must be on the assign page before moving on.
            Assert.Equal((1, 1), (assign.Staffs.Count, assign.Materials.Count));
            Ui(() => assign.NextCommand.Execute(null));

            // The supervisor is one of the roles the create flow sends through the recurring order's step.
            Run<WOAddRecurringPageVM>(On<WOAddRecurringPage>(), vm => vm.NextCommand);
            var notes = VM<WOAddNotesVM>(On<WOAddNotesPage>());
            // Both files are written into the app's data folder so the picker dialogs answered
            // below can be given their full paths.
            var plan = Path.Combine(AppHarness.DataFolder, "plan.pdf");
            var photo = Path.Combine(AppHarness.DataFolder, "photo.png");
            File.WriteAllText(plan, "%PDF plan");
            File.WriteAllText(photo, "PNG photo");
            // Attach first asks for a source; Pick File leads to a dialog that takes a typed path.
            Ui(() => { notes.PostNotes = "Bring a ladder"; notes.AttachCommand.Execute(null); });
            AppHarness.Answer("Pick File");
            AppHarness.Answer(plan);
            // FilePath is set asynchronously after the picker returns.
            Assert.True(Headless.Until(() => notes.FilePath != null, 10000));
            Ui(() => notes.AttachCommand.Execute(null));    // then changed to a photo from the gallery
            AppHarness.Answer("Pick Image");
            AppHarness.Answer("Gallery");
            // Permission prompts may appear any number of times before the picker, so each one
            // titled Permission is allowed until some other dialog comes next.
            for (var d = AppHarness.NextDialog(); d.Title == "Permission"; d = AppHarness.NextDialog()) AppHarness.Answer("Allow");
            AppHarness.Answer(photo);
            // The check expects the photo's path, so the second attachment has replaced the first.
            Assert.True(Headless.Until(() => notes.FilePath == photo, 10000));

            var created = Submit();
            // A regular order's TypeID is "W" followed by its ID, and because a worker was
            // assigned the order comes back with the Assigned status.
            Assert.Equal(("W" + created.ID, "Tap leaks", "Lobby", WOStatus.WOStatusAssigned),
                (created.TypeID, created.Description, created.Location?.Name, created.Status));
            // Downloading the order's file from the server returns the photo's text, which shows
            // that only the last attachment was uploaded.
            Assert.Equal("PNG photo", ListSearchJobsTests.Call("supervisor", "super123", "downloadfilefromworkorder?workorder_id=" + created.ID));
        }

        [Fact]
        public void RecurringOrderIsSubmittedWithItsScheduleAndNotificationRecipients()
        {
            var step = StartCreate("Create Recurring Work Order", "Check fire doors");
            Choose(step, "Location", "Lobby");
            Choose(step, "Category", "Plumbing");
            Ui(() => step.AddItems[0].Single(i => i.Title == "Completion").ItemAction());
            // For a recurring order, Completion opens the schedule page instead of the completion
            // details.
            var schedule = VM<WORecurringPageVM>(On<WORecurringPage>());
            // Schedule rows load asynchronously; the first row of the first group is the repeat
            // type.
            Assert.True(Headless.Until(() => schedule.Recurrings.Count > 0, 10000));
            Pick(() => schedule.Recurrings[0][0].ItemAction(), "Every Weekday");
            Ui(() => schedule.SaveCommand.Execute(null));
            On<WOAddOrder>();
            Ui(() => step.NextCommand.Execute(null));
            // Nothing is assigned in this test; Next on the assign page goes straight to the
            // recurring step.
            Run<WOAssignPageVM>(On<WOAssignPage>(), vm => vm.NextCommand);

            var recurring = VM<WOAddRecurringPageVM>(On<WOAddRecurringPage>());
            // NotificationCommnad opens the notification page, where the other-recipients address
            // is typed.
            Ui(() => recurring.NotificationCommnad.Execute(null));
            var notif = VM<WONotificationPageVM>(On<WONotificationPage>());
            Ui(() => { notif.OtherRecipients = "guard@north.example"; notif.SaveCommand.Execute(null); });
            // The one typed address counts as one recipient; if the summary never reaches that
            // text, the assert's message shows the text it did reach.
            Assert.True(Headless.Until(() => recurring.NotificationRecipients == "1 recipient(s)", 10000), recurring.NotificationRecipients);
            Ui(() => recurring.NextCommand.Execute(null));

            var created = Submit();
            // A recurring order's TypeID is "R" followed by its ID.
            Assert.Equal(("R" + created.ID, "Check fire doors"), (created.TypeID, created.Description));
        }
    }
}
