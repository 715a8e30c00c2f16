// Stands in for the work-order server the app talks to: the site list, the token call (password,
// refresh and Google grants), user information and form options, the lookups, the work-order lists,
// searches and saved queries, saves, status changes, files, and the HEAD reachability check.
// Each site's calls come under /{site}/ (the app's site host becomes a path: see WorkOrder.Library/Services/EndPoint.cs).
// Start: dotnet run --project stubs/WorkOrderServer --urls http://127.0.0.1:5080
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Logging;

namespace WorkOrderServer
{
    public static class Server
    {
        public static void Main(string[] args) => Build(args).Run();

        static readonly JsonSerializerOptions plain = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static IResult Json(JsonNode n, int status = 200) => Results.Text(n?.ToJsonString(plain) ?? "", "application/json", Encoding.UTF8, status);
        static Site S(HttpContext c) => (Site)c.Items["site"];
        static JsonObject U(HttpContext c) => (JsonObject)c.Items["user"];
        static Dictionary<string, string> Ps(HttpContext c) => (Dictionary<string, string>)c.Items["p"];
        /// <summary>A query or form value; missing is "".</summary>
        static Func<string, string> P(HttpContext c) => k => Ps(c).GetValueOrDefault(k) ?? "";

        /// <summary>Builds the server; args as for dotnet run (--urls, --WORKORDER_TOKEN_SECONDS=n; the environment is read too).</summary>
        public static WebApplication Build(params string[] args)
        {
            var b = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            b.Logging.SetMinimumLevel(LogLevel.Warning);
            if (b.Configuration["urls"] == null) b.WebHost.UseUrls("http://127.0.0.1:5080");
            var app = b.Build();
            var store = new Store(Path.Combine(AppContext.BaseDirectory, "seed.json"), int.TryParse(b.Configuration["WORKORDER_TOKEN_SECONDS"], out var sec) ? sec : 900);
            var gate = new SemaphoreSlim(1);

            // Resolves the site, reads query and form into one map, checks the bearer token (401 as the app expects when it has expired), one call at a time.
            EndpointFilterDelegate Prep(EndpointFilterDelegate next, bool auth) => async ctx =>
            {
                var c = ctx.HttpContext;
                var site = store.SiteOf(c.GetRouteValue("site")?.ToString());
                if (site == null) return Results.NotFound();
                var p = c.Request.Query.ToDictionary(q => q.Key, q => q.Value.ToString());
                if (c.Request.HasFormContentType)
                {
                    var form = await c.Request.ReadFormAsync();
                    foreach (var f in form) p[f.Key] = f.Value.ToString();
                    c.Items["files"] = form.Files;
                }
                c.Items["p"] = p; c.Items["site"] = site;
                await gate.WaitAsync();
                try
                {
                    if (auth)
                    {
                        var h = c.Request.Headers.Authorization.ToString();
                        var user = store.User(site, h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? h[7..].Trim() : null);
                        if (user == null) return Json(new JsonObject { ["error"] = "invalid_grant", ["error_description"] = "The access token provided has expired" }, 401);
                        c.Items["user"] = user;
                    }
                    return await next(ctx);
                }
                finally { gate.Release(); }
            };

            // ----- reachability and site list (no site, no token) -----
            app.MapMethods("/", new[] { "GET", "HEAD" }, () => Results.Ok());
            app.MapGet("/api/getrworkclientsites/is_test_site/{test}", (string test) =>
                Json(new JsonArray(store.Seed["sites"].Objs().Where(s => s.S("is_test_site") == test).Select(s => s.DeepClone()).ToArray())));

            // ----- account (no token) -----
            var open = app.MapGroup("/{site}").AddEndpointFilterFactory((_, next) => Prep(next, false));
            open.MapPost("/oauth2/usercredential", (HttpContext c) =>
            {
                var p = P(c);
                if (p("grant_type") == "refresh_token")
                    return Json(store.Refresh(S(c), p("refresh_token")) ?? new JsonObject { ["error"] = "invalid_grant", ["error_description"] = "Invalid refresh token" });
                var user = S(c).Login(p("username"), p("password"));
                return Json(user == null ? new JsonObject { ["status"] = "failed", ["message"] = "Invalid username or password." } : store.Issue(S(c), user));
            });
            open.MapPost("/api/verifygoogletoken", (HttpContext c) =>
            {
                // the e-mail comes from the id token's claims (a JWT) or is the token itself
                var id = P(c)("id_token");
                var parts = id.Split('.');
                string email = id;
                if (parts.Length == 3)
                    try { email = JsonNode.Parse(Convert.FromBase64String(parts[1].Replace('-', '+').Replace('_', '/').PadRight((parts[1].Length + 3) / 4 * 4, '='))).S("email"); } catch { }
                var user = S(c).ByEmail(email);
                return Json(user == null ? new JsonObject { ["error_message"] = "No account for this Google user." } : new JsonObject { ["response"] = store.Issue(S(c), user) });
            });
            open.MapPost("/api/getforgotpassword", (HttpContext c) => Json(S(c).ByEmail(P(c)("email")) == null
                ? new JsonObject { ["status"] = "failed", ["message"] = "No account with this e-mail." }
                : new JsonObject { ["status"] = "success", ["message"] = "A reset link was sent to your e-mail." }));

            var api = app.MapGroup("/{site}/api").AddEndpointFilterFactory((_, next) => Prep(next, true));
            // ----- user -----
            api.MapGet("/getuserinformation", (HttpContext c) => Json(S(c).Info(U(c))));
            api.MapGet("/getrequestformoptions", () => Json(store.Seed["form_options"].DeepClone()));
            api.MapGet("/getrepeatslist", () => Json(store.Seed["repeats"].DeepClone()));

            // ----- lookups -----
            api.MapGet("/getbuildinglist", (HttpContext c) => Json(S(c).List("buildings")));
            api.MapGet("/getcategoryofrequestlist", (HttpContext c) => Json(S(c).List("categories")));
            api.MapGet("/getworkprioritylist", (HttpContext c) => Json(S(c).List("priorities")));
            api.MapGet("/getworktype", (HttpContext c) => Json(S(c).List("work_types")));
            api.MapGet("/getexpensecode", (HttpContext c) => Json(S(c).List("expense_codes")));
            api.MapGet("/getequipmentlist", (HttpContext c) => Json(S(c).List("equipment")));
            api.MapGet("/getworkerlist", (HttpContext c) => Json(S(c).Workers(P(c)("building_id"))));
            api.MapGet("/getworkorderworkerlist", (HttpContext c) => Json(S(c).WoWorkers()));
            api.MapGet("/getworkorderapproverlist", (HttpContext c) => Json(S(c).Approvers()));
            api.MapGet("/getrequesterlist", (HttpContext c) => Json(S(c).Requesters()));
            api.MapGet("/getadminlist", (HttpContext c) => Json(S(c).Admins()));
            api.MapGet("/getblackoutdates", (HttpContext c) => Json(S(c).Blackouts(J.Date(P(c)("date_selected")))));
            api.MapGet("/getinventoryitemlist", (HttpContext c) => Json(Ps(c).ContainsKey("is_add_item") ? S(c).InventoryCost(P(c)) : S(c).InventoryCategories(P(c)("building_id"), P(c)("location_id"))));

            // ----- work-order lists, searches, saved queries -----
            api.MapGet("/getworkorderlist", (HttpContext c) => Json(S(c).Page(U(c), S(c).DefaultView(U(c)), P(c), P(c)("order_field"), P(c)("order_type"))));
            api.MapGet("/getworkorderlistbyworkorderid/work_order_id/{id}", (HttpContext c, string id) =>
                Json(S(c).WO(id) is JsonObject wo ? new JsonArray(new JsonObject { [id] = S(c).Render(wo) }) : new JsonArray()));
            api.MapGet("/getworkordersearchbyfilterparameters", (HttpContext c) =>
            {
                // is_set_default=1 makes the date range the user's default (read back in the user information)
                if (P(c)("is_set_default") == "1") U(c)["info"]["date_range"] = new JsonObject { ["is_default"] = true, ["date_range_id"] = P(c)("date_range_id") };
                return Json(S(c).Page(U(c), S(c).Filter(P(c)), P(c), P(c)("sort_field"), P(c)("sort_type")));
            });
            api.MapGet("/getworkordersearchbykeyword", (HttpContext c) => Json(S(c).Page(U(c), S(c).Keyword(P(c)), P(c), "status_id", "asc")));
            api.MapPost("/getworkordersearchworkorderadvance", (HttpContext c) =>
            {
                var p = P(c);
                if (p("is_default_setting") == "1" && p("query_name") != "") S(c).SaveQuery(U(c), p, Ps(c).Keys.Where(k => k is not ("page" or "limit")));
                return Json(S(c).Page(U(c), S(c).Advanced(p), p, p("order_field"), p("order_type")));
            });
            api.MapGet("/getsavequerylist", (HttpContext c) => Ps(c).ContainsKey("query_name")
                ? Json(new JsonObject { ["query_id"] = S(c).Queries(U(c)).FirstOrDefault(q => q.S("prof_name") == P(c)("query_name")).S("id") })
                : Json(new JsonArray(S(c).Queries(U(c)).Select(q => (JsonNode)new JsonObject { ["id"] = q.I("id"), ["prof_name"] = q.S("prof_name") }).ToArray())));
            api.MapGet("/deletesavequery", (HttpContext c) => Json(S(c).DeleteQuery(U(c), P(c)("query_id"))));
            api.MapGet("/getviewconditionsbyqueryid", (HttpContext c) => Json(S(c).Conditions(U(c), P(c)("query_id"))));

            // ----- saving work orders -----
            api.MapGet("/getworkordersaveticket", (HttpContext c) => Json(new JsonObject { ["save_token"] = S(c).Ticket() }));
            api.MapPost("/saveworkorder", (HttpContext c) => Json(S(c).Save(U(c), P(c), Ps(c).Keys)));
            api.MapPost("/saveworkorderinventoryitems", (HttpContext c) => Json(S(c).SaveInventory(P(c))));
            api.MapPost("/saveworkordernotification", (HttpContext c) => Json(S(c).SaveNotification(P(c))));
            api.MapPost("/saveworkorderrecurrence", (HttpContext c) => Json(S(c).SaveRecurrence(P(c))));
            api.MapMethods("/getchangestatusworkorder", new[] { "GET", "POST" }, (HttpContext c) => Json(S(c).ChangeStatus(U(c), P(c)("workorder_id"), P(c)("status"), P(c)("approver_notes"))));
            api.MapGet("/getdeleteworkorderid", (HttpContext c) => Json(S(c).Delete(P(c)("workorder_id"))
                ? new JsonObject { ["status"] = "success", ["message"] = "Work order deleted." } : new JsonObject { ["status"] = "failed", ["message"] = "Work order not found." }));
            api.MapGet("/getfspermitdetailbyworkorderid", (HttpContext c) => Json(S(c).D["permits"]?[P(c)("work_order_id")]?.DeepClone()
                ?? new JsonObject { ["status_flag"] = false, ["message"] = "No permit for this work order." }));
            api.MapGet("/getequipmentsupplyparts/workorder_id/{id}", (HttpContext c, string id) => Json(S(c).SupplyParts(id)));

            // ----- files -----
            api.MapPost("/addfiletoworkorder", async (HttpContext c) =>
            {
                var f = ((IFormFileCollection)c.Items["files"])?.GetFile("uploadFile");
                if (f == null) return Json(new JsonObject { ["status"] = "failed", ["message"] = "No file." });
                using var ms = new MemoryStream();
                await f.CopyToAsync(ms);
                return Json(S(c).Upload(P(c)("workorder_id"), f.FileName, ms.ToArray()));
            });
            api.MapGet("/downloadfilefromworkorder", (HttpContext c) => S(c).Download(P(c)("workorder_id")) is var (name, bytes)
                ? Results.Bytes(bytes, new FileExtensionContentTypeProvider().TryGetContentType(name, out var type) ? type : "application/octet-stream", name)
                : Results.NotFound());
            return app;
        }
    }
}
