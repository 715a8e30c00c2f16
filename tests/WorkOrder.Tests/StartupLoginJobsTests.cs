/*
 * Walks the start-up and login flow as a new user would, against the in-process server: picking a
 * site, password and Google login, forgot password, change server, the side menu, About, logout
 * and token expiry. Small helpers walk the current page's element tree on the UI thread, find
 * controls by type and text, and raise clicks and taps as a user would. Most helpers wait with
 * Headless.Until and then Headless.WaitIdle, so asynchronous loads and navigation finish before
 * anything is asserted. AppHarness.Restart checks what survives a restart through the app's stored
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalneRo.Controls;
using WorkOrder.Model;
using WorkOrder.Views.EditWorkOrder;
using WorkOrder.Views.Home;
using WorkOrder.Views.Main;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

using static WorkOrder.Tests.AppHarness;

namespace WorkOrder.Tests
{
    // Issue 10: start-up and routing, pick a site, log in (password, Google), forgot password, change server,
    // profile, About, log out; as a new user does it on the phone (AppHarness) against the server stand-in.
    [Collection("Forms")]
    public class StartupLoginJobsTests : IDisposable
    {
        public void Dispose() => AppHarness.Stop();


        /// <summary>
        /// Walks depth-first and yields each element before its children, so Texts returns labels
        /// in tree order. A TableView's cells are not reached through LogicalChildren, so its
        /// sections are entered directly and the View of each ViewCell is taken instead.
        /// </summary>
        static IEnumerable<Element> All(Element e) => new[] { e }.Concat((e is TableView t
            ? t.Root.SelectMany(s => s).OfType<ViewCell>().Select(c => (Element)c.View)
            : ((IElementController)e).LogicalChildren).SelectMany(All));

        /// <summary>
        /// First throws when nothing matches, which makes a missing control fail the test at once.
        /// </summary>
        static T Find<T>(Func<T, bool> match) where T : Element => Headless.RunOnUi(() => All(Headless.CurrentPage).OfType<T>().First(match));

        static string[] Texts() => Headless.RunOnUi(() => All(Headless.CurrentPage).OfType<Label>().Select(l => l.Text).ToArray());

        /// <summary>
        /// The button is matched by its exact text, and the click is raised on the UI thread
        /// through Ui from the static AppHarness import.
        /// </summary>
        static void Tap(string text) { var b = Find<Button>(x => x.Text == text); Ui(() => ((IButtonController)b).SendClicked()); }

        /// <summary>
        /// Waits up to 20 seconds for the page type, then for idle.
        /// </summary>
        static bool Shows<T>() => Headless.Until(() => Headless.CurrentPage is T, 20000) && Headless.WaitIdle();

        static void PickSite(string name)
        {
            var list = Find<ListView>(_ => true);
            // The site list fills asynchronously, so the test waits for the name to appear before
            // selecting it.
            Assert.True(Headless.Until(() => list.ItemsSource.Cast<ServerModel>().Any(s => s.ClientSiteName == name), 20000));
            // Selecting the item is what opens the login page; Single fails if two sites share the
            // name.
            Ui(() => list.SelectedItem = list.ItemsSource.Cast<ServerModel>().Single(s => s.ClientSiteName == name));
            Assert.True(Shows<WOLoginPage>());
        }

        static void Login(string user, string password)
        {
            // The entries are found by their x:Name on the current page.
            Ui(() => { Headless.CurrentPage.FindByName<Entry>("txtUserName").Text = user; Headless.CurrentPage.FindByName<Entry>("PasswordEntry").Text = password; });
            Tap("Login");
        }

        /// <summary>
        /// Home counts only when the root is the master page and the home page is the one shown.
        /// </summary>
        static bool ShowsHome() => Headless.Until(() => Application.Current.MainPage is WOMasterPage && Headless.CurrentPage is WOHomePage, 20000) && Headless.WaitIdle();

        static void SignIn() { AppHarness.Start(); PickSite("North Campus"); Login("supervisor", "super123"); Assert.True(ShowsHome()); }

        static void Menu(string action)
        {
            // Opening the flyout is expected to show WOUserDetail.
            Ui(() => ((MasterDetailPage)Application.Current.MainPage).IsPresented = true);
            Assert.True(Shows<WOUserDetail>());
            // A null action only opens the menu, for tests that read it.
            if (action == null) return;
            var b = Find<FlatButton>(f => f.Title == action);
            // A FlatButton reacts through its single TapGestureRecognizer, so the tap is sent
            // there instead of a click.
            Ui(() => b.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(b));
        }

        [Fact] // J1: the picked site is stored, so the next start opens its login page
        public void StartWithAStoredSiteOpensItsLoginPage()
        {
            AppHarness.Start();
            PickSite("North Campus");
            // Restart returns the first page after the app starts again from what it stored.
            Assert.IsType<WOLoginPage>(AppHarness.Restart());
            Assert.Contains("North Campus", Texts());
        }

        [Fact] // J2
        public void SearchTextFiltersTheSitesAndATapOpensLoginForThatSite()
        {
            AppHarness.Start();
            // The lowercase query must still match South Campus, so the filter ignores case.
            Ui(() => Headless.CurrentPage.FindByName<SearchBar>("QueryBar").Text = "south");
            var list = Find<ListView>(_ => true);
            Assert.True(Headless.Until(() => list.ItemsSource.Cast<ServerModel>().Select(s => s.ClientSiteName).SequenceEqual(new[] { "South Campus" }), 10000));
            PickSite("South Campus");
            Assert.Contains("South Campus", Texts());
        }

        [Fact] // J3
        public void WrongPasswordIsRefusedTheRightOneOpensHomeAndTheSessionLastsARestart()
        {
            AppHarness.Start();
            PickSite("North Campus");
            Login("supervisor", "wrong");
            // Answer replies OK to the next dialog and returns it, so its message can be checked.
            Assert.Equal("Invalid username or password.", AppHarness.Answer("OK").Message);
            Login("supervisor", "super123");
            Assert.True(ShowsHome());
            Assert.IsType<WOHomePage>(AppHarness.Restart());
        }

        [Fact] // J4
        public void GoogleSignInWithASeededUsersAccountOpensHome()
        {
            AppHarness.Start();
            PickSite("North Campus");
            Tap("Login with SOLRETOR ID");
            // Google sign-in appears as a dialog titled Google; the answer is the account address
            // of a user the server already knows.
            Assert.Equal("Google", AppHarness.NextDialog().Title);
            AppHarness.Answer("sam.super@north.example");
            Assert.True(ShowsHome());
        }

        [Fact] // J5
        public void ForgotPasswordRefusesAnEmptyAddressAndSendsAValidOne()
        {
            AppHarness.Start();
            PickSite("North Campus");
            Tap("Forgot Password");
            Assert.True(Shows<WOForgotPassword>());
            Tap("Submit");
            // An empty address is refused with a dialog before anything is sent.
            Assert.Equal("Email is required.", AppHarness.Answer("OK").Message);
            var email = Find<Entry>(_ => true);
            Ui(() => email.Text = "sam.super@north.example");
            Tap("Submit");
            // Only the start of the message is fixed, so StartsWith is used.
            Assert.StartsWith("Reset link has sent to your email", AppHarness.Answer("Yes").Message);
            Assert.True(Shows<WOLoginPage>());
        }

        [Fact] // J6
        public void ChangeServerClearsTheStoreAndReturnsToTheSiteList()
        {
            AppHarness.Start();
            PickSite("North Campus");
            Tap("Change Server");
            Assert.True(Shows<WOServerPage>());
            // After Change Server the store is cleared, so a restart opens the site list again.
            Assert.IsType<WOServerPage>(AppHarness.Restart());
        }

        [Fact] // J7
        public void MenuShowsTheUsersNameAndRole()
        {
            SignIn();
            Menu(null);
            // The menu's labels must appear exactly, in this order.
            Assert.Equal(new[] { "Name", "Sam Super", "Role", "supervisor", "ABOUT", "LOGOUT" }, Texts());
        }

        [Fact] // J8
        public void AboutShowsTheSiteAndVersion()
        {
            SignIn();
            Menu("ABOUT");
            Assert.True(Shows<AboutPage>());
            Assert.Contains("North Campus", Texts());
            Assert.Contains("Version 1.0 (1)", Texts());
        }

        [Fact] // J9
        public void LogoutReturnsToTheSitesLoginPage()
        {
            SignIn();
            Menu("LOGOUT");
            Assert.True(Shows<WOLoginPage>());
            Assert.Contains("North Campus", Texts());
            Assert.IsType<WOLoginPage>(AppHarness.Restart());
        }

        [Fact] // N2, J9: each expiry is met by a refresh whose token is sent and stored, also when a page makes several calls at once; a server that no longer knows the stored tokens refuses the refresh, the app logs out
        public void ExpiredTokenIsRefreshedEachTimeAndAFailedRefreshLogsOut()
        {
            // Tokens expire after 3 seconds only while signing in; the finally clears the variable
            // even if sign-in fails, so later tests keep the default lifetime.
            Environment.SetEnvironmentVariable("WORKORDER_TOKEN_SECONDS", "3");
            try { SignIn(); } finally { Environment.SetEnvironmentVariable("WORKORDER_TOKEN_SECONDS", null); }
            for (var i = 0; i < 2; i++)
            {
                // Waiting 3.5 seconds lets the 3-second token expire; looping twice shows that
                // every expiry is refreshed, not only the first one.
                System.Threading.Thread.Sleep(3500);
                var list = Find<ListView>(_ => true);
                Ui(() => list.BeginRefresh());
                Assert.True(Headless.Until(() => !list.IsRefreshing, 20000) && Headless.WaitIdle());
                // No open dialog means the refresh went through without any error reaching the
                // user.
                Assert.Empty(Headless.RunOnUi(() => Headless.Open.Select(d => d.Message).ToList()));
                Assert.True(ShowsHome());
            }
            System.Threading.Thread.Sleep(3500);     // E103's detail page makes several calls at once; each 401 refreshes with the same stored token
            var home = Headless.RunOnUi(() => ((WOHomePage)Headless.CurrentPage).VM);
            // The selection command runs on the UI thread with work order 103.
            Ui(() => home.SelectedItemCommand.Execute(home.WorkOrders.First(w => w.ID == "103")));
            // The detail page counts as loaded once a Work Order row appears among its grouped
            // items.
            Assert.True(Headless.Until(() => Headless.CurrentPage is WODetailPage page && page.VM.DataItems.SelectMany(g => g).Any(r => r.Title == "Work Order"), 20000) && Headless.WaitIdle());
            Assert.Empty(Headless.RunOnUi(() => Headless.Open.Select(d => d.Message).ToList()));
            Assert.True(Headless.RunOnUi(() => Application.Current.MainPage is WOMasterPage && Headless.CurrentPage is WODetailPage));
            var store = new WorkOrder.Services.DBServices();     // the refresh token stored last is the live one
            store.Init(System.IO.Path.Combine(AppHarness.DataFolder, "rwo.db"), "DATABASE_ENCRYPT_KEY_PLACEHOLDER");
            var refresh = new Dictionary<string, string> { ["grant_type"] = "refresh_token", ["refresh_token"] = store.GetSession().Result.RefreshToken };
            // If the server answers the stored refresh token with an access_token, the token kept
            // last by the app is still valid.
            Assert.Contains("access_token", new System.Net.Http.HttpClient().PostAsync(AppHarness.ServerUrl.TrimEnd('/') + "/north/oauth2/usercredential", new System.Net.Http.FormUrlEncodedContent(refresh)).Result.Content.ReadAsStringAsync().Result);
            AppHarness.Stop();
            // A new server on a free port (port 0) knows none of the stored tokens; the app is
            // launched again against it.
            using var other = WorkOrderServer.Server.Build("--urls=http://127.0.0.1:0");
            other.StartAsync().Wait();
            Environment.SetEnvironmentVariable("WORKORDER_SERVER", other.Urls.First());
            AppHarness.Launch();
            const string expired = "Token expired. Please re-login to get new access token.";
            // Up to 30 seconds are allowed for the failed refresh to show the expiry dialog.
            Assert.True(Headless.Until(() => Headless.Open.Any(d => d.Message == expired), 30000));
            Headless.RunOnUi(() => Headless.Open.First(d => d.Message == expired)).Reply("OK");
            Assert.True(Shows<WOLoginPage>());
            // Any remaining dialogs get a null reply so none is left waiting when the app stops.
            foreach (var d in Headless.RunOnUi(() => Headless.Open.ToList())) d.Reply(null);
            AppHarness.Stop();
            other.StopAsync().Wait();
        }

        [Fact] // lifecycle: the activity keeps APP_STATE as the app goes to the foreground and away
        public void AppStateFollowsTheActivity()
        {
            AppHarness.Start();
            // APP_STATE is read from the APP_LIFE preferences, with an empty string when it is
            // missing.
            Assert.Equal("FOREGROUND", Xamarin.Essentials.Preferences.Get("APP_STATE", "", "APP_LIFE"));
            AppHarness.Stop();
            Assert.Equal("BACKGROUND", Xamarin.Essentials.Preferences.Get("APP_STATE", "", "APP_LIFE"));
        }
    }
}
