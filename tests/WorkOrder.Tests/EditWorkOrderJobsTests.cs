/*
 * Edits existing orders on the detail page the way a user would, then checks the result in two
 * places. One is the server, read directly over HTTP as the supervisor by Stored. The other is the
 * home list's view model, kept in the static home field. OpenDetail signs in, taps the order and
 * by default turns edit mode on; row taps go through Tap, pick lists through Choose, and Done ends
 * edit mode with Save or Revert. Several tests swipe the carousel to a neighbouring order to show
 * that an edit, a file or a delete acts on that order alone. Dialogs are answered one by one
 * through AppHarness.Answer, or by a handler on Headless.Asked that is removed in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using jalneRo.Forms;
using WorkOrder.Components;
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
    // Editing a work order from its detail page (issue 13): fields saved or reverted, completion date, equipment,
    // notification recipients, the file, status changes with notes, and delete; checked on the server and the home list.
    [Collection("Forms")]
    public class EditWorkOrderJobsTests : IDisposable
    {
        /// <summary>
        /// Stops the app after each test, so every OpenDetail starts a fresh harness.
        /// </summary>
        public void Dispose() => AppHarness.Stop();

        /// <summary>
        /// One client for all direct server reads and uploads, shared by every test.
        /// </summary>
        static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Set by OpenDetail and read after the edits to check the list rows; because it is static,
        /// it holds the view model of the most recent sign-in.
        /// </summary>
        static WOHomePageVM home;

        // Signs in to North Campus as `user` (after `seed` has run on the server), taps work order `id` on the home list, and turns on edit when asked.
        static WODetailPage OpenDetail(string id, string user = "admin", string password = "admin123", bool edit = true, Action seed = null)
        {
            AppHarness.Start();
            // seed runs before sign-in, so orders or files it adds are on the server when the home
            // list loads.
            seed?.Invoke();
            // SignIn chooses a site from the server list, so at least one ServerModel must have
            // loaded.
            Assert.True(Headless.Until(() => AppHarness.Find<ListView>()?.ItemsSource?.Cast<ServerModel>().Any() == true, 20000));
            AppHarness.SignIn("North Campus", user, password);
            home = On<WOHomePage>().VM;
            // The home list fills asynchronously after sign-in.
            Assert.True(Headless.Until(() => home.WorkOrders.Any(w => w.ID == id), 20000));
            Ui(() => home.SelectedItemCommand.Execute(home.WorkOrders.First(w => w.ID == id)));
            var page = On<WODetailPage>();
            if (edit)
            {
                // Edit mode is turned on by the same command that Done uses to end it.
                Ui(() => page.VM.EditCommand.Execute(null));
                Assert.True(Headless.Until(() => page.VM.IsEdit, 20000));
            }
            return page;
        }

        static DetailPageItem Row(WODetailPage page, string title)
        {
            // Flattens the groups of rows and takes the first row with this title, or null if none
            // has it.
            DetailPageItem Find() => page.VM.DataItems.SelectMany(g => g).FirstOrDefault(r => r.Title == title);
            // Headless.Until already runs its condition on the UI thread, so there the lookup runs
            // directly; from other threads it is moved onto the UI thread.
            return Headless.IsUiThread ? Find() : Headless.RunOnUi(Find);
        }
        /// <summary>
        /// The row is found first and then selected on the UI thread, as a tap would select it.
        /// </summary>
        static void Tap(WODetailPage page, string title) { var row = Row(page, title); Ui(() => page.VM.ItemSelected(row)); }
        /// <summary>
        /// The detail holds exactly one row of buttons; Single throws if there is none, so a
        /// missing button fails the test here.
        /// </summary>
        static DetailPageItemButton Buttons(WODetailPage page) => Headless.RunOnUi(() => page.VM.DataItems.SelectMany(g => g).OfType<DetailPageItemButton>().Single());

        // Picks `text` on the search page the row opened; back on the detail afterwards.
        static void Choose(WODetailPage page, string text)
        {
            var vm = On<SearchPage>().VM;
            // Selections may be null until the list loads, so the check tolerates null.
            Assert.True(Headless.Until(() => vm.Selections?.Any(s => s.Text == text) == true, 20000));
            Ui(() => vm.SelectedItemCommand.Execute(vm.Selections.First(s => s.Text == text)));
            // Waits to be back on the detail and then for idle, so the row update caused by the
            // choice has been applied.
            Assert.True(Headless.Until(() => Headless.CurrentPage == page, 20000));
            Headless.WaitIdle();
        }

        // Done on the detail page, answered with `choice` (Save or Revert).
        static void Done(WODetailPage page, string choice = "Save")
        {
            // EditCommand in edit mode asks Save or Revert, and the answer is given straight away.
            Ui(() => page.VM.EditCommand.Execute(null));
            AppHarness.Answer(choice);
            // Edit mode and loading must both have ended before anything is checked.
            Assert.True(Headless.Until(() => !page.VM.IsEdit && !page.VM.IsLoading, 20000));
            Headless.WaitIdle();
        }

        // What the server holds (as the supervisor reads it).
        static JsonNode Stored(string id)
        {
            // Requests go under the site's "north" path segment, the same segment the app's calls
            // use.
            var site = AppHarness.ServerUrl.TrimEnd('/') + "/north/";
            // Logs in with a password grant on every read; .Result blocks until the reply arrives,
            // which keeps the helper synchronous.
            var login = Http.PostAsync(site + "oauth2/usercredential", new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = "supervisor", ["password"] = "super123" })).Result;
            var req = new HttpRequestMessage(HttpMethod.Get, site + "api/getworkorderlistbyworkorderid/work_order_id/" + id);
            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", JsonNode.Parse(login.Content.ReadAsStringAsync().Result)["access_token"].ToString());
            // The reply is an array whose first element maps the order's ID to its fields; an
            // empty array gives null, which is how a deleted order shows.
            return JsonNode.Parse(Http.Send(req).Content.ReadAsStringAsync().Result).AsArray().FirstOrDefault()?[id];
        }

        static void EditDescription(WODetailPage page, string text)
        {
            Tap(page, "Description");
            var popup = On<EditDescriptionPopup>();
            // Sets the popup's text and clicks the Button found in the popup to confirm it.
            Ui(() => { popup.Text = text; ((IButtonController)AppHarness.Find<Button>(popup)).SendClicked(); });
            Assert.True(Headless.Until(() => Headless.CurrentPage == page, 20000));
            Headless.WaitIdle();
        }

        [Fact]
        public void EditedDescriptionAndBuildingAreSavedAndShownInTheList()
        {
            var page = OpenDetail("101");
            EditDescription(page, "Sink fixed, washer replaced");
            Tap(page, "Location");      // before the building's locations were ever loaded
            // This location is picked while the first building is still set.
            Choose(page, "Boiler Room");
            Tap(page, "Building");
            Choose(page, "Science Center");
            Tap(page, "Location");
            Choose(page, "Lab A");
            Done(page);

            var wo = Stored("101");
            Assert.Equal("Sink fixed, washer replaced", wo["workorder_description"].ToString());
            // Science Center is stored as building 2 and Lab A as location 21, so the location
            // chosen after the building change replaced the earlier one.
            Assert.Equal("2", wo["workorder_building_id"].ToString());
            Assert.Equal("21", wo["workorder_location_id"].ToString());
            var row = Headless.RunOnUi(() => home.WorkOrders.First(w => w.ID == "101"));
            Assert.Equal("Sink fixed, washer replaced", row.Description);
            // The home list row has the new description and building name without a reload.
            Assert.Equal("Science Center", row.Building.Name);

            // the description of the order before it, edited next, is that order's alone
            var carousel = Headless.RunOnUi(() => (CarouselPage)page.Parent);
            Ui(() => carousel.CurrentPage = carousel.Children[carousel.Children.IndexOf(page) - 1]);   // swipe right
            var other = Headless.RunOnUi(() => (WODetailPage)carousel.CurrentPage);
            Ui(() => other.VM.EditCommand.Execute(null));
            Assert.True(Headless.Until(() => other.VM.IsEdit, 20000));
            // The neighbouring order is put into edit mode first, because EditDescription taps a
            // row that opens the popup.
            EditDescription(other, "Windows too");
            Assert.Equal("Windows too", Row(other, "Description").Text);
            // The first page's description must still be the saved text after the neighbour is
            // edited.
            Assert.Equal("Sink fixed, washer replaced", Row(page, "Description").Text);
        }

        [Fact]
        public void RevertRestoresTheEditedFields()
        {
            var page = OpenDetail("101");
            EditDescription(page, "Something else");
            Tap(page, "Building");
            Choose(page, "Science Center");
            // Revert ends edit mode without saving.
            Done(page, "Revert");

            // Revert restores all three edited rows to their original values.
            Assert.Equal("Leaking sink in lobby restroom", Row(page, "Description").Text);
            Assert.Equal("Main Hall", Row(page, "Building").Text);
            Assert.Equal("Lobby", Row(page, "Location").Text);
            // The server still has the original description, so nothing was saved.
            Assert.Equal("Leaking sink in lobby restroom", Stored("101")["workorder_description"].ToString());
        }

        [Fact]
        public void SaveWithTheRequiredLocationLeftEmptyIsRefused()
        {
            var page = OpenDetail("101");
            Tap(page, "Building");
            Choose(page, "Science Center");
            // With the building changed and no location chosen for it, Save must be refused.
            Ui(() => page.VM.EditCommand.Execute(null));
            AppHarness.Answer("Save");
            Assert.Equal("Location is required", AppHarness.Answer("OK").Message);
            // After the refusal edit mode stays on, and the server keeps building 1.
            Assert.True(page.VM.IsEdit);
            Assert.Equal("1", Stored("101")["workorder_building_id"].ToString());
        }

        [Fact]
        public void CompletionDatesAreSaved()
        {
            var page = OpenDetail("101");
            Tap(page, "Completion");
            var completion = On<WOAddDetail>();
            Ui(() =>
            {
                // The first two date rows are the calendar date and the completion date, and the
                // first time row is the start time; these match the three server fields checked
                // below.
                var dates = completion.VM.CompletionItems[0].OfType<DateCompletionModel>().ToList();
                dates[0].Date = new DateTime(2026, 12, 20);
                dates[1].Date = new DateTime(2026, 12, 22);
                completion.VM.CompletionItems[1].OfType<TimeCompletionModel>().First().Time = new TimeSpan(9, 30, 0);
                completion.VM.DoneCommand.Execute(null);
            });
            // DoneCommand returns to the detail page, still in edit mode, before Done saves.
            Assert.True(Headless.Until(() => Headless.CurrentPage == page, 20000));
            Done(page);

            var wo = Stored("101");
            // The server stores dates with a midnight time and the start time as hours, minutes
            // and seconds.
            Assert.Equal("2026-12-20 00:00:00", wo["workorder_calendar_date"].ToString());
            Assert.Equal("2026-12-22 00:00:00", wo["workorder_date_completion"].ToString());
            Assert.Equal("09:30:00", wo["scheduled_maintenance_scheduled_time_start"].ToString());
        }

        [Fact] // on an equipment order that has no equipment yet (107)
        public void EquipmentTypeAndItemAreSaved()
        {
            // The seeded order takes ID 107, has no equipment yet, and is opened by the
            // supervisor.
            var page = OpenDetail("107", "supervisor", "super123", seed: () => ListSearchJobsTests.Call("supervisor", "super123", "saveworkorder",
                new Dictionary<string, string> { ["description"] = "Chiller check", ["building_id"] = "1", ["location_id"] = "12", ["category_of_request_id"] = "3", ["sm_is_scheduled"] = "2" }));
            Tap(page, "Equip Type");
            Choose(page, "Air handlers");
            Tap(page, "Equipment");
            Choose(page, "Rooftop Unit");
            Done(page);

            // Rooftop Unit is stored as equipment 2, and the row shows its name after the save.
            Assert.Equal("2", Stored("107")["workorder_equipment_id"].ToString());
            Assert.Equal("Rooftop Unit", Row(page, "Equipment").Text);
        }

        [Fact]
        public void NotificationRecipientsAreSaved()
        {
            var page = OpenDetail("101", "supervisor", "super123");
            Tap(page, "Notifications");
            var notif = On<WONotificationPage>();
            // Opens a SelectionPage of people who can be notified; the page's MData list loads
            // asynchronously.
            Ui(() => notif.VM.AddSendTo.Execute(false));
            var send = On<SelectionPage>();
            Assert.True(Headless.Until(() => send.VM.MData.Any(), 20000));
            // Ticks one person and confirms, which returns to the notification page.
            Ui(() => { send.VM.MData.First(s => s.Text == "Alan Admin").IsSelected = true; send.VM.DoneCommand.Execute(null); });
            Assert.True(Headless.Until(() => Headless.CurrentPage == notif, 20000));
            // The other-recipients address is typed before saving the notification page.
            Ui(() => { notif.VM.OtherRecipients = "boss@example.com"; notif.VM.SaveCommand.Execute(null); });
            Assert.True(Headless.Until(() => Headless.CurrentPage == page, 20000));
            Done(page);

            var wo = Stored("101");
            // The chosen person is stored as the quoted ID "4" inside the serialized admin ids.
            Assert.Contains("\"4\"", wo["workorder_admin_ids"].ToString());
            Assert.Equal("boss@example.com", wo["workorder_other_recipients"].ToString());
            // One selected person and one other-recipients address make two recipients.
            Assert.Equal("2 recipient(s)", Row(page, "Notifications").Text);
        }

        // Attaches a file to order `id` on the server, as its requester does from elsewhere.
        static void Attach(string id, string name, byte[] bytes)
        {
            // Logs in as the requester and uploads the bytes under the form fields workorder_id
            // and uploadFile; the reply is not checked, and the test finds the file through the
            // app instead.
            var site = AppHarness.ServerUrl.TrimEnd('/') + "/north/";
            var login = Http.PostAsync(site + "oauth2/usercredential", new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = "requester", ["password"] = "req123" })).Result;
            var req = new HttpRequestMessage(HttpMethod.Post, site + "api/addfiletoworkorder") { Content = new MultipartFormDataContent { { new StringContent(id), "workorder_id" }, { new ByteArrayContent(bytes), "uploadFile", name } } };
            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", JsonNode.Parse(login.Content.ReadAsStringAsync().Result)["access_token"].ToString());
            Http.Send(req);
        }

        [Fact] // 102, the requester's other order, holds a file of the same name
        public void FileIsUploadedListedOpenedSharedAndRemoved()
        {
            // These bytes are the local file; the file seeded on 102 has the same bytes with a
            // zero byte added, so the two downloads can be told apart.
            var png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");
            var page = OpenDetail("101", "requester", "req123", edit: false, seed: () => Attach("102", "leak.png", png.Append((byte)0).ToArray()));
            var offUi = new List<string>();     // the page's bound properties that changed off the UI thread (a phone's views allow none)
            page.VM.PropertyChanged += (s, e) => { if (!Headless.IsUiThread) offUi.Add(e.PropertyName); };
            var path = Path.Combine(AppHarness.DataFolder, "leak.png");
            File.WriteAllBytes(path, png);
            // Answers every dialog: a text prompt with the path, a list offering Pick File with
            // that choice, and anything else with its first choice. The lambda reads the variable
            // path each time, so it answers with pipe.png once path is reassigned below.
            void Reply(Dialog d) => d.Reply(d.TakesText ? path : d.Choices.Contains("Pick File") ? "Pick File" : d.Choices[0]);
            Headless.Asked += Reply;
            try
            {
                Tap(page, "File");
                // Outside edit mode the picked file is uploaded at once, so the row shows its name
                // and the server records it.
                Assert.True(Headless.Until(() => Row(page, "File")?.Text == "leak.png", 20000));
            }
            finally { Headless.Asked -= Reply; }
            Headless.WaitIdle();
            Assert.Equal("leak.png", Stored("101")["uploaded_file_filename"].ToString());

            var carousel = Headless.RunOnUi(() => (CarouselPage)page.Parent);
            Ui(() => carousel.CurrentPage = carousel.Children[carousel.Children.IndexOf(page) - 1]);   // swipe right, to 102
            var other = Headless.RunOnUi(() => (WODetailPage)carousel.CurrentPage);
            // 102 shows a file of the same name.
            Assert.True(Headless.Until(() => Row(other, "File")?.Text == "leak.png", 20000));
            Ui(() => ((DeletableDetailPageItemAction)Row(other, "File")).DownloadCommand.Execute(null));
            // Downloading 102's file gives its own bytes, including the added zero byte, not the
            // file just uploaded to 101.
            Assert.Equal(png.Append((byte)0), File.ReadAllBytes(On<WOViewImagePage>().VM.ImagePath));
            Ui(() => other.Navigation.PopAsync());
            // Back on 101 before its own file is opened.
            Ui(() => carousel.CurrentPage = page);
            Assert.True(Headless.Until(() => Headless.CurrentPage == page, 20000));

            var file = (DeletableDetailPageItemAction)Row(page, "File");
            // This user can delete the file on 101.
            Assert.True(file.CanDeleteFile);
            Ui(() => file.DownloadCommand.Execute(null));
            var image = On<WOViewImagePage>();
            Assert.Equal("leak.png", image.Title);
            // The image page is titled with the file name and opens the same bytes that were
            // uploaded.
            Assert.Equal(png, File.ReadAllBytes(image.VM.ImagePath));
            var shared = new List<string>();
            void Record(string kind, string text) { if (kind == "intent") shared.Add(text); }
            Headless.Recorded += Record;
            // Sharing is seen through the intents the harness records; the handler is removed in
            // finally.
            try { Ui(() => image.VM.ShareCommand.Execute(null)); Headless.WaitIdle(); }
            finally { Headless.Recorded -= Record; }
            // Shared as an image/png stream whose content URI ends in the file name.
            Assert.Contains(shared, s => s.Contains("type=image/png") && s.Contains("STREAM=content://com.melrivex.rwo.fileprovider/leak.png"));
            Ui(() => page.Navigation.PopAsync());
            Assert.True(Headless.Until(() => Headless.CurrentPage == page, 20000));

            Ui(() => file.DeleteCommand.Execute(null));
            // After the delete the row shows "---", and the server's file ID becomes 0.
            Assert.True(Headless.Until(() => Row(page, "File")?.Text == "---", 20000));
            Headless.WaitIdle();
            Assert.Equal("0", Stored("101")["wo_uploaded_file_id"].ToString());

            // in edit mode the file picked is uploaded by the save
            File.WriteAllBytes(path = Path.Combine(AppHarness.DataFolder, "pipe.png"), png);
            Ui(() => page.VM.EditCommand.Execute(null));
            Assert.True(Headless.Until(() => page.VM.IsEdit, 20000));
            Headless.Asked += Reply;
            try { Tap(page, "File"); Assert.True(Headless.Until(() => Row(page, "File")?.Text == "pipe.png", 20000)); }
            finally { Headless.Asked -= Reply; }
            // Done with Save uploads the file picked in edit mode.
            Done(page);
            Assert.Equal("pipe.png", Stored("101")["uploaded_file_filename"].ToString());
            Assert.Equal("pipe.png", Row(page, "File").Text);
            // No bound property of the page changed off the UI thread across all the steps above.
            Assert.Empty(offUi);
        }

        // The approve/reject button, its notes saved; then the status on the server and the home row.
        static void ChangeStatusWithNotes(WODetailPage page, Func<DetailPageItemButton, System.Windows.Input.ICommand> button, string notes)
        {
            var buttons = Buttons(page);
            // The button may ask for confirmation first or go straight to the notes box, so the
            // wait accepts either one.
            Ui(() => button(buttons).Execute(null));
            Assert.True(Headless.Until(() => page.VM.ShowStatusNotes || Headless.Open.Count > 0, 20000));
            // Yes is answered only when a dialog came before the notes box.
            if (!page.VM.ShowStatusNotes) AppHarness.Answer("Yes");
            Assert.True(Headless.Until(() => page.VM.ShowStatusNotes, 20000));
            // Sets the notes and confirms them with the command's true parameter.
            Ui(() => { page.VM.StatusNotes = notes; page.VM.StatusNotesCommand.Execute(true); });
            // The change is finished when the notes box has closed and loading has stopped.
            Assert.True(Headless.Until(() => !page.VM.ShowStatusNotes && !page.VM.IsLoading, 20000));
            Headless.WaitIdle();
        }

        [Fact]
        public void ApproveWithANoteChangesTheStatusAndTheListRow()
        {
            var page = OpenDetail("101", "supervisor", "super123", edit: false);
            // The supervisor sees Reject and Approve on order 101.
            Assert.Equal(("Reject", "Approve"), (Buttons(page).NegativeTitle, Buttons(page).PositiveTitle));
            ChangeStatusWithNotes(page, b => b.PositiveCommand, "Go ahead");

            var wo = Stored("101");
            // The server stores status 2, with the note on the first entry of the order's routes.
            Assert.Equal("2", wo["workorder_status"].ToString());
            Assert.Equal("Go ahead", wo["workorder_routes"][0]["wor_notes"].ToString());
            var row = Headless.RunOnUi(() => home.WorkOrders.First(w => w.ID == "101"));
            Assert.Equal("APPROVED", row.TextStatus);
            // The home row takes the app's colour for the approved status without a reload.
            Assert.Equal(AppUtils.WoColor(WOStatus.WOStatusApproved).ToHex(), row.ColorStatus);
            // After approval the positive button moves on to Assign.
            Assert.Equal("Assign", Buttons(page).PositiveTitle);
        }

        [Fact]
        public void RejectWithANoteChangesTheStatusAndTheListRow()
        {
            var page = OpenDetail("105", "admin", "admin123", edit: false);
            ChangeStatusWithNotes(page, b => b.NegativeCommand, "Not needed");

            var wo = Stored("105");
            // A rejection note is stored in the order's own notes field, not on a route.
            Assert.Equal("Not needed", wo["workorder_notes"].ToString());
            var row = Headless.RunOnUi(() => home.WorkOrders.First(w => w.ID == "105"));
            Assert.Equal("REJECTED", row.TextStatus);
            Assert.Equal(AppUtils.WoColor(WOStatus.WOStatusRejected).ToHex(), row.ColorStatus);
            Assert.Equal(((int)WOStatus.WOStatusRejected).ToString(), wo["workorder_status"].ToString());

            // activated again (no notes asked): the page changes only on the UI thread, as a phone's views need
            var offUi = new List<string>();
            page.VM.PropertyChanged += (s, e) => { if (!Headless.IsUiThread) offUi.Add(e.PropertyName); };
            var buttons = Buttons(page);
            Assert.Equal("Activate", buttons.PositiveTitle);
            Ui(() => buttons.PositiveCommand.Execute(null));
            // Activating sets the status row back to NEW without asking for notes.
            Assert.True(Headless.Until(() => Row(page, "Status")?.Text == "NEW", 20000));
            Headless.WaitIdle();
            // The server also stores the New status.
            Assert.Equal(((int)WOStatus.WOStatusNew).ToString(), Stored("105")["workorder_status"].ToString());
            Assert.Empty(offUi);
        }

        [Fact]
        public void DeleteRemovesTheWorkOrderFromTheList()
        {
            // the requester's 107 comes between 102 and 101, and goes first, after 101 has been seen
            var page = OpenDetail("101", "requester", "req123", edit: false, seed: () => ListSearchJobsTests.Call("requester", "req123", "saveworkorder",
                new Dictionary<string, string> { ["description"] = "Door sticks", ["building_id"] = "1" }));
            // The negative button opens a menu; Remove WO is chosen and then confirmed with Yes,
            // and the success alert names the deleted ID.
            void Delete(WODetailPage p, string id)
            {
                var buttons = Buttons(p);
                Ui(() => buttons.NegativeCommand.Execute(null));
                AppHarness.Answer("Remove WO");
                AppHarness.Answer("Yes");
                Assert.Equal($"Delete WorkOrder #{id} successfully.", AppHarness.Answer("OK").Message);
                Headless.WaitIdle();
            }
            var carousel = Headless.RunOnUi(() => (CarouselPage)page.Parent);
            // The seeded 107 sits just before 101 in the carousel, so this swipe reaches it.
            Ui(() => carousel.CurrentPage = carousel.Children[carousel.Children.IndexOf(page) - 1]);   // swipe right, to 107
            Delete(Headless.RunOnUi(() => (WODetailPage)carousel.CurrentPage), "107");
            // Returns to 101, which must still be there after 107 was deleted.
            Ui(() => carousel.CurrentPage = page);
            Delete(page, "101");

            Assert.Null(Stored("101"));
            // Rows without an ID are left out, so only the orders are compared.
            var ids = Headless.RunOnUi(() => home.WorkOrders.Select(w => w.ID).Where(i => i != null).ToList());
            // Only 102 remains, so both deletes reached the home list.
            Assert.Equal(new[] { "102" }, ids);
        }
    }
}
