// Stands in for the work-order server's data: sites, users, tokens, lookups and work orders, kept in
// memory and seeded from seed.json. Work orders are stored in the wire shape the app parses
// (WOUtils.ParseWorkOrder); names (building, requester, workers, ...) are filled in from the lookups on every read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace WorkOrderServer
{
    public static class J
    {
        public static string S(this JsonNode n, string key) => n?[key] switch { null => "", JsonValue v => v.ToString(), var o => o.ToJsonString() };
        public static int I(this JsonNode n, string key) => int.TryParse(n.S(key), out var i) ? i : 0;
        public static IEnumerable<JsonObject> Objs(this JsonNode n) => n switch { JsonArray a => a.OfType<JsonObject>(), JsonObject o => o.Select(p => p.Value).OfType<JsonObject>(), _ => Enumerable.Empty<JsonObject>() };
        public static JsonNode Parse(string json) { try { return JsonNode.Parse(json); } catch { return null; } }
        public static string Now => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        public static double Num(string s) => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) || double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out d) ? d : 0;
        /// <summary>The app sends dates as MM/dd/yyyy in the device culture, or yyyy-MM-dd.</summary>
        public static DateTime? Date(string s) =>
            DateTime.TryParseExact(s?.Trim(), new[] { "MM/dd/yyyy", "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "MM/dd/yyyy HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            || DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out d) ? d : null;
        public static string Token() => Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant();
    }

    public class Store
    {
        public readonly JsonObject Seed;
        public readonly Dictionary<string, Site> Sites = new();
        public readonly int TokenSeconds;
        // access token -> (site, user, expiry); refresh token -> (site, user)
        readonly Dictionary<string, (Site Site, JsonObject User, DateTime Exp)> access = new();
        readonly Dictionary<string, (Site Site, JsonObject User)> refresh = new();

        public Store(string seedFile, int tokenSeconds)
        {
            Seed = JsonNode.Parse(File.ReadAllText(seedFile)).AsObject();
            TokenSeconds = tokenSeconds;
            foreach (var s in Seed["sites"].Objs())
                Sites[s.S("client_site_url")] = new Site(this, (JsonObject)Seed["data"][s.S("client_site_url")]);
        }

        public Site SiteOf(string name) => name != null && Sites.TryGetValue(name, out var s) ? s : null;

        public JsonObject Issue(Site site, JsonObject user)
        {
            string a = J.Token(), r = J.Token();
            access[a] = (site, user, DateTime.UtcNow.AddSeconds(TokenSeconds));
            refresh[r] = (site, user);
            return new JsonObject { ["access_token"] = a, ["expires_in"] = TokenSeconds, ["token_type"] = "Bearer", ["scope"] = user["info"].S("role"), ["refresh_token"] = r };
        }

        /// <summary>A refresh token stays valid after use, so several calls may refresh with it; each refresh hands out a new pair, which works too.</summary>
        public JsonObject Refresh(Site site, string token) =>
            token != null && refresh.TryGetValue(token, out var t) && t.Site == site ? Issue(site, t.User) : null;

        /// <summary>The user of a live access token for this site, else null (unknown, expired or other site).</summary>
        public JsonObject User(Site site, string bearer) =>
            bearer != null && access.TryGetValue(bearer, out var t) && t.Site == site && t.Exp > DateTime.UtcNow ? t.User : null;
    }

    public class Site
    {
        public readonly JsonObject D;
        readonly Store store;
        public readonly Dictionary<int, (string Name, byte[] Bytes)> Files = new();
        readonly Dictionary<string, JsonObject> tickets = new();
        public Site(Store store, JsonObject data) { this.store = store; D = data; D["queries"] ??= new JsonArray(); }

        JsonArray A(string key) => (JsonArray)(D[key] ??= new JsonArray());
        public IEnumerable<JsonObject> Users => D["users"].Objs();
        public JsonObject Find(string list, string id, string key = "id") => D[list].Objs().FirstOrDefault(o => o.S(key) == id);
        public JsonObject UserById(string id) => Users.FirstOrDefault(u => u["info"].S("id") == id);
        public JsonObject WO(string id) => D["work_orders"].Objs().FirstOrDefault(w => w.S("workorder_id") == id);
        static string Name(JsonNode u) => $"{u["info"].S("first_name")} {u["info"].S("last_name")}";

        // ---------- account ----------
        public JsonObject Login(string user, string pass) => Users.FirstOrDefault(u => string.Equals(u.S("username"), user, StringComparison.OrdinalIgnoreCase) && u.S("password") == pass);
        public JsonObject ByEmail(string email) => Users.FirstOrDefault(u => string.Equals(u.S("email"), email, StringComparison.OrdinalIgnoreCase));
        public JsonNode Info(JsonObject u) => u["info"].DeepClone();

        // ---------- lookups ----------
        public JsonNode List(string key) => D[key]?.DeepClone() ?? new JsonArray();
        public JsonObject Approvers()
        {
            var o = new JsonObject { ["has_limit_approver_permission"] = "0" };
            foreach (var u in Users.Where(u => u["info"].I("user_type") is 1 or 4))
                o[u["info"].S("id")] = new JsonObject { ["firstname"] = u["info"].S("first_name"), ["lastname"] = u["info"].S("last_name") };
            return o;
        }
        public JsonObject WoWorkers() => new(D["workers"].Objs().Select(w => KeyValuePair.Create(w.S("id"), (JsonNode)new JsonObject { ["worker_first_name"] = w.S("wrk_first_name"), ["worker_last_name"] = w.S("wrk_last_name") })));
        public JsonArray Workers(string building) => new(D["workers"].Objs()
            .Where(w => string.IsNullOrEmpty(building) || w["building_ids"] is not JsonArray b || b.Any(x => x.ToString() == building))
            .Select(w => { var o = (JsonObject)w.DeepClone(); var t = Find("work_types", w.S("work_type_id")); o.Remove("building_ids"); o["work_type_name"] = t.S("pr_name"); o["work_type_hourly_rate"] = t?["pr_hourly_rate"]?.DeepClone() ?? 0; return (JsonNode)o; }).ToArray());
        public JsonArray Requesters() => new(Users.Select(u => (JsonNode)new JsonObject { ["id"] = u["info"].S("id"), ["first_name"] = u["info"].S("first_name"), ["last_name"] = u["info"].S("last_name") }).ToArray());
        public JsonObject Admins() => new(Users.Where(u => u["info"].I("user_type") is 1 or 4).Select(u => KeyValuePair.Create(u["info"].S("id"), (JsonNode)Name(u))));
        public JsonArray Blackouts(DateTime? day) => new(D["blackout_dates"].Objs().Where(b => J.Date(b.S("date")) is DateTime d && day is DateTime s
            && d.Month == s.Month && (d.Year == s.Year || b.S("every_year") == "1")).Select(b => b.DeepClone()).ToArray());

        /// <summary>Categories at a building/location, keyed by category; an empty array when there are none.</summary>
        public JsonNode InventoryCategories(string building, string location)
        {
            var cats = D["inventory"].Objs().Where(c => Match(c.S("building_id"), building) && Match(c.S("location_id"), location)).ToList();
            if (cats.Count == 0) return new JsonArray();
            var res = new JsonObject();
            foreach (var c in cats)
            {
                var o = (JsonObject)c.DeepClone();
                foreach (var item in o["inventory_subcategories"].Objs().SelectMany(s => s["inventory_items"].Objs())) { item.Remove("price"); item.Remove("on_hand"); }
                res[c.S("inventory_category_id")] = o;
            }
            return res;
        }

        /// <summary>Price and quantity on hand of the items the query narrows to, keyed by item id.</summary>
        public JsonObject InventoryCost(Func<string, string> p)
        {
            var res = new JsonObject();
            foreach (var c in D["inventory"].Objs().Where(c => Match(c.S("building_id"), p("building_id")) && Match(c.S("location_id"), p("location_id")) && Match(c.S("inventory_category_id"), p("inventory_category_id"))))
                foreach (var s in c["inventory_subcategories"].Objs().Where(s => Match(s.S("id"), p("inventory_subcategory_id"))))
                    foreach (var i in s["inventory_items"].Objs().Where(i => Match(i.S("id"), p("inventory_item_id"))))
                        res[i.S("id")] = new JsonObject
                        {
                            ["inventory_category_id"] = c.S("inventory_category_id"), ["inventory_category_name"] = c.S("inventory_category_name"),
                            ["inventory_subcategory_id"] = s.S("id"), ["inventory_subcategory_name"] = s.S("name"),
                            ["inventory_item_id"] = i.S("id"), ["inventory_item_name"] = i.S("name"),
                            ["inventory_item_last_paid_price"] = i.S("price"), ["inventory_item_quantity_on_hand"] = i.S("on_hand"),
                        };
            return res;
        }
        static bool Match(string value, string wanted) => string.IsNullOrEmpty(wanted) || wanted == "0" || value == wanted;

        // ---------- work orders: read ----------
        /// <summary>The stored order with the names the app shows filled in from the lookups.</summary>
        public JsonObject Render(JsonObject wo)
        {
            var o = (JsonObject)wo.DeepClone();
            var id = wo.S("workorder_id");
            var b = Find("buildings", wo.S("workorder_building_id"));
            o["building_name"] = b.S("name");
            o["location_name"] = b?["locations"]?[wo.S("workorder_location_id")].S("name") ?? "";
            o["request_category_name"] = Find("categories", wo.S("workorder_request_category_id")).S("rc_name");
            o["workorder_priority_name"] = Find("priorities", wo.S("workorder_priority_id")).S("name");
            o["work_order_format"] = $"WO-{id.PadLeft(6, '0')}";
            foreach (var k in new[] { "workorder_status_updated_on", "scheduled_maintenance_created_on", "workorder_calendar_date" })
                if (o.S(k) == "") o[k] = wo.S("workorder_status_updated_on") is var s && s != "" ? s : J.Now;
            var r = UserById(wo.S("scheduled_maintenance_requester_id"));
            if (r != null)
                o["requester_contact_information"] = new JsonObject { ["first_name"] = r["info"].S("first_name"), ["last_name"] = r["info"].S("last_name"), ["middle_name"] = "", ["emailaddress"] = r.S("email"), ["mobile"] = r.S("mobile"), ["officephone"] = "" };
            foreach (var w in o["workers"].Objs())
            {
                var wk = Find("workers", w.S("workorder_worker_worker_id"));
                var t = Find("work_types", w.S("workorder_worker_work_type"));
                w["worker_first_name"] = wk.S("wrk_first_name"); w["worker_last_name"] = wk.S("wrk_last_name");
                w["worker_type_name"] = t.S("pr_name");
                if (w.S("worker_type_hourly_rate") == "") w["worker_type_hourly_rate"] = t?["pr_hourly_rate"]?.DeepClone() ?? 0;
                var dates = w["dates"].Objs().ToList();
                foreach (var d in dates) d["workorder_date_expensecode"] = Find("expense_codes", d.S("workorder_date_expensecode_id")).S("ec_short_name");
                // no dates: "[]"; otherwise an object keyed per entry, as the app reads it
                w["dates"] = dates.Count == 0 ? new JsonArray() : new JsonObject(dates.Select(d => KeyValuePair.Create(d.S("workorder_date_id"), (JsonNode)d.DeepClone())));
            }
            foreach (var m in o["materials"].Objs()) m["ec_short_name"] = Find("expense_codes", m.S("wom_expense_code")).S("ec_short_name");
            foreach (var i in o["workorder_user_inventory_items"].Objs())
            {
                i["expensecode_name"] = Find("expense_codes", i.S("expensecode_id")).S("ec_short_name");
                i["item_subtotal"] = (J.Num(i.S("item_cost")) * J.Num(i.S("item_quantity"))).ToString("0.00", CultureInfo.InvariantCulture);
            }
            var e = Find("equipment", wo.S("workorder_equipment_id"), "equipment_id");
            if (e != null) { o["equipment_name"] = e.S("equipment_name"); o["equipment_category"] = e.S("equipment_category_name"); }
            o["has_inventory"] = D["inventory"].Objs().Any(c => c.S("building_id") == wo.S("workorder_building_id")) ? "1" : "0";
            o["is_building_has_inventory"] = o.S("has_inventory") == "1";
            if (o["wo_uploaded_file_id"] == null) o["wo_uploaded_file_id"] = 0;
            return o;
        }

        /// <summary>The orders this user may see: requesters their own, workers theirs and those they work on, others all.</summary>
        IEnumerable<JsonObject> Visible(JsonObject user)
        {
            var info = user["info"]; var uid = info.S("id"); var wid = info.S("worker_id");
            return D["work_orders"].Objs().Where(w => info.I("user_type") switch
            {
                2 => w.S("scheduled_maintenance_requester_id") == uid,
                3 => w.S("scheduled_maintenance_requester_id") == uid || w["workers"].Objs().Any(x => x.S("workorder_worker_worker_id") == wid),
                _ => true,
            });
        }

        static int Status(JsonObject w) => w.I("workorder_status");
        /// <summary>Sort key; numbers are padded so that they sort as numbers.</summary>
        string Key(JsonObject w, string field) => field switch
        {
            "status_id" or "workorder_status" or "" => $"{Status(w),6}{w.S("workorder_id"),12}",
            "requester" => UserById(w.S("scheduled_maintenance_requester_id"))?["info"].S("last_name") ?? "",
            _ => w.S(field).PadLeft(20),
        };

        /// <summary>Filters, sorts and pages the visible orders; the reply is [{"id":{order}},...].</summary>
        public JsonArray Page(JsonObject user, Func<JsonObject, bool> filter, Func<string, string> p, string sortField, string sortType)
        {
            var list = Visible(user).Where(filter).OrderBy(w => Key(w, sortField), StringComparer.Ordinal).ToList();
            if (sortType.Equals("desc", StringComparison.OrdinalIgnoreCase)) list.Reverse();
            int limit = int.TryParse(p("limit"), out var l) && l > 0 ? l : 25, page = int.TryParse(p("page"), out var pg) && pg > 0 ? pg : 1;
            return new JsonArray(list.Skip((page - 1) * limit).Take(limit).Select(w => (JsonNode)new JsonObject { [w.S("workorder_id")] = Render(w) }).ToArray());
        }

        static HashSet<int> Codes(string list) => new(list.Split('[', ']', ',', ' ').Where(s => s != "").Select(s => int.TryParse(s, out var i) ? i : -1));
        static bool Any(string v) => string.IsNullOrEmpty(v) || v == "0";
        bool HasWorker(JsonObject w, string id) => Any(id) || w["workers"].Objs().Any(x => x.S("workorder_worker_worker_id") == id);
        bool HasApprover(JsonObject w, string id) => Any(id) || w["workorder_routes"].Objs().Any(r => r.S("wor_user_id") == id);

        /// <summary>Filter-screen and keyword searches: status list, approver, worker, and a saved query when one is named.</summary>
        public Func<JsonObject, bool> Filter(Func<string, string> p, bool useFilter = true)
        {
            var codes = p("istatus").Trim('[', ']', ' ') == "" ? null : Codes(p("istatus"));   // "[]": no status chosen = any
            var saved = D["queries"].Objs().FirstOrDefault(q => q.S("id") == p("query_id") && p("query_id") != "0");
            var adv = saved == null ? null : Advanced(k => saved["params"].S(k));
            return w => !useFilter || ((codes == null || codes.Contains(Status(w))) && HasApprover(w, p("approver_id")) && HasWorker(w, p("worker_id")) && (adv == null || adv(w)));
        }

        public Func<JsonObject, bool> Keyword(Func<string, string> p)
        {
            var k = p("keyword").Trim();
            var within = Filter(p, p("is_search_within_filter_selected") == "1");
            return w => within(w) && (k == "" || new[] { w.S("workorder_id"), w.S("workorder_description"), Render(w).S("building_name"), Render(w).S("location_name") }.Any(s => s.Contains(k, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>Advanced search: status bit mask, ids ("0" = any), id range "a-b", date range "from-to".</summary>
        public Func<JsonObject, bool> Advanced(Func<string, string> p)
        {
            int mask = int.TryParse(p("workorder_status"), out var m) && m > 0 ? m : 511;
            var ids = p("id_range").Split('-');
            (DateTime? from, DateTime? to) = DateRange(p("date_range"));
            return w => (Status(w) & mask) != 0
                && Match(w.S("workorder_building_id"), p("building_id")) && Match(w.S("workorder_location_id"), p("location_id"))
                && Match(w.S("scheduled_maintenance_requester_id"), p("requester_id")) && Match(w.S("workorder_id"), p("workorder_id"))
                && Match(w.S("workorder_request_category_id"), p("category_of_request_id")) && HasApprover(w, p("approver_id")) && HasWorker(w, p("worker_id"))
                && (ids.Length != 2 || !long.TryParse(ids[0], out var a) || !long.TryParse(ids[1], out var b) || (long.Parse(w.S("workorder_id")) >= a && long.Parse(w.S("workorder_id")) <= b))
                && (from == null || (J.Date(w.S("workorder_calendar_date")) is DateTime d && d.Date >= from && d.Date <= to));
        }

        /// <summary>"from-to" where either date may itself hold dashes: the split that parses on both sides wins.</summary>
        static (DateTime?, DateTime?) DateRange(string s)
        {
            for (int i = s.IndexOf('-'); i > 0; i = s.IndexOf('-', i + 1))
                if (J.Date(s[..i]) is DateTime a && J.Date(s[(i + 1)..]) is DateTime b) return (a, b);
            return (null, null);
        }

        /// <summary>Saves the advanced search under its name as the user's default query (is_default_setting=1).</summary>
        public void SaveQuery(JsonObject user, Func<string, string> p, IEnumerable<string> keys)
        {
            var uid = user["info"].S("id");
            var q = D["queries"].Objs().FirstOrDefault(x => x.S("user_id") == uid && x.S("prof_name") == p("query_name"));
            if (q == null) A("queries").Add(q = new JsonObject { ["id"] = D["queries"].Objs().Select(x => x.I("id")).DefaultIfEmpty(0).Max() + 1, ["prof_name"] = p("query_name"), ["user_id"] = uid });
            q["params"] = new JsonObject(keys.Select(k => KeyValuePair.Create(k, (JsonNode)p(k))));
            user["info"]["default_query"] = new JsonObject { ["query_id"] = q.S("id"), ["query_name"] = q.S("prof_name") };
        }
        /// <summary>The plain list shows the user's default view (the saved query made default), else every order.</summary>
        public Func<JsonObject, bool> DefaultView(JsonObject user) =>
            Queries(user).FirstOrDefault(q => q.S("id") == user["info"]["default_query"].S("query_id")) is JsonObject q ? Advanced(k => q["params"].S(k)) : _ => true;
        public IEnumerable<JsonObject> Queries(JsonObject user) => D["queries"].Objs().Where(q => q.S("user_id") == user["info"].S("id"));
        public JsonObject DeleteQuery(JsonObject user, string id)
        {
            var q = Queries(user).FirstOrDefault(x => x.S("id") == id);
            if (q == null) return new JsonObject { ["status"] = "failed", ["status_flag"] = false, ["message"] = "Query not found." };
            A("queries").Remove(q);
            if (user["info"]["default_query"].S("query_id") == id) user["info"].AsObject().Remove("default_query");
            return new JsonObject { ["status"] = "success", ["status_flag"] = true, ["message"] = "Query deleted." };
        }
        public JsonArray Conditions(JsonObject user, string id)
        {
            var q = Queries(user).FirstOrDefault(x => x.S("id") == id);
            if (q == null) return new JsonArray();
            var p = q["params"]; var ids = p.S("id_range").Split('-'); (DateTime? f, DateTime? t) = DateRange(p.S("date_range"));
            string D(DateTime? d) => d?.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) ?? "";
            return new JsonArray(new JsonObject
            {
                ["squery_id"] = q.S("id"), ["squery_name"] = q.S("prof_name"), ["squery_user_id"] = q.S("user_id"), ["squery_workorder_id"] = p.S("workorder_id"),
                ["squery_workorder_id_from"] = ids.Length == 2 ? ids[0] : "", ["squery_workorder_id_to"] = ids.Length == 2 ? ids[1] : "",
                ["squery_status"] = p.S("workorder_status"), ["squery_view_by"] = p.S("view_by"), ["squery_daterange_id"] = p.S("date_range_id"),
                ["squery_daterange_start"] = D(f), ["squery_daterange_end"] = D(t), ["squery_show_fields"] = "",
                ["squery_building_id"] = p.S("building_id"), ["squery_location_id"] = p.S("location_id"), ["squery_requested_by_id"] = p.S("requester_id"),
                ["squery_assigned_to_id"] = p.S("worker_id"), ["squery_category_request_id"] = p.S("category_of_request_id"),
                ["squery_sort_by"] = p.S("sort_by"), ["squery_sort_type"] = p.S("sort_type"), ["squery_is_make_default"] = p.S("is_default_setting"),
            });
        }

        // ---------- work orders: write ----------
        public string Ticket() { var t = J.Token(); tickets[t] = new JsonObject(); return t; }

        static void Note(JsonObject wo, JsonObject user, string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return;
            var notes = (JsonArray)(wo["workorder_notes_html"] ??= new JsonArray());
            notes.Add(new JsonObject { ["user_id"] = user["info"].S("id"), ["user_permission"] = user["info"].S("role"), ["user_fullname"] = Name(user), ["notes"] = Uri.EscapeDataString(text) });
            wo["workorder_notes"] = (wo.S("workorder_notes") + "\n" + text).Trim();
        }

        /// <summary>Creates (no workorder_id, with a save ticket) or updates an order from the save form.</summary>
        public JsonObject Save(JsonObject user, Func<string, string> p, ICollection<string> keys)
        {
            var id = p("workorder_id");
            JsonObject wo;
            if (id == "")
            {
                id = (D["work_orders"].Objs().Select(w => int.Parse(w.S("workorder_id"))).DefaultIfEmpty(100).Max() + 1).ToString();
                wo = new JsonObject { ["workorder_id"] = id, ["workorder_status"] = p("is_workorder_completed") == "1" ? "16" : "1", ["scheduled_maintenance_requester_id"] = user["info"].S("id"),
                    ["scheduled_maintenance_created_on"] = J.Now, ["scheduled_maintenance_is_scheduled"] = "0", ["workorder_calendar_date"] = J.Now, ["workorder_completion"] = "1" };
                // every supervisor other than the requester approves in turn, the first one now
                var seq = 0;
                wo["workorder_routes"] = new JsonArray(Users.Where(u => u["info"].I("user_type") == 1 && u != user).Select(u => (JsonNode)new JsonObject
                {
                    ["id"] = $"{id}{++seq}", ["wor_uid"] = J.Token()[..8], ["wor_work_order_id"] = id, ["wor_sequence"] = $"{seq}", ["wor_is_active"] = seq == 1 ? "1" : "0",
                    ["wor_date_sent"] = J.Now, ["wor_date_marked"] = "", ["wor_user_id"] = u["info"].S("id"), ["wor_name"] = Name(u), ["wor_email"] = u.S("email"), ["wor_notes"] = "", ["wor_status"] = "0",
                }).ToArray());
                A("work_orders").Add(wo);
                if (tickets.Remove(p("save_token"), out var pending)) foreach (var kv in pending.ToList()) { pending.Remove(kv.Key); wo[kv.Key] = kv.Value; }
            }
            else if ((wo = WO(id)) == null) return new JsonObject { ["status"] = "failed", ["message"] = "Work order not found." };

            foreach (var (field, key) in new[] { ("building_id", "workorder_building_id"), ("location_id", "workorder_location_id"), ("category_of_request_id", "workorder_request_category_id"),
                ("priority_id", "workorder_priority_id"), ("description", "workorder_description"), ("sm_is_scheduled", "scheduled_maintenance_is_scheduled") })
                if (keys.Contains(field)) wo[key] = p(field);
            Note(wo, user, p("notes"));
            if (J.Parse(p("completion_list")) is JsonObject c)
            {
                wo["workorder_completion"] = c.S("is_asap") == "1" ? "1" : "0";
                if (J.Date(c.S("desired_start_date")) is DateTime s) wo["workorder_calendar_date"] = s.ToString("yyyy-MM-dd 00:00:00");
                wo["workorder_date_completion"] = J.Date(c.S("desired_completion_date"))?.ToString("yyyy-MM-dd 00:00:00") ?? "";
                wo["scheduled_maintenance_scheduled_time_start"] = c.S("requested_time_frame_start");
                wo["scheduled_maintenance_scheduled_time_end"] = c.S("requested_time_frame_complete");
            }
            if (J.Parse(p("assignee_list")) is JsonArray staff)
            {
                var n = 0;
                wo["workers"] = new JsonArray(staff.Objs().Select(a => (JsonNode)new JsonObject
                {
                    ["workorder_worker_worker_id"] = a.S("workorder_worker_id"), ["workorder_worker_work_type"] = a.S("workorder_worker_work_type_id"), ["worker_type_hourly_rate"] = J.Num(a.S("hourly_rate")),
                    ["dates"] = new JsonArray(a["date_working_list"].Objs().Select(d =>
                    {
                        var h = J.Num(d.S("hours"));
                        return (JsonNode)new JsonObject { ["workorder_date_id"] = ++n, ["workorder_date_date"] = J.Date(d.S("date_worked"))?.ToString("yyyy-MM-dd") ?? "",
                            ["workorder_date_hours"] = Math.Floor(h), ["workorder_date_minutes"] = Math.Round((h - Math.Floor(h)) * 60), ["workorder_date_expensecode_id"] = d.S("expense_code") };
                    }).ToArray()),
                }).ToArray());
                if (staff.Count > 0 && Status(wo) is 1 or 2) wo["workorder_status"] = "4";
                // as the app's staff page shows it: staff on an assigned order put it in progress, no staff put it back
                else if (Status(wo) == (staff.Count > 0 ? 4 : 8)) wo["workorder_status"] = staff.Count > 0 ? "8" : "4";
            }
            if (J.Parse(p("material_list")) is JsonArray mats)
                wo["materials"] = new JsonArray(mats.Objs().Select(m => (JsonNode)new JsonObject { ["wom_name"] = m.S("material_name"), ["wom_cost"] = m.S("material_cost"), ["wom_expense_code"] = m.S("material_expense_code_id") }).ToArray());
            if (p("uploaded_file_id") == "0") { wo["wo_uploaded_file_id"] = 0; wo.Remove("uploaded_file_description"); wo.Remove("uploaded_file_filename"); }
            wo["workorder_status_updated_on"] = J.Now;
            return new JsonObject { ["workorder_id"] = id, ["status"] = "success", ["message"] = "Work order saved." };
        }

        /// <summary>The order a follow-up save names, or the pending fields of its save ticket.</summary>
        JsonObject Target(Func<string, string> p) => p("work_order_id") is var id && id != "" ? WO(id) : tickets.GetValueOrDefault(p("save_token"));

        public JsonObject SaveInventory(Func<string, string> p)
        {
            var wo = Target(p);
            if (wo == null || J.Parse(p("aInventory")) is not JsonObject inv) return new JsonObject { ["status_flag"] = false, ["message"] = "Work order not found." };
            // keys are item detail ids (or item ids); stored keyed by item id
            var items = new JsonObject();
            foreach (var (key, v) in inv)
            {
                var item = D["inventory"].Objs().SelectMany(c => c["inventory_subcategories"].Objs()).SelectMany(s => s["inventory_items"].Objs()).FirstOrDefault(i => i.S("item_setitemdetail_id") == key || i.S("id") == key);
                items[item?.S("id") ?? key] = new JsonObject { ["item_cost"] = v.S("cost"), ["item_quantity"] = v.S("quantity"), ["item_name"] = v.S("item_name"), ["expensecode_id"] = v.S("expensecode") };
            }
            wo["workorder_user_inventory_items"] = items;
            return new JsonObject { ["status_flag"] = true, ["message"] = "Inventory saved." };
        }

        public JsonObject SaveNotification(Func<string, string> p)
        {
            var wo = Target(p);
            if (wo == null) return new JsonObject { ["status_flag"] = false, ["message"] = "Work order not found." };
            var ids = p("scheduled_maintenance_admin_ids").Split(',', StringSplitOptions.RemoveEmptyEntries);
            // the admin ids are kept PHP-serialized, as the app decodes them
            wo["workorder_admin_ids"] = ids.Length == 0 ? "" : $"a:{ids.Length}:{{{string.Concat(ids.Select((s, i) => $"i:{i};s:{Encoding.UTF8.GetByteCount(s)}:\"{s}\";"))}}}";
            wo["workorder_other_recipients"] = p("workorder_other_recipients");
            wo["scheduled_maintenance_assigned_num_days_before"] = p("scheduled_maintenance_assigned_num_days_before");
            wo["scheduled_maintenance_notify_inventory_num_day_before"] = p("scheduled_maintenance_notify_inventory_num_day_before");
            wo["scheduled_maintenance_assigned_is_check_num_days_before"] = p("scheduled_maintenance_assigned_is_check_num_days_before") == "1" ? "1" : "0";
            wo["scheduled_maintenance_is_notify_inventory"] = p("scheduled_maintenance_is_notify_inventory") == "1" ? "1" : "0";
            return new JsonObject { ["status_flag"] = true, ["message"] = "Notification saved." };
        }

        /// <summary>Recurrence (its dates kept as yyyy-MM-dd, the app's format), irregular dates, equipment and its supply parts; success is the app's "sucess".</summary>
        public JsonObject SaveRecurrence(Func<string, string> p)
        {
            var wo = WO(p("work_order_id"));
            if (wo == null) return new JsonObject { ["status"] = "failed", ["message"] = "Work order not found." };
            if (J.Parse(p("aRepeats")) is JsonObject r)
                wo["regulary_recurrence_info"] = new JsonObject
                {
                    ["repeat_type"] = r.S("repeats_type"), ["repeat_every"] = r.S("repeat_every"), ["repeat_starts_on"] = J.Date(r.S("starts_on"))?.ToString("yyyy-MM-dd") ?? "", ["repeat_ends"] = r.S("ends"),
                    ["repeat_after"] = r.S("after"), ["repeat_ends_on"] = J.Date(r.S("on"))?.ToString("yyyy-MM-dd") ?? "", ["repeat_monthly_repeat_on"] = r.S("monthly_repeat_on"),
                    ["repeat_weekly_repeat_on"] = J.Parse(p("weeklyRepeatOn")) is JsonObject wk ? string.Join(",", wk.Select(x => x.Key)) : "",
                };
            if (J.Parse(p("aIrregularRecurringDates")) is JsonObject d1) wo["irregulary_recurrence_info"] = new JsonArray(d1.Select(x => (JsonNode)x.Value.ToString()).ToArray());
            if (J.Parse(p("aIrregularRecurringYearSchedule")) is JsonObject d4) wo["irregulary_recurrence_info"] = new JsonArray(d4.Select(x => (JsonNode)x.Value.ToString()).ToArray());
            if (J.Parse(p("aEquipmentInfo")) is JsonObject e) { wo["workorder_equipment_id"] = e.S("equipment_id"); wo["ec_im_category_id"] = e.S("equipment_category"); }
            if (J.Parse(p("equipmentSupply")) is JsonObject sup)
            {
                var n = 0;
                ((JsonObject)(D["supply_parts"] ??= new JsonObject()))[wo.S("workorder_id")] = new JsonArray(sup.Objs().SelectMany(g => g.Objs()).Select(s => (JsonNode)new JsonObject
                {
                    ["id"] = ++n, ["esp_subitem_id"] = n, ["esp_subitem_serial"] = s.S("serial_id"), ["esp_name"] = s.S("esp_name"), ["esp_size"] = s.S("esp_size"),
                    ["esp_cost"] = J.Num(s.S("esp_cost")), ["esp_expense_code"] = s.S("esp_expense"), ["esp_qty"] = (int)J.Num(s.S("esp_qty")), ["esp_notes"] = s.S("esp_notes"),
                }).ToArray());
            }
            if (p("is_completed") == "1") wo["workorder_status"] = "16";
            if (p("workOrderReActivate") == "1") wo["workorder_status"] = "1";
            return new JsonObject { ["status"] = "sucess", ["message"] = "Recurrence saved." };
        }

        public JsonArray SupplyParts(string woId) => new(D["supply_parts"]?[woId].Objs().Select(s => (JsonNode)new JsonObject { [s.S("id")] = s.DeepClone() }).ToArray() ?? Array.Empty<JsonNode>());

        static readonly Dictionary<string, string> statuses = new() { ["approve"] = "2", ["reject"] = "64", ["cancel"] = "32", ["reactivate"] = "1", ["complete"] = "16", ["followup"] = "128", ["onhold"] = "256" };

        /// <summary>approve/reject mark the user's active route (approve passes to the next, the last one approves the order).</summary>
        public JsonObject ChangeStatus(JsonObject user, string id, string status, string notes)
        {
            var wo = WO(id);
            if (wo == null || !statuses.TryGetValue(status, out var code)) return new JsonObject { ["status"] = "failed", ["message"] = "Update status failed." };
            if (status is "approve" or "reject")
            {
                var routes = wo["workorder_routes"].Objs().OrderBy(r => r.I("wor_sequence")).ToList();
                var route = routes.FirstOrDefault(r => r.S("wor_is_active") == "1" && r.S("wor_user_id") == user["info"].S("id")) ?? routes.FirstOrDefault(r => r.S("wor_is_active") == "1");
                if (route != null)
                {
                    route["wor_is_active"] = "0"; route["wor_status"] = status == "approve" ? "1" : "2"; route["wor_date_marked"] = J.Now; route["wor_notes"] = notes ?? "";
                    var next = routes.FirstOrDefault(r => r.S("wor_status") == "0" && r != route);
                    if (status == "approve" && next != null) { next["wor_is_active"] = "1"; code = wo.S("workorder_status"); }
                }
            }
            Note(wo, user, notes);
            wo["workorder_status"] = code;
            wo["workorder_status_updated_on"] = J.Now;
            return new JsonObject { ["status"] = "success", ["message"] = "Status updated." };
        }

        public bool Delete(string id) => WO(id) is JsonObject wo && A("work_orders").Remove(wo);

        public JsonObject Upload(string woId, string fileName, byte[] bytes)
        {
            var wo = WO(woId);
            if (wo == null) return new JsonObject { ["status"] = "failed", ["message"] = "Work order not found." };
            var name = fileName.Replace('\\', '/').Split('/').Last();
            var id = Files.Count == 0 ? 1 : Files.Keys.Max() + 1;
            Files[id] = (name, bytes);
            wo["wo_uploaded_file_id"] = id; wo["uploaded_file_description"] = name; wo["uploaded_file_filename"] = name;
            return new JsonObject { ["upload_id"] = id.ToString(), ["description"] = name, ["file_name"] = name, ["status"] = "success" };
        }

        /// <summary>The order's current attachment; the app puts "id/name" into workorder_id.</summary>
        public (string Name, byte[] Bytes)? Download(string idAndName)
        {
            var wo = WO(idAndName.Split('/')[0]);
            return wo != null && Files.TryGetValue(wo.I("wo_uploaded_file_id"), out var f) ? f : null;
        }
    }
}
