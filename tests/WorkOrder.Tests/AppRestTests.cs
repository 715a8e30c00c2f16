using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WorkOrder.Model;
using WorkOrder.ViewModel;
using WorkOrder.ViewModel.Home;
using WorkOrder.Views.Home;
using WorkOrder.Views.Main;
using WorkOrder.Views.SearchWorkOrder;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace WorkOrder.Tests
{
    // The real App as the device starts it (headless platform, empty data folder) against the server
    // stand-in: the start page, the side menu's profile, About and log out, the view-by page and step
    // one of creating a work order.
    [Collection("Forms")]
    public class AppRestTests : IAsyncLifetime
    {
        Microsoft.AspNetCore.Builder.WebApplication server;

        public async Task InitializeAsync()
        {
            server = WorkOrderServer.Server.Build("--urls=http://127.0.0.1:0");
            await server.StartAsync();
            Environment.SetEnvironmentVariable("WORKORDER_SERVER", server.Urls.First());
            var data = Path.Combine(Path.GetTempPath(), "wo-app-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("WORKORDER_DATA", data);
            DependencyService.Register<jalneRo.Services.IAppServices, DeviceServices>();
        }

        public async Task DisposeAsync() => await server.DisposeAsync();

        // TEMP until the device entry exists: what MainActivity registers for the app's version.
        public class DeviceServices : jalneRo.Services.IAppServices, jalneRo.Services.IAppInfo
        {
            public string PathCombine(string path) => path;
            public void ShareFile(string filePath, string message) { }
            public void SaveImageToGallery(string path, Action<string> onError = null) { }
            public void Log(string message, string tag = null) { }
            public jalneRo.Services.IAppInfo AppInfo => this;
            public string AppDisplayName => "app";
            public string AppPackageID => "app";
            public string VersionName => "1.0";
            public int VersionCode => 1;
        }

        static T VM<T>(Page page) => (T)page.BindingContext;

        static void Ui(Action action) => Headless.RunOnUi(() => { action(); return Task.CompletedTask; });

        static Application Start()
        {
            var app = Headless.Load(() => new App());
            Assert.True(Headless.Until(() => Headless.CurrentPage is WOServerPage, 20000));
            return app;
        }

        // From the site list to the home page as the user "supervisor" of North Campus.
        static void SignIn(string user = "supervisor", string password = "super123")
        {
            Start();
            var serverVM = VM<WOServerPageVM>(Headless.CurrentPage);
            Assert.True(Headless.Until(() => serverVM.Servers.Any(s => s.ClientSiteName == "North Campus"), 20000));
            Ui(() => serverVM.ItemSelectedCommand.Execute(serverVM.Servers.First(s => s.ClientSiteName == "North Campus")));
            Assert.True(Headless.Until(() => Headless.CurrentPage is WOLoginPage, 20000));
            var login = VM<WOLoginPageVM>(Headless.CurrentPage);
            Ui(() => { login.UserName = user; login.Password = password; login.LoginCommand.Execute(null); });
            Assert.True(Headless.Until(() => Application.Current.MainPage is WOMasterPage, 20000));
        }

        [Fact]
        public void FirstStartShowsTheWelcomePageThenTheSiteList()
        {
            var app = Headless.Load(() => new App());
            Assert.IsType<WelcomePage>(Headless.RunOnUi(() => ((NavigationPage)app.MainPage).RootPage));
            Assert.True(Headless.Until(() => Headless.CurrentPage is WOServerPage, 20000));
        }

        [Fact]
        public void MenuShowsUserAndRoleAboutShowsSiteAndLogoutReturnsToLogin()
        {
            SignIn();
            var master = Headless.RunOnUi(() => (WOMasterPage)Application.Current.MainPage);
            var menu = VM<WOUserDetailVM>(master.Master);
            Ui(() => menu.LoadCommand.Execute(null));
            Assert.Equal(("Sam Super", "supervisor"), (menu.User.FullName, menu.RoleName));

            Ui(() => menu.AboutCommand.Execute(null));
            Assert.True(Headless.Until(() => Headless.CurrentPage is AboutPage, 10000));
            Assert.Equal("North Campus", VM<AboutPageVM>(Headless.CurrentPage).Server);

            Ui(() => menu.LogoutCommand.Execute(null));
            Assert.True(Headless.Until(() => Headless.CurrentPage is WOLoginPage, 10000));
        }

        static Entry[] Entries(TableView table) => table.Root.SelectMany(section => section)
            .OfType<ViewCell>().SelectMany(cell => Descendants(cell.View)).OfType<Entry>().ToArray();

        static System.Collections.Generic.IEnumerable<Element> Descendants(Element e) =>
            new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Descendants));

        [Fact]
        public void ViewByIdRangeReplacesTheSingleIdAndIsHandedBackOnDone()
        {
            Start();
            WOViewByModel chosen = null;
            var page = Headless.RunOnUi(() =>
            {
                var p = new WOViewBy(2);
                p.OnResponse += m => chosen = m;
                Headless.CurrentPage.Navigation.PushAsync(p);
                return p;
            });
            Assert.True(Headless.Until(() => Headless.CurrentPage == page, 5000));
            var entries = Headless.RunOnUi(() => Entries((TableView)((AbsoluteLayout)page.Content).Children[0]));
            Ui(() => entries[0].Text = "7");
            Ui(() => { entries[1].Text = "10"; entries[2].Text = "20"; });
            Ui(() => page.ToolbarItems.Single(t => t.Text == "Done").Command.Execute(null));

            Assert.Equal((null, "10", "20", true), (chosen.WoID, chosen.WoIDFrom, chosen.WoIDTo, chosen.UseContextRange));
        }

        // Waits for an open dialog and answers it; returns what it said.
        static string Answer(string reply)
        {
            Assert.True(Headless.Until(() => Headless.Open.Count > 0, 10000));
            var dialog = Headless.RunOnUi(() => Headless.Open[0]);
            dialog.Reply(reply ?? dialog.Choices?.FirstOrDefault());
            Assert.True(Headless.Until(() => !Headless.Open.Contains(dialog), 5000));
            return dialog.Message;
        }

        // Runs what opens a pick list, picks the first row whose text starts with choice, and waits to be back.
        static void Pick(Action open, string choice)
        {
            var before = Headless.CurrentPage;
            Ui(open);
            Assert.True(Headless.Until(() => Headless.CurrentPage is jalneRo.Forms.SearchPage, 10000));
            var list = Headless.RunOnUi(() => Headless.CurrentPage.FindByName<ListView>("SearchList"));
            jalneRo.Model.SelectionModel Row() => list.ItemsSource?.Cast<jalneRo.Model.SelectionModel>().FirstOrDefault(m => m.Text?.StartsWith(choice) == true);
            Assert.True(Headless.Until(() => Row() != null, 10000));
            Ui(() => list.SelectedItem = Row());
            Assert.True(Headless.Until(() => Headless.CurrentPage == before, 10000));
        }

        static void Choose(WOAddOrderVM vm, string row, string choice) => Pick(() => vm.AddItems[0].Single(i => i.Title == row).ItemAction(), choice);

        [Fact]
        public void CreateRegularWorkOrderRefusesAMissingFieldThenSubmitsWithWorkerMaterialNoteAndFile()
        {
            SignIn();
            var home = Headless.RunOnUi(() => (WOHomePageVM)Headless.CurrentPage.BindingContext);
            Ui(() => home.AddCommand.Execute(null));
            Answer("Create Regular Work Order");
            Assert.True(Headless.Until(() => Headless.CurrentPage is Views.AddOrder.WOAddOrder, 10000));
            var step = VM<WOAddOrderVM>(Headless.CurrentPage);

            Ui(() => step.AddItems[0].Single(i => i.Title == "Description").TextValue = "Tap leaks");
            Choose(step, "Building", "Main Hall");
            Ui(() => step.NextCommand.Execute(null));
            Assert.Equal("Location is required", Answer(null));
            Choose(step, "Location", "Lobby");
            Choose(step, "Category", "Plumbing");
            Ui(() => step.AddItems[0].Single(i => i.Title == "Completion").ItemAction());
            Assert.True(Headless.Until(() => Headless.CurrentPage is Views.AddOrder.WOAddDetail, 10000));
            Ui(() => VM<WOAddDetailVM>(Headless.CurrentPage).DoneCommand.Execute(null));
            Assert.True(Headless.Until(() => Headless.CurrentPage is Views.AddOrder.WOAddOrder, 10000));
            Ui(() => step.NextCommand.Execute(null));
            Assert.True(Headless.Until(() => Headless.CurrentPage is Views.AddOrder.WOAssignPage, 10000));
            var assign = VM<WOAssignPageVM>(Headless.CurrentPage);

            Ui(() => assign.AddStaffCommand.Execute(null));
            Assert.True(Headless.Until(() => Headless.CurrentPage is Views.AddOrder.WOStaffDetailPage, 10000));
            var staff = VM<WOStaffDetailVM>(Headless.CurrentPage);
            Pick(() => staff.ChooseStaffCommand.Execute(null), "");
            Ui(() => staff.AddCommand.Execute(null));
            Assert.True(Headless.Until(() => Headless.CurrentPage is Views.AddOrder.WOAssignPage, 10000));

            Ui(() => assign.AddMaterialCommand.Execute(null));
            Assert.True(Headless.Until(() => Headless.CurrentPage is Views.AddOrder.WOMaterialDetailPage, 10000));
            var material = VM<WOMaterialDetailVM>(Headless.CurrentPage);
            Ui(() => { material.Material = "Washer"; material.Cost = "12.5"; });
            Pick(() => material.ExpenseCommand.Execute(null), "");
            Ui(() => material.AddCommand.Execute(null));
            Assert.True(Headless.Until(() => Headless.CurrentPage is Views.AddOrder.WOAssignPage, 10000));
            Assert.Equal((1, 1), (assign.Staffs.Count, assign.Materials.Count));

            Ui(() => assign.NextCommand.Execute(null));
            Assert.True(Headless.Until(() => Headless.CurrentPage is Views.AddOrder.WOAddNotesPage, 10000), Headless.CurrentPage?.GetType().Name);
            var notes = VM<WOAddNotesVM>(Headless.CurrentPage);
            var file = Path.Combine(Path.GetTempPath(), "wo-photo-" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(file, new byte[] { 137, 80, 78, 71 });
            Ui(() => { notes.PostNotes = "Bring a ladder"; notes.AttachCommand.Execute(null); });
            Answer("Pick File");
            Answer(file);
            Assert.True(Headless.Until(() => notes.FilePath != null, 10000));
            Ui(() => notes.SubmitCommand.Execute(null));
            var done = Answer(null);
            Assert.StartsWith("You have successfully create new Work Order with ID", done);
            var id = done.Split(' ').Last();

            Model.WorkOrder Created() => (Headless.CurrentPage?.BindingContext as WOHomePageVM)?.WorkOrders.FirstOrDefault(w => w.ID == id);
            Assert.True(Headless.Until(() => Created() != null, 20000));
            var created = Headless.RunOnUi(Created);
            Assert.Equal(("Tap leaks", "Lobby", WOStatus.WOStatusAssigned), (created.Description, created.Location?.Name, created.Status));
        }

        [Fact]
        public void CreateRecurringWorkOrderWithScheduleAndNotifications()
        {
            SignIn();
            var home = Headless.RunOnUi(() => (WOHomePageVM)Headless.CurrentPage.BindingContext);
            Ui(() => home.AddCommand.Execute(null));
            Answer("Create Recurring Work Order");
            Assert.True(Headless.Until(() => Headless.CurrentPage is Views.AddOrder.WOAddOrder, 10000));
            var step = VM<WOAddOrderVM>(Headless.CurrentPage);
            Ui(() => step.AddItems[0].Single(i => i.Title == "Description").TextValue = "Check fire doors");
            Choose(step, "Building", "Main Hall");
            Choose(step, "Location", "Lobby");
            Choose(step, "Category", "Plumbing");

            Ui(() => step.AddItems[0].Single(i => i.Title == "Completion").ItemAction());
            Assert.True(Headless.Until(() => Headless.CurrentPage is Views.EditWorkOrder.WORecurringPage, 10000));
            var schedule = VM<WORecurringPageVM>(Headless.CurrentPage);
            Assert.True(Headless.Until(() => schedule.Recurrings.Count > 0, 10000));
            Pick(() => schedule.Recurrings[0][0].ItemAction(), "Every Weekday");
            Ui(() => schedule.SaveCommand.Execute(null));
            Assert.True(Headless.Until(() => Headless.CurrentPage is Views.AddOrder.WOAddOrder, 10000), string.Join("|", Headless.Open));
            Ui(() => step.NextCommand.Execute(null));
            Assert.True(Headless.Until(() => Headless.CurrentPage is Views.AddOrder.WOAssignPage, 10000));
            Ui(() => VM<WOAssignPageVM>(Headless.CurrentPage).NextCommand.Execute(null));

            Assert.True(Headless.Until(() => Headless.CurrentPage is Views.AddOrder.WOAddRecurringPage, 10000), Headless.CurrentPage?.GetType().Name);
            var recurring = VM<WOAddRecurringPageVM>(Headless.CurrentPage);
            Ui(() => recurring.NotificationCommnad.Execute(null));
            Assert.True(Headless.Until(() => Headless.CurrentPage is Views.EditWorkOrder.WONotificationPage, 10000));
            var notif = VM<WONotificationPageVM>(Headless.CurrentPage);
            Ui(() => { notif.OtherRecipients = "guard@north.example"; notif.SaveCommand.Execute(null); });
            Assert.True(Headless.Until(() => recurring.NotificationRecipients == "1 recipient(s)", 10000), recurring.NotificationRecipients);
            Ui(() => recurring.NextCommand.Execute(null));

            Assert.True(Headless.Until(() => Headless.CurrentPage is Views.AddOrder.WOAddNotesPage, 10000));
            Ui(() => VM<WOAddNotesVM>(Headless.CurrentPage).SubmitCommand.Execute(null));
            var done = Answer(null);
            Assert.StartsWith("You have successfully create new Work Order with ID", done);
            var id = done.Split(' ').Last();
            Model.WorkOrder Created() => (Headless.CurrentPage?.BindingContext as WOHomePageVM)?.WorkOrders.FirstOrDefault(w => w.ID == id);
            Assert.True(Headless.Until(() => Created() != null, 20000));
            Assert.Equal(("R" + id, "Check fire doors"), Headless.RunOnUi(() => (Created().TypeID, Created().Description)));
        }
    }
}
