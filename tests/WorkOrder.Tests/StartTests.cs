/*
 * Checks the first launch of the app as a phone would run it, with the real App, its main activity
 * and an in-process server, and checks how Firebase messages reach the app's messaging service.
 * Each test starts the app through AppHarness and stops it in Dispose. The `Forms` collection
 * makes these tests run one after another, not in parallel.
 */
using System;
using System.Linq;
using Android.App;
using WorkOrder.ViewModel;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace WorkOrder.Tests
{
    // The start as the phone does it (AppHarness: the head's MainLauncher activity, the real App, the server
    // stand-in in-process, nothing stored yet), and a Firebase message reaching the app's messaging service.
    [Collection("Forms")]
    public class StartTests : IDisposable
    {
        /// <summary>
        /// xUnit calls Dispose after every test, so each test begins with the app stopped.
        /// </summary>
        public void Dispose() => AppHarness.Stop();

        [Fact]
        public void FirstStartShowsTheSiteList()
        {
            var page = AppHarness.Start();

            Assert.IsType<WorkOrder.Droid.MainActivity>(ActivityStack.Top);
            // The view model is read through RunOnUi so the list is taken on the UI thread; Equal
            // also checks the order of the two sites.
            var sites = Headless.RunOnUi(() => ((WOServerPageVM)page.BindingContext).Servers.Select(s => s.ClientSiteName).ToArray());
            Assert.Equal(new[] { "North Campus", "South Campus" }, sites);
        }

        [Fact]
        public void PushedMessageIsShownOnTheAppsChannel()
        {
            var shown = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // Only records of kind notification are kept; the concurrent queue keeps entries added
            // from whichever thread raises Recorded.
            void Record(string kind, string text) { if (kind == "notification") shown.Enqueue(text); }
            Headless.Recorded += Record;
            try
            {
                AppHarness.Start();
                Firebase.Messaging.FirebaseMessaging.Deliver(new Firebase.Messaging.RemoteMessage("Pump 3", "Order 42 closed")).Wait();
                // A data-only message has no title or body of its own; the assertion expects the
                // same line as for the others, so the text must come from the data entries.
                Firebase.Messaging.FirebaseMessaging.Deliver(new Firebase.Messaging.RemoteMessage(null, null,       // data only
                    new System.Collections.Generic.Dictionary<string, string> { ["title"] = "Pump 4", ["body"] = "Order 43 closed" })).Wait();
                // Home sends the app to the background; RunOnUi needs a function with a result,
                // hence the 0.
                Headless.RunOnUi(() => { ActivityStack.Home(); return 0; });
                Firebase.Messaging.FirebaseMessaging.Deliver(new Firebase.Messaging.RemoteMessage("Pump 5", "Order 44 closed")).Wait();   // app in the background
                // All three messages, in the foreground, data-only and in the background, are
                // expected as notification 100 on the same channel, in delivery order, which holds
                // because each Deliver is awaited.
                Assert.Equal(new[] { "#100 [my_notification_channel] Pump 3: Order 42 closed", "#100 [my_notification_channel] Pump 4: Order 43 closed",
                    "#100 [my_notification_channel] Pump 5: Order 44 closed" }, shown);
            }
            finally { Headless.Recorded -= Record; }
        }
    }
}
