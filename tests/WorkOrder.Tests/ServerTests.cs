using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WorkOrder.Tests
{
    // The work-order server stand-in, started in-process on a free loopback port, answered as the app asks.
    public class ServerTests : IAsyncLifetime
    {
        Microsoft.AspNetCore.Builder.WebApplication server;
        HttpClient http;

        public async Task InitializeAsync()
        {
            server = WorkOrderServer.Server.Build("--urls=http://127.0.0.1:0", "--WORKORDER_TOKEN_SECONDS=2");
            await server.StartAsync();
            http = new HttpClient { BaseAddress = new Uri(server.Urls.First()) };
        }

        public async Task DisposeAsync() => await server.DisposeAsync();

        async Task<JToken> Send(HttpMethod method, string path, string token = null, Dictionary<string, string> form = null)
        {
            var req = new HttpRequestMessage(method, path) { Content = form == null ? null : new FormUrlEncodedContent(form) };
            if (token != null) req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var res = await http.SendAsync(req);
            if (res.StatusCode == HttpStatusCode.Unauthorized) return null;
            return JToken.Parse(await res.Content.ReadAsStringAsync());
        }

        Task<JToken> Login(string site, string user, string pass) => Send(HttpMethod.Post, $"/{site}/oauth2/usercredential", form: new()
            { ["username"] = user, ["password"] = pass, ["grant_type"] = "password", ["client_id"] = "", ["client_secret"] = "" });

        [Fact]
        public async Task TokenExpiresAndRefreshGrantIssuesANewOne()
        {
            Assert.Contains("failed", (string)(await Login("north", "worker", "wrong"))["status"]);
            var session = await Login("north", "worker", "work123");
            var token = (string)session["access_token"];
            Assert.Equal(3, (int)(await Send(HttpMethod.Get, "/north/api/getuserinformation", token))["user_type"]);
            Assert.Null(await Send(HttpMethod.Get, "/south/api/getuserinformation", token));

            await Task.Delay(2500);
            Assert.Null(await Send(HttpMethod.Get, "/north/api/getuserinformation", token));
            var refreshForm = new Dictionary<string, string> { ["refresh_token"] = (string)session["refresh_token"], ["grant_type"] = "refresh_token" };
            var renewed = await Send(HttpMethod.Post, "/north/oauth2/usercredential", form: refreshForm);
            Assert.NotNull(await Send(HttpMethod.Get, "/north/api/getuserinformation", (string)renewed["access_token"]));
            Assert.NotNull((await Send(HttpMethod.Post, "/north/oauth2/usercredential", form: refreshForm))["error"]);
        }

        [Fact]
        public async Task SavedOrderShowsInTheListAndReadsBack()
        {
            var token = (string)(await Login("south", "requester", "req123"))["access_token"];
            var ticket = (string)(await Send(HttpMethod.Get, "/south/api/getworkordersaveticket", token))["save_token"];
            var saved = await Send(HttpMethod.Post, "/south/api/saveworkorder", token, new()
            {
                ["building_id"] = "1", ["location_id"] = "12", ["category_of_request_id"] = "2", ["description"] = "Door sticks", ["priority_id"] = "",
                ["notes"] = "", ["assignee_list"] = "[]", ["material_list"] = "[]", ["uploaded_file_id"] = "0", ["save_token"] = ticket,
            });
            var id = (string)saved["workorder_id"];

            var list = await Send(HttpMethod.Get, "/south/api/getworkorderlist?order_field=status_id&limit=25&page=1&order_type=asc", token);
            Assert.Equal(new[] { "201", id }, list.Select(e => ((JObject)e).Properties().First().Name));
            var read = (JObject)((JObject)(await Send(HttpMethod.Get, $"/south/api/getworkorderlistbyworkorderid/work_order_id/{id}", token))[0])[id];
            Assert.Equal(("Door sticks", "Locker Room", "Rob"), ((string)read["workorder_description"], (string)read["location_name"], (string)read["requester_contact_information"]["first_name"]));
        }
    }
}
