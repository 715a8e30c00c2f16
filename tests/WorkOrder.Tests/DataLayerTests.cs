/*
 * Tests two layers under the app: the SQLite store reached through DBServices, and DataService's
 * handling of a refused access token. The store tests open a second DBServices over the same file
 * in a temporary folder, so each value read back has gone through the file rather than memory. The
 * token tests run a small HttpListener that accepts only the token "new", records every request's
 * path and Authorization header, and points the app at itself through an environment variable
 * before any DataService is built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using WorkOrder.Model;
using WorkOrder.Services;
using WorkOrder.Utils;
using Xunit;

namespace WorkOrder.Tests
{
    // The local store (DBServices on jalneRo.DB / SQLite) and the decoding of workorder_admin_ids.
    public class DataLayerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test gets its own
        /// temporary folder and database file; Dispose deletes the folder and everything in it.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(folder, true);

        // As WelcomPageVM opens it, but in a folder of the test's own.
        async Task<DBServices> Open()
        {
            var db = new DBServices();
            // Init must run before InitTable, which creates the tables that the calls below need.
            db.Init(Path.Combine(folder, "rwo.db"), "DATABASE_ENCRYPT_KEY_PLACEHOLDER");
            await db.InitTable();
            return db;
        }

        [Fact]
        public async Task SessionIsReadBackByANewStore()
        {
            // The session is written through one store and read back through a second store over
            // the same file.
            await (await Open()).SetSession(new SessionModel { AccessToken = "a1", RefreshToken = "r1", FullName = "Sam Super" });

            var session = await (await Open()).GetSession();
            // An ID of 1 shows that a single session row was stored.
            Assert.Equal(("a1", "r1", "Sam Super", 1), (session.AccessToken, session.RefreshToken, session.FullName, session.ID));
        }

        [Fact]
        public async Task SavedFilterAndQueriesComeBack()
        {
            var db = await Open();
            var filter = new SearchFilterParam { Approver = new ApproverModel { ID = "4" }, Worker = new StaffModel { ID = "7" }, IsDefault = true };
            // Status is a list the filter already holds, so a status is added to it rather than
            // assigned.
            filter.Status.Add(WOStatus.WOStatusAssigned);
            Assert.True(await db.SaveFilterParam(filter));

            var read = await db.GetFilterParam();
            Assert.Equal(("4", "7", true), (read.Approver.ID, read.Worker.ID, read.IsDefault));
            Assert.Equal(new[] { WOStatus.WOStatusAssigned }, read.Status);

            await db.SaveQuery(new WoSearchModel { SearchKeyword = new SearchKeyword { Keyword = "leak" } });
            // SaveQuery returns all saved queries in the order they were saved, with only the
            // newest one marked as selected.
            var queries = await db.SaveQuery(new WoSearchModel { SearchKeyword = new SearchKeyword { Keyword = "door" } });
            Assert.Equal(new[] { ("leak", false), ("door", true) }, queries.Select(q => (q.SearchKeyword.Keyword, q.IsSelected)));
        }

        [Fact]
        public void AdminIdsInPhpSerializedFormAreDecoded()
        {
            // The admin ids arrive as a PHP-serialized array of two elements, one stored as a
            // string and one as an integer; both must come out as strings, in order.
            var wo = @"{""workorder_id"":""15"",""workorder_admin_ids"":""a:2:{i:0;s:1:\""5\"";i:1;i:12;}""}".ParseWorkOrder();

            Assert.Equal(new[] { "5", "12" }, wo.NotificationIds);
        }
    }

    // DataService's calls with a session against a local listener that refuses an old token with 401
    // (WORKORDER_SERVER points at it, so this shares the collection of the other tests that set it).
    [Collection("Forms")]
    public class DataServiceTokenTests : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Filled from the listener's task and read by the tests, so each addition is made under a
        /// lock.
        /// </summary>
        readonly List<string> seen = new List<string>();

        public DataServiceTokenTests()
        {
            // Binding to port 0 lets the operating system choose a free port; the probe is stopped
            // at once so the HttpListener can take that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            listener.Prefixes.Add(url);
            listener.Start();
            // This is a process-wide setting, so every DataService built after this line sends its
            // calls to the local listener.
            Environment.SetEnvironmentVariable("WORKORDER_SERVER", url);
            // Serves on a background task while the test runs; Dispose closes the listener.
            _ = Task.Run(Serve);
        }

        public void Dispose() => listener.Close();

        async Task Serve()
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                var auth = context.Request.Headers["Authorization"];
                lock (seen) seen.Add($"{context.Request.Url.AbsolutePath} {auth}");
                // Only the refreshed token is accepted: "Bearer new" gets 200 and a user's first
                // and last name, and any other header gets 401 with an error body.
                context.Response.StatusCode = auth == "Bearer new" ? 200 : 401;
                var body = Encoding.UTF8.GetBytes(auth == "Bearer new" ? @"{""first_name"":""Ann"",""last_name"":""Lee""}" : @"{""error"":""invalid_grant""}");
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        }

        static DataService Service(SessionModel renewed, Action<string> onFailure = null)
        {
            // Replaces the refresh call with one that returns renewed; passing null makes the
            // refresh fail.
            var service = new DataService { RefreshTokenRefit = s => Task.FromResult(renewed) };
            // ClientSiteURL becomes the first path segment of every call, as the expected paths
            // below show.
            service.SetServer(new ServerModel { ClientSiteURL = "north" });
            // Forwards the failure command's message to the test's callback, if it gave one.
            service.OnRefreshTokenFailure = new Xamarin.Forms.Command<string>(m => onFailure?.Invoke(m));
            return service;
        }

        [Fact]
        public async Task RefusedTokenIsRefreshedOnceAndTheCallSentAgain()
        {
            var info = await Service(new SessionModel { AccessToken = "new" }).GetUserInformation(new SessionModel { AccessToken = "old" });

            Assert.Equal("Ann", info.FirstName);
            // Two requests to the same path: first with the old token, which is refused, then
            // again with the token from the refresh.
            Assert.Equal(new[] { "/north/api/getuserinformation Bearer old", "/north/api/getuserinformation Bearer new" }, seen);
        }

        [Fact]
        public async Task FailedRefreshRunsTheFailureCommand()
        {
            string failure = null, message = null;
            // With no renewed session, the failure command receives the token-expired message and
            // the call's own callback receives the same text.
            await Service(null, m => failure = m).GetRepeatList((ok, d, m) => message = m, new SessionModel { AccessToken = "old" });

            Assert.Equal("Token expired. Please re-login to get new access token.", failure);
            Assert.Equal(failure, message);
            // Only the first request reaches the listener, so the call is not sent again after a
            // failed refresh.
            Assert.Single(seen);
        }
    }
}
