/*
 * Starts the work-order server in-process on a free loopback port. It then drives the app's own
 * Refit services and DataService against it, wired the same way as at login. InitializeAsync sets
 * WORKORDER_SERVER only after the server has started, because the real port is known only then.
 * Tokens live two seconds, so one test can wait past that and watch DataService refresh the
 * session on a 401. The "Forms" collection keeps these tests from running in parallel with the
 * page tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using jalneRo;
using WorkOrder.Model;
using WorkOrder.Services;
using WorkOrder.Services.Refit;
using Xunit;

namespace WorkOrder.Tests
{
    // The app's own service classes (Refit IUserService/IWorkOrderServices, DataService) against the
    // work-order server stand-in started in-process on a free loopback port (WORKORDER_SERVER points at it).
    [Collection("Forms")]
    public class ServerTests : IAsyncLifetime
    {
        Microsoft.AspNetCore.Builder.WebApplication server;

        public async Task InitializeAsync()
        {
            Xamarin.Forms.Forms.Init(null, null);
            // Port 0 lets the system pick a free port. WORKORDER_TOKEN_SECONDS=2 makes tokens
            // expire quickly enough for the refresh test.
            server = WorkOrderServer.Server.Build("--urls=http://127.0.0.1:0", "--WORKORDER_TOKEN_SECONDS=2");
            await server.StartAsync();
            Environment.SetEnvironmentVariable("WORKORDER_SERVER", server.Urls.First());
        }

        public async Task DisposeAsync() => await server.DisposeAsync();

        /// <summary>
        /// Holds what one login produces: the Refit services, a DataService, and either the session
        /// or the error message.
        /// </summary>
        class App { public RefitServices Refit; public DataService Data = new DataService(); public SessionModel Session; public string Error; }

        // As WelcomPageVM and WOLoginPageVM wire it: the site's EndPoint.BaseURL for Refit and DataService, the session as the
        // token source, refreshes through IUserService.RefreshToken, the login token kept for the follow-up calls.
        static async Task<App> Login(string site, string user, string password)
        {
            var app = new App();
            app.Data.SetServer(new ServerModel { ClientSiteURL = site });
            var refit = app.Refit = new RefitServices { BaseURL = app.Data.API.BaseURL.TrimEnd('/') };
            // Refit reads the token from whatever session the app holds at the time of the call,
            // so refreshed sessions are picked up.
            refit.DoGetToken = () => Task.FromResult(app.Session);
            refit.DoRefreshToken = async s =>
            {
                var renewed = await refit.For<IUserService>().RefreshToken(s, t => { refit.GetTokenFromLogin = t; return true; }, refit);
                // A failed refresh returns a "FAILED" result and leaves app.Session unchanged. A
                // successful one replaces the session used for later calls.
                return renewed == null ? new RefreshResult("FAILED") : new RefreshResult(app.Session = renewed);
            };
            // DataService refreshes through the same Refit path, so both services share one
            // session.
            app.Data.RefreshTokenRefit = s => refit.InvokeRefreshToken(s);
            // On success only the session is set; on failure only the error is set. The login
            // token is kept for the follow-up calls.
            await refit.For<IUserService>().Login(user, password, s => app.Session = s, e => app.Error = e, t => { refit.GetTokenFromLogin = t; return true; }, refit);
            return app;
        }

        [Fact]
        public async Task LoginGetsTokenAndUserInformationAndWrongPasswordIsRefused()
        {
            var session = (await Login("north", "supervisor", "super123")).Session;
            Assert.NotEmpty(session.AccessToken);
            Assert.Equal((WORole.WORoleSupervisor, "Sam Super", "supervisor"), (session.UserInfo.UserType, session.FullName, session.Scope));
            Assert.True(session.OptsValue(FormOption.OptsBuilding));

            var refused = await Login("north", "supervisor", "wrong");
            // A wrong password leaves Session null and stores the server's message.
            Assert.Equal((null, "Invalid username or password."), (refused.Session, refused.Error));
        }

        [Fact]
        public async Task SavedOrderShowsInTheListAndReadsBackAfterTheTokenIsRefreshed()
        {
            var app = await Login("south", "requester", "req123");
            // an order whose material has no expense code is not posted, by either service
            var broken = new PostWorkOrder { Description = "Hinge" };
            broken.Materials.Add(new MaterialModel { MaterialName = "Hinge", Cost = 4 });
            // Both services must return null for the broken order, so neither posts it.
            Assert.Null(await app.Data.PostWorkOrder(broken, app.Session));
            Assert.Null(await app.Refit.For<IWorkOrderServices>().PostWorkOrder(broken));

            var saved = await app.Data.PostWorkOrder(new PostWorkOrder
            {
                Building = new BuildingModel { ID = "1" }, Location = new LocationModel { ID = "12" },
                CategoryRequester = new CategoryRequesterModel { ID = "2" }, Description = "Door sticks",
            }, app.Session);

            BindList<Model.WorkOrder> list = null;
            await app.Refit.For<IWorkOrderServices>().GetWorkOrders(new Dictionary<string, object>
                { ["order_field"] = "status_id", ["limit"] = 25, ["page"] = 1, ["order_type"] = "asc" }, (ok, d, m) => list = d);
            // Sorted by status ascending, the list holds the site's existing order 201 and then
            // the new order.
            Assert.Equal(new[] { "201", saved["workorder_id"] }, list.Select(w => w.ID));

            // past the token's life the server answers 401; DataService refreshes the session and asks again
            var token = app.Session.AccessToken;
            // 2500 ms is past the two-second token life, so the next read is first answered with
            // 401.
            await Task.Delay(2500);
            var read = await app.Data.GetWorkOrderByID(saved["workorder_id"], app.Session);
            // A different access token shows that the session was refreshed before the order was
            // read again.
            Assert.NotEqual(token, app.Session.AccessToken);
            Assert.Equal(("Door sticks", "Locker Room", "Rob", WOStatus.WOStatusNew), (read.Description, read.Location.Name, read.Requester.FirstName, read.Status));
        }
    }
}
