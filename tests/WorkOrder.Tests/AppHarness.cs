using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using WorkOrder.Model;
using WorkOrder.ViewModel;
using WorkOrder.Views.Main;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace WorkOrder.Tests
{
    // Starts the app for the job tests as the phone does: the server stand-in in-process on a free loopback port
    // (WORKORDER_SERVER), a data folder (WORKORDER_DATA), and the head's MainLauncher activity launched as
    // DroidHost launches it (SplashActivity -> MainActivity -> LoadApplication(new App)). Tests using it are
    // [Collection("Forms")]. Within one test process statics live on between starts, as in an Android process
    // whose activity is destroyed and created again.
    public static class AppHarness
    {
        static Microsoft.AspNetCore.Builder.WebApplication server;

        // Every test of this process keeps the app's store and preferences in a folder of its own, not the user's.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void IsolateData() => Environment.SetEnvironmentVariable("WORKORDER_DATA", Directory.CreateTempSubdirectory("wo-tests").FullName);
        public static string ServerUrl { get; private set; }
        public static string DataFolder { get; private set; }

        /// <summary>Stops a running app; with freshData a new server (seed data) and an empty data folder (a first
        /// start), else the same ones (a second start). Returns the page shown once the welcome page has routed.</summary>
        public static Page Start(bool freshData = true)
        {
            Stop();
            if (freshData || server == null)
            {
                server?.DisposeAsync().AsTask().Wait();
                server = WorkOrderServer.Server.Build("--urls=http://127.0.0.1:0");
                server.StartAsync().Wait();
                ServerUrl = server.Urls.First();
                DataFolder = Directory.CreateTempSubdirectory("wo-app").FullName;
            }
            Environment.SetEnvironmentVariable("WORKORDER_SERVER", ServerUrl);
            Environment.SetEnvironmentVariable("WORKORDER_DATA", DataFolder);
            Launch();
            Assert.True(Headless.Until(() => Headless.CurrentPage != null && !(Headless.CurrentPage is WelcomePage), 30000), "the welcome page did not route");
            Headless.WaitIdle();
            return Headless.CurrentPage;
        }

        /// <summary>Quits and starts again on the same server and data folder.</summary>
        public static Page Restart() => Start(false);

        /// <summary>What the launcher does: starts the activity marked MainLauncher in the head's assembly.</summary>
        public static void Launch()
        {
            var launcher = typeof(WorkOrder.Droid.MainActivity).Assembly.GetTypes()
                .Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Android.App.Application.Context.StartActivity(new Intent(Android.App.Application.Context, launcher));
        }

        /// <summary>Finishes every activity (MainActivity.OnDestroy disposes the app), and fails the test that left an
        /// exception nothing caught on the UI thread (on a phone it would have ended the app).</summary>
        public static void Stop()
        {
            Headless.RunOnUi(() => { foreach (var a in ActivityStack.All.Reverse().ToList()) a.Finish(); return 0; });
            Headless.WaitIdle();
            var errors = Headless.RunOnUi(() => { var e = Headless.Errors.ToList(); Headless.Errors.Clear(); return e; });
            Assert.True(errors.Count == 0, "the app crashed: " + string.Join("\n", errors));
        }

        /// <summary>From the site list or the login page: picks the site by its name, signs in, and returns the page
        /// shown after sign-in (the home page inside WOMasterPage).</summary>
        public static Page SignIn(string siteName, string user, string password)
        {
            if (Headless.CurrentPage is WOServerPage)
            {
                ServerModel Site() => Find<ListView>()?.ItemsSource?.Cast<ServerModel>().FirstOrDefault(s => s.ClientSiteName == siteName);
                Assert.True(Headless.Until(() => Site() != null, 20000), "no site " + siteName);
                Headless.RunOnUi(() => Find<ListView>().SelectedItem = Site());
            }
            Assert.True(Headless.Until(() => Headless.CurrentPage is WOLoginPage, 20000), "no login page");
            Headless.RunOnUi(() =>
            {
                var vm = (WOLoginPageVM)Headless.CurrentPage.BindingContext;
                vm.UserName = user;
                vm.Password = password;
                vm.LoginCommand.Execute(null);
                return 0;
            });
            Assert.True(Headless.Until(() => Headless.ShownPages.OfType<WOMasterPage>().Any() || Headless.Open.Count > 0, 30000), "sign-in did not finish");
            Headless.WaitIdle();
            return Headless.CurrentPage;
        }

        /// <summary>Runs an action on the UI thread and waits for it.</summary>
        public static void Ui(Action a) => Headless.RunOnUi(() => { a(); return 0; });

        /// <summary>Waits until a page of type T is in view and the app is idle, and returns it.</summary>
        public static T On<T>() where T : Page
        {
            Assert.True(Headless.Until(() => Headless.CurrentPage is T, 20000), $"not on {typeof(T).Name} but {Headless.CurrentPage?.GetType().Name}");
            Headless.WaitIdle();
            return Headless.RunOnUi(() => (T)Headless.CurrentPage);
        }

        /// <summary>Waits for the next dialog the app opens (alert, confirm, action sheet, prompt, picker).</summary>
        public static Dialog NextDialog(int timeoutMs = 10000)
        {
            Assert.True(Headless.Until(() => Headless.Open.Count > 0, timeoutMs), "no dialog opened");
            return Headless.RunOnUi(() => Headless.Open[0]);
        }

        /// <summary>Answers the next dialog (a button's text, typed text, or null to dismiss) and returns it.</summary>
        public static Dialog Answer(string reply)
        {
            var d = NextDialog();
            d.Reply(reply);
            Headless.WaitIdle();
            return d;
        }

        /// <summary>The first element of type T on the page in view (or under root); call on the UI thread.</summary>
        public static T Find<T>(Element root = null) where T : Element => Descendants(root ?? Headless.CurrentPage).OfType<T>().FirstOrDefault();

        static System.Collections.Generic.IEnumerable<Element> Descendants(Element e) =>
            new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Descendants));
    }
}
