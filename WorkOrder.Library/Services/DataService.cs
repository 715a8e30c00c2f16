/*
 * Wraps the work order server's HTTP endpoints for the app. It turns each request into form fields
 * or query parameters, sends them through inherited GetRequest, PostRequest and
 * PostMultipartRequest helpers, and parses the JSON replies into models. Results come back in one
 * of three ways: as a returned model, as a DataServiceModel or Result wrapper, or through
 * ApiCallback or ApiDelegate callbacks. Login and RefreshToken both end in GetUserInfo, which
 * fills a session with two more calls. Work order creation runs ParsePostWO first, which caches a
 * save token in SaveToken, then posts inventories, notifications and recurrence. Device push
 * registration uses its own HttpClient with Basic authorization.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using jalneRo;
using jalneRo.Controls;
using jalneRo.Model;
using WorkOrder.Delegates;
using WorkOrder.Model;
using WorkOrder.Utils;
using Xamarin.Essentials;

namespace WorkOrder.Services
{
    /// <summary>
    /// Relies on the base class for IsConnected, BuildClient, GetUrlParam and the request helpers.
    /// Its own state is the cached SaveToken and the two delegate properties that take over login
    /// and refresh when Constants.UseRefit is set.
    /// </summary>
    public class DataService : BaseDataService, IDataService
    {
        /// <summary>
        /// Asks the server to start a password reset for one email address and reports only through
        /// the callback. No exception escapes the method body, because every step, parsing
        /// included, sits inside the try.
        /// </summary>
        public async Task ForgotPassword(string email, Action<ApiCallback> callback)
        {
            try
            {
                // The connectivity check runs before any request is built, so an offline device
                // makes no network call. The callback gets an Error with the fixed offline text
                // and the method returns.
                if (!IsConnected)
                {
                    callback?.Invoke(new ApiCallback(ApiState.Error) { ErrorMessage = "You'r offline, make sure your device is connected to the internet." });
                    return;
                }

                List<PostModel> param = new List<PostModel>()
                {
                    new PostModel()
                    {
                        Name = "email",
                        Value = email,
                    }
                };

                // The reset request is posted with a null session, as Login's credential request
                // is.
                var res = await PostRequest<string>(API.GetForgotPasswordURL,param,null);
                var json = JsonConvert.DeserializeObject<JObject>(res.Data);

                // Only the exact status text "failed" counts as a failure. A reply with no status
                // key, or with any other status, falls through to Result. A failed reply without a
                // "message" key throws on ToString, and the catch turns that into an Error.
                if(json.ContainsKey("status") && json["status"].ToString().Equals("failed"))
                {
                    callback?.Invoke(new ApiCallback(ApiState.Error) { ErrorMessage = json["message"].ToString() });
                    return;
                }

                // A Result here carries no data. Callers only learn that the server did not report
                // failure.
                callback?.Invoke(new ApiCallback(ApiState.Result));
            }
            catch(Exception ex)
            {
                // Any exception becomes an Error holding just the exception message. This includes
                // a non-JSON body, or a null one, that JsonConvert cannot turn into a JObject.
                callback?.Invoke(new ApiCallback(ApiState.Error) { ErrorMessage = ex.Message });
            }
        }

        /// <summary>
        /// Reads the form option lists for the session. Every top-level property of the reply is
        /// one option name with an array of strings. The show_completion entry is pulled out as a
        /// flag instead. Nothing here is caught, so parse errors reach the caller, which is
        /// GetUserInfo during login and refresh.
        /// </summary>
        public async Task<OptsModel> GetFormOptions(SessionModel session)
        {
            // The helper deserializes straight into a JObject, so the two null checks cover a
            // missing reply and a reply whose body produced no object.
            DataServiceModel<JObject> res = await GetRequest<JObject>(API.FormOptionsURL, session);
            if(res == null) {
                return null;
            }

            if(res.Data == null) {
                return null;
            }

            Dictionary<FormOption, FormOptionModel> result = new Dictionary<FormOption, FormOptionModel>();
            bool showCompletion = false;

            foreach (var item in res.Data.Properties())
            {
                // Each value is turned back into text and parsed as a string array. A property
                // whose value is not an array of strings throws here, and that ends the whole
                // parse.
                var values = JsonConvert.DeserializeObject<string[]>(item.Value.ToString());
                if (item.Name == "show_completion")
                {
                    // show_completion is not a form option. Its flag is read from index 1 of its
                    // value array, so that array needs at least two entries. It is then skipped so
                    // it never reaches the options dictionary.
                    showCompletion = values[1].ParseBoolean();
                    continue;
                }

                // The model keeps the server's option name and its raw value array. The dictionary
                // key is the FormOption that ToOpts maps the name to.
                var model = new FormOptionModel(item.Name, values);
                // Dictionary.Add throws if two property names map to the same FormOption.
                result.Add(item.Name.ToOpts(), model);
            }

            // OptsModel pairs the options dictionary with the completion flag. The flag stays
            // false when the reply has no show_completion entry.
            return new OptsModel(result, showCompletion);
        }

        /// <summary>
        /// Fetches the profile for an authenticated session. The body is taken as raw text, so the
        /// empty-array case can be checked before any deserialization is tried.
        /// </summary>
        public async Task<UserInfo> GetUserInformation(SessionModel session)
        {
            var res = await GetRequest<string>(API.GetUserInformationURL, session);
            // The server sends "[]" for a user with no information, so both that and an empty body
            // mean no user.
            if (res.Data.IsEmpty() || res.Data == "[]")
            {
                return null;
            }

            // The caller has already filtered out empty and "[]" bodies, so the "{}" fallbacks
            // inside ParseUserInfo are not reached from this path.
            return ParseUserInfo(res.Data);
        }

        /// <summary>
        /// Deserializes a profile body and attaches the raw text to the result. This lets later
        /// code read fields that UserInfo does not map.
        /// </summary>
        private UserInfo ParseUserInfo(string json)
        {
            // An empty body or "[]" is turned into "{}" so deserialization yields an empty
            // UserInfo rather than failing on an array. The raw text is kept in JSON.
            var info = JsonConvert.DeserializeObject<UserInfo>(json.IsEmpty() ? "{}" : json.Equals("[]") ? "{}" : json);
            info.JSON = json;
            return info;
        }

        /// <summary>
        /// Replacement login routine that outside code assigns. Login hands it the same four
        /// arguments it received, but only when Constants.UseRefit is true.
        /// </summary>
        public Func<string, string, Action<SessionModel>, Action<string>, Task> LoginRefit { get; set; }

        /// <summary>
        /// Exchanges a username and password for a fully built session. The outcome goes to exactly
        /// one of the two callbacks: onSuccess gets the SessionModel from GetUserInfo, and onError
        /// gets a message.
        /// </summary>
        public async Task Login(string username, string password, Action<SessionModel> onSuccess, Action<string> onError)
        {
            if (!IsConnected)
            {
                onError?.Invoke("You'r offline, make sure your device is connected to the internet.");
                return;
            }


            // When UseRefit is set, the whole login is delegated. If LoginRefit is unset, awaiting
            // the null task throws a NullReferenceException, which is not caught here.
            if(Constants.UseRefit){
                await LoginRefit?.Invoke(username, password, onSuccess, onError);
                return;
            }

            try
            {
                // The form sends the user's credentials together with a grant type and a client id
                // and secret from APIConfig. It goes to the credentials URL with no session
                // attached.
                var param = new List<PostModel>() {
                new PostModel(APIConfig.USERNAME,username),
                new PostModel(APIConfig.PASSWORD,password),
                new PostModel(APIConfig.GRANT_TYPE,APIConfig.GRANT_PASSWORD),
                new PostModel(APIConfig.CLIENT_ID,APIConfig.CLIENT_ID_VAL),
                new PostModel(APIConfig.CLIENT_SECRET,APIConfig.CLIENT_SECRET_VAL),
            };

                var res = await PostRequest<string>(API.GetCredentialsURL, param,null);
                if (res.Data.IsEmpty())
                {   
                    // An empty response reports an empty error message rather than a description.
                    onError?.Invoke("");
                    return;
                }

                var json = JsonConvert.DeserializeObject<JObject>(res.Data);

                // The server reports some failures inside a successful response as
                // "status":"failed" with a message, so these are checked before parsing the
                // session.
                if (json.ContainsKey("status") && json["status"].ParseString().Contains("failed"))
                {
                    onError?.Invoke(json["message"].ParseString());
                    return;
                }

                // The same raw token body is passed on. GetUserInfo deserializes it into a
                // SessionModel and then makes two more requests. If either of them throws, for
                // example on a null profile, onError receives that exception's message.
                var user = await GetUserInfo(res.Data);
                onSuccess?.Invoke(user);
                return;
            }
            catch(Exception ex)
            {
                // Network, parsing and session-building failures all end here as onError with the
                // exception message. onSuccess is not called.
                onError?.Invoke(ex.Message);
            }
        }

        /// <summary>
        /// Builds a full session from a token response by making two more calls: user information,
        /// then form options. Role, name and options are copied onto the session. A null user info
        /// or form options result makes this throw.
        /// </summary>
        private async Task<SessionModel> GetUserInfo(string json)
        {
            // The token reply is mapped directly onto SessionModel. That session then authorizes
            // the two follow-up requests right away, before its remaining fields are filled in.
            var user = JsonConvert.DeserializeObject<SessionModel>(json);
            var userInfo = await GetUserInformation(user);
            user.UserInfo = userInfo;
            // Scope takes the profile's role. A null profile from GetUserInformation throws at
            // this line.
            user.Scope = userInfo.Role;
            // Plain concatenation treats a null part as empty. For example, "Ann" and "Lee" give
            // "Ann Lee", and "Ann" with a null last name gives "Ann " with a trailing space.
            user.FullName = userInfo.FirstName + " " + userInfo.LastName;

            // Options are requested with the session that now holds the profile. A null OptsModel,
            // returned when the reply is missing, throws on the next line.
            var options = await GetFormOptions(user);
            user.FormOptions = options.Opts;
            user.ShowCompletion = options.ShowCompletion;

            return user;
        }

        /// <summary>
        /// Replacement refresh routine that outside code assigns. RefreshToken returns its result
        /// whenever Constants.UseRefit is true.
        /// </summary>
        public Func<SessionModel, Task<SessionModel>> RefreshTokenRefit { get; set; }

        /// <summary>
        /// Exchanges the session's refresh token for a new session. It returns null on an empty
        /// reply or a rejected grant. Otherwise it returns a newly built SessionModel from
        /// GetUserInfo, and the session passed in is not modified.
        /// </summary>
        public override async Task<SessionModel> RefreshToken(SessionModel session)
        {
            if(Constants.UseRefit){
                // As in Login, an unset delegate leaves a null task, and awaiting it throws a
                // NullReferenceException back to the caller.
                return await RefreshTokenRefit?.Invoke(session);
            }
            "Refresh Token".DebugPrint();

            // The refresh grant sends the stored refresh token with the same client id and secret
            // that Login uses.
            var param = new List<PostModel>() {
                new PostModel(APIConfig.REFRESH_TOKEN,session.RefreshToken),
                new PostModel(APIConfig.GRANT_TYPE,APIConfig.GRANT_REFRESH),
                new PostModel(APIConfig.CLIENT_ID,APIConfig.CLIENT_ID_VAL),
                new PostModel(APIConfig.CLIENT_SECRET,APIConfig.CLIENT_SECRET_VAL),
            };

            // Unlike the login call, this request passes no session argument.
            var res = await PostRequest<string>(API.GetCredentialsURL, param);
            if (res.Data.IsEmpty())
            {
                return null;
            }

            // The refresh is rejected when the response contains "invalid_grant". The caller gets
            // null, the same as for an empty response.
            if (res.Data.Contains("invalid_grant"))
            {
                return null;
            }

            // The returned session is rebuilt from the refresh reply. Profile and form options are
            // fetched again, so values held only on the old session are not carried over.
            return await GetUserInfo(res.Data);
        }

        /// <summary>
        /// Loads a flat id-to-text map through the callback form of GetRequest. Failures pass the
        /// helper's message on with null data.
        /// </summary>
        public async Task GetAdminList(ApiDelegate<Dictionary<string, string>> callback, SessionModel session)
        {
            await GetRequest<string>((s, d, m) =>
            {
                if (!s)
                {
                    callback?.Invoke(false, null, m);
                    return;
                }

                var json = JsonConvert.DeserializeObject<JObject>(d);
                Dictionary<string, string> data = new Dictionary<string, string>();
                foreach (var item in json.Properties())
                {
                    // Each property's value is stored as its JSON text. A nested object or array
                    // therefore arrives as serialized JSON, not as a plain string.
                    data.Add(item.Name, json[item.Name].ToString());
                }

                callback?.Invoke(s, data, null);

            }, API.GetAdminListURL, session).ConfigureAwait(false);
        }

        /// <summary>
        /// Loads the repeat choices as a flat object of string pairs. The pairs are handed on in
        /// the order the deserialized dictionary enumerates them.
        /// </summary>
        public async Task GetRepeatList(ApiDelegate<List<KeyValuePair<string, string>>> callback, SessionModel session)
        {
            var res = await GetRequest<string>(API.GetRepeatListURL, session);
            if (res.IsSuccess)
            {
                var json = JsonConvert.DeserializeObject<Dictionary<string, string>>(res.Data);
                callback?.Invoke(true, json.ToList(), null);
                return;
            }

            callback?.Invoke(false, null, res.Message);
        }

        /// <summary>
        /// Deletes one work order and reports progress through the callback. The callback is
        /// invoked without a null check, so it must be supplied. A null callback throws before the
        /// request is made.
        /// </summary>
        public async Task DeleteWorkOrder(string woID, SessionModel session, Action<ApiCallback> callback)
        {
            // The first callback, in the default state, signals that the delete has started,
            // before any request is made.
            callback(new ApiCallback());
            try
            {
                await GetRequest<string>(API.DeleteWorkOrderURL(woID), session);
                // Result is reported once the request completes without an exception; the response
                // body is not inspected.
                callback(new ApiCallback(ApiState.Result));
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
                // The error text is the exception message followed by a newline and the full stack
                // trace, so the receiver gets both in one string.
                callback(new ApiCallback(ApiState.Error) { ErrorMessage = ex.Message + "\n" + ex.StackTrace });
            }
        }

        /// <summary>
        /// Applies a status change and returns the work order as reloaded from the server. It
        /// returns null when the reply mentions failure, when the reload finds nothing, or when any
        /// exception occurs. Exceptions are logged and not rethrown.
        /// </summary>
        public async Task<WorkOrder.Model.WorkOrder> ChangeStatus(string woID, string status, SessionModel session, string notes = null)
        {
            try
            {
                bool useGet;
                switch (status)
                {
                    case "approve":
                    case "reject":
                        useGet = false;
                        break;
                    default:
                        useGet = true;
                        break;
                }

                // Only approve/reject with non-empty notes are POSTed, so approver notes can be
                // sent. Every other status, and approve/reject without notes, goes as a GET with
                // query parameters.
                if (useGet || notes.IsEmpty())
                {
                    // The id and status are concatenated into the query exactly as given. Any
                    // character that needs escaping must already be safe to appear in a URL.
                    var url = API.ChangeStatusURL + "?workorder_id=" + woID + "&status=" + status;
                    var res = await GetRequest<string>(url, session);
                    // The failure check is a plain substring test on the raw response. Any body
                    // containing "failed" counts as a failure and yields null.
                    if (res.Data.Contains("failed"))
                    {
                        return null;
                    }
                }
                else
                {
                    // The POST form carries the same two fields as the GET query, plus
                    // approver_notes added below.
                    var param = new List<PostModel>()
                    {
                        new PostModel(){Name = "workorder_id", Value = woID},
                        new PostModel(){Name = "status", Value = status}
                    };

                    // Always true on this branch, because only approve/reject with notes reach the
                    // POST.
                    if (status.Equals("approve") || status.Equals("reject"))
                    {
                        param.Add(new PostModel() { Name = "approver_notes", Value = notes });
                    }
                    var res = await PostRequest<string>(API.ChangeStatusURL, param, session);
                    if (res.Data.Contains("failed"))
                    {
                        return null;
                    }
                }

                // On success the updated work order is reloaded from the server rather than
                // patched locally. A failed reload also yields null.
                return await GetWorkOrderByID(woID, session);

            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
            }

            return null;
        }

        /// <summary>
        /// Posts the notification settings for a work order and returns a DataServiceModel. Its
        /// message is the server's text on both success and failure. A null notification throws
        /// ArgumentNullException before any request is made.
        /// </summary>
        public async Task<DataServiceModel<string>> SaveWorkOrderNotification(NotificationModel wo, string woID, SessionModel session)
        {
            if (wo == null)
            {
                throw new ArgumentNullException("Notification");
            }

            // SendToIDs is joined with commas, so recipients 4 and 9 are sent as "4,9". The day
            // counts and other recipients are passed through as the model holds them.
            var param = new List<PostModel>()
            {
                new PostModel("work_order_id", woID),
                new PostModel("scheduled_maintenance_admin_ids", wo.SendToIDs.Joined(",")),
                new PostModel("workorder_other_recipients", wo.OtherRecipient),
                new PostModel("scheduled_maintenance_assigned_num_days_before", wo.AssignedNotifDays),
                new PostModel("scheduled_maintenance_notify_inventory_num_day_before", wo.BeforeNextOccurrence),
            };

            // Both check flags are sent as "1" only when set. When unset, the key is left out
            // entirely rather than sent as "0".
            if (wo.AssignedDay)
            {
                param.Add(new PostModel("scheduled_maintenance_assigned_is_check_num_days_before", "1"));
            }

            if (wo.NotifyMe)
            {
                param.Add(new PostModel("scheduled_maintenance_is_notify_inventory", "1"));
            }

            // A notification for a work order not yet saved has no id, so it is tied to the
            // pending save by the cached save token. The token is requested only when none is
            // cached yet.
            if (woID.IsEmpty())
            {
                if (SaveToken == null)
                {
                    SaveToken = (await GetRequest<Dictionary<string, string>>(API.SaveTicketURL, session)).Data;
                }

                // The cached reply must contain a "save_token" key. A missing key, or a null reply
                // cached from a failed fetch, throws here, and this method does not catch it.
                param.Add(new PostModel("save_token", SaveToken["save_token"]));
            }

            // ConfigureAwait(false) lets the code after this await, including the parsing below,
            // resume off the caller's synchronization context.
            var resStr = await PostRequest<string>(API.PostNotificationURL, param, session).ConfigureAwait(false);
            // An empty body counts as failure, and the helper's message is returned instead of a
            // server message.
            if (resStr.Data.IsEmpty())
                return new DataServiceModel<string>(false, null, resStr.Message);
            var res = JsonConvert.DeserializeObject<JObject>(resStr.Data);
            // status_flag is read with ParseBoolean(false), and that result alone decides success.
            // The server's message is returned whether the flag is true or false.
            if (!res["status_flag"].ParseBoolean(false))
            {
                return new DataServiceModel<string>(false, null, res["message"].ParseString());
            }

            return new DataServiceModel<string>(true, res["message"].ParseString());
        }

        /// <summary>
        /// Loads the inventory tree of categories, subcategories and items for a building and
        /// location. Coalesce("") keeps a null id from being written into the query, so an unset id
        /// is sent as an empty value.
        /// </summary>
        public async Task GetInventoryCategory(ApiDelegate<BindList<InventoryCategory>> callback, InventoryModel wo, SessionModel session)
        {
            var param = GetUrlParam(new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("building_id", $"{wo.BuildingID.Coalesce("")}"),
                new KeyValuePair<string, string>("location_id", $"{wo.LocationID.Coalesce("")}"),
            });

            await GetRequest<string>((s, d, m) =>
            {
                if (!s)
                {
                    callback?.Invoke(false, null, m);
                    return;
                }

                // When there are no categories the server returns an array instead of an object,
                // which is mapped to an empty list.
                if (JToken.Parse(d) is JArray) {
                    callback?.Invoke(true, new BindList<InventoryCategory>(), null);
                    return;
                }

                // A body that is the literal JSON null passes the array check and deserializes to
                // null here. That case gets the "Response is empty." failure.
                var json = JsonConvert.DeserializeObject<JObject>(d);
                if (json == null)
                {
                    callback?.Invoke(false, null, "Response is empty.");
                    return;
                }

                var result = new BindList<InventoryCategory>();
                foreach (var item in json.Properties())
                {
                    // Each category value is parsed twice from its text: once as a JObject to
                    // reach the nested subcategories, and once as InventoryCategory for the
                    // category's own fields.
                    var jCategory = JsonConvert.DeserializeObject<JObject>(item.Value.ToString());
                    var category = JsonConvert.DeserializeObject<InventoryCategory>(jCategory.ToString());

                    var subCats = new BindList<InventorySubCategory>();
                    // The key must be present. A missing inventory_subcategories value is null,
                    // which fails the array test, and the else branch then calls ToString on it
                    // and throws.
                    var subCatJObject = jCategory["inventory_subcategories"];
                    // Subcategories may come either as an array or as an object keyed by id. Both
                    // shapes are flattened into one list.
                    if (subCatJObject is JArray)
                    {
                        var jSubCats = JsonConvert.DeserializeObject<JArray>(subCatJObject.ToString());
                        for (int i = 0; i < jSubCats.Count; i++)
                        {
                            subCats.Add(ParseSubCategory(jSubCats[i].ToString()));
                        }
                    }
                    else
                    {
                        var jSubCats = JsonConvert.DeserializeObject<JObject>(subCatJObject.ToString());
                        foreach (var property in jSubCats.Properties())
                        {
                            subCats.Add(ParseSubCategory(property.Value.ToString()));
                        }
                    }

                    category.SubCategories.AddRange(subCats, false);
                    result.Add(category);
                }

                callback?.Invoke(true, result, null);
                return;


            }, API.GetInventoryCategoryURL + param, session);
        }

        /// <summary>
        /// Builds one subcategory from its JSON text. The id and name come from the "id" and "name"
        /// keys, and either one missing throws on ToString. Items are then added one per property
        /// of inventory_items, in property order.
        /// </summary>
        private InventorySubCategory ParseSubCategory(string json)
        {
            var jSubCategory = JsonConvert.DeserializeObject<JObject>(json);
            InventorySubCategory subCategory = new InventorySubCategory()
            {
                ID = jSubCategory["id"].ToString(),
                Name = jSubCategory["name"].ToString()
            };

            // inventory_items must be a JSON object keyed by item id. An array here would fail to
            // parse as a JObject.
            foreach (var jInv in JsonConvert.DeserializeObject<JObject>(jSubCategory["inventory_items"].ToString()).Properties())
            {
                var item = JsonConvert.DeserializeObject<InventoryItem>(jInv.Value.ToString());
                subCategory.Items.Add(item);
            }
            return subCategory;
        }

        /// <summary>
        /// Posts a work order's inventory lines as one hand-built JSON object. The lines are tied
        /// either to an existing work order id or to the cached save token. A null list throws
        /// ArgumentNullException before any request is made.
        /// </summary>
        public async Task<DataServiceModel<string>> SaveWorkOrderInventories(string woID, BindList<InventoryModel> inventories, SessionModel session)
        {
            if (inventories == null)
            {
                throw new System.ArgumentNullException("Inventories");
            }

            // Builds a JSON object by hand, keyed by item id, e.g.
            // {"12":{"item_name":"Filter","cost":"4.5","quantity":"2","expensecode":"3"},"15":{...}}.
            // A comma is added before every entry except the first, detected by the length still
            // being 1 ("{"). Two items with the same key produce duplicate JSON keys.
            string inv = "{";
            foreach (var item in inventories)
            {
                if (inv.Length > 1)
                {
                    inv += ",";
                }

                // Cost and quantity are written through string interpolation, which formats
                // numbers with the current culture. For example, 4.5 becomes "4,5" where the comma
                // is the decimal separator. A null Expense sends a null expensecode.
                Dictionary<string, string> obj = new Dictionary<string, string>() {
                    { "item_name",item.Item?.Name},
                    { "cost",$"{item?.Cost}"},
                    { "quantity",$"{item?.QTY}"},
                    { "expensecode",item.Expense?.ID},
                };

                // The key is the item detail id when present, otherwise the item id, otherwise
                // "0". item.Item must not be null here, even though the dictionary above tolerates
                // a null Item.
                inv += $"\"{(item.Item.ItemDetailID.IsNotEmpty() ? item.Item.ItemDetailID : (item.Item.ID.Coalesce("0"))) }\":{JsonConvert.SerializeObject(obj)}";
            }

            inv += "}";

            // The whole JSON object is sent as the text of one form field, aInventory, not as
            // separate fields.
            var param = new List<PostModel>()
            {
                new PostModel("aInventory",inv),
            };

            // Without an id, inventories are linked through the save token; with an id, they go by
            // work_order_id. The two keys are never sent together.
            if (woID.IsEmpty())
            {
                if (SaveToken == null)
                {
                    SaveToken = (await GetRequest<Dictionary<string, string>>(API.SaveTicketURL, session)).Data;
                }

                param.Add(new PostModel("save_token", SaveToken["save_token"]));
            }
            else
            {
                param.Add(new PostModel("work_order_id", woID));
            }

            var resStr = await PostRequest<string>(API.PostInventoriesURL, param, session).ConfigureAwait(false);
            // On success the body is parsed as a JToken and read like the notification reply:
            // status_flag with a false default decides success, and the server message is passed
            // back either way.
            if (resStr.IsSuccess)
            {
                var res = JsonConvert.DeserializeObject<JToken>(resStr.Data);
                if (!res["status_flag"].ParseBoolean(false))
                {
                    return new DataServiceModel<string>(false, null, res["message"].ParseString());
                }

                return new DataServiceModel<string>(true, res["message"].ParseString());
            }
            else
            {
                return new DataServiceModel<string>(false, null, resStr.Message);
            }
        }

        /// <summary>
        /// Posts the recurrence setup for a work order. Regular and equipment orders send an
        /// aRepeats object and may send weekly days. Irregular orders send an index map of dates
        /// under one of two field names. Equipment orders also send equipment info and supply
        /// lines. The reply is returned as a dictionary of objects.
        /// </summary>
        public async Task<DataServiceModel<Dictionary<string, object>>> SaveOccurrence(WorkOrder.Model.WorkOrder wo, bool isComplete, bool woReactivate, SessionModel session)
        {
            string weeklyRepeat = null;
            string irregDates = null, irregDatesYearSchedule = null;

            Dictionary<string, Dictionary<string, Dictionary<string, string>>> woSupplyParts = null;
            Dictionary<string, string> woEquipment = null;
            Dictionary<string, string> regReccurenceObj = null;
            if (wo.IsRegularRecurrence || wo.IsEquipment)
            {
                // An unparsable or missing start date falls back to today. It is sent in
                // MM/dd/yyyy format and also serves as the default end date.
                var startDate = DateTime.TryParse(wo.RepeatStartOn, out DateTime s) ? s : DateTime.Now;

                // The repeat fields are gathered as PostModels and turned into a name-keyed
                // dictionary, which is sent as one nested aRepeats value. weekly_repeat_on is left
                // empty inside it, because weekly days go separately as weeklyRepeatOn.
                regReccurenceObj = new List<PostModel>()
                {
                    new PostModel("repeats_type", wo.RepeatType),
                    new PostModel("monthly_repeat_on", wo.RepeatMonthlyOn),
                    new PostModel("weekly_repeat_on", ""),
                    new PostModel("repeat_every", wo.RepeatEvery),
                    new PostModel("starts_on", startDate.ToString("MM/dd/yyyy")),
                    new PostModel("ends", wo.RepeatEndType),
                    new PostModel("after", wo.RepeatAfter.Coalesce("")),
                    new PostModel("on", wo.RepeatEndOn.Coalesce(startDate.ToString("MM/dd/yyyy")))
            }.ToDictionary();

                // Weekly days are sent as a map of each value to itself, e.g. "1,3" becomes
                // {"1":"1","3":"3"}. Equipment schedules never send them.
                if (wo.RepeatWeeklyOn.IsNotEmpty() && !wo.IsEquipment) {weeklyRepeat = JsonConvert.SerializeObject(wo.RepeatWeeklyOn.Coalesce("").Split(','
                    ).Select(item => new KeyValuePair<string, string>(item, item)
                    ).ToDictionary(key => key.Key, val => val.Value));}



            }
            else if (wo.RecurringType == Constants.MODE_RECURRING_IRREGULAR)
            {
                // The lambda captures the counter, and Select is lazy. Because ToDictionary
                // enumerates the sequence exactly once, the keys run 0, 1, 2 in date order. A
                // second enumeration would keep counting from where the first stopped.
                int index = 0;
                // Irregular dates become a zero-based index map, e.g. ["a","b"] becomes
                // {"0":"a","1":"b"}. RecurringType 1 and 4 only differ in the field name they are
                // posted under.
                irregDates = JsonConvert.SerializeObject(wo.IrregularDates.Select(item =>
                {
                    return new KeyValuePair<string, string>($"{index++}", item);
                }).ToDictionary(key => key.Key, val => val.Value));
            }
            else if (wo.RecurringType == Constants.MODE_RECURRING_IRREGULAR_YEARLY)
            {
                int index = 0;
                // Same indexing as the irregular case above. Only the variable, and therefore the
                // posted field name, differs.
                irregDatesYearSchedule = JsonConvert.SerializeObject(wo.IrregularDates.Select(item =>
                {
                    return new KeyValuePair<string, string>($"{index++}", item);
                }).ToDictionary(key => key.Key, val => val.Value));
            }

            if (wo.IsEquipment)
            {
                // wo.Equipment and its Category must be set for equipment orders. The subcategory
                // field is sent empty.
                woEquipment = new Dictionary<string, string>()
                {
                    { "equipment_id",wo.Equipment.ID},
                    { "equipment_category",wo.Equipment.Category.Key},
                    { "equipment_subcategory",""},
                };


                int indexer = 0;
                var eSupply = wo.SupplyAndParts.Select(item =>
                {
                    Dictionary<string, string> obj = new Dictionary<string, string>()
                    {
                        {"esp_name",item.Name },
                        {"esp_size",item.EspSize },
                        {"esp_qty",$"{item.QTY}" },
                        {"esp_notes",item.Notes },
                        {"esp_cost",item.Cost.ToString() },
                        {"esp_expense",item.ExpenseCode.ToString() },
                    };

                    // serial_id is added only for parts that have a serial, so the other parts
                    // carry six fields and not seven.
                    if (item.Serial.IsNotEmpty())
                    {
                        obj.Add("serial_id", item.Serial);
                    }

                    // Supply entries are numbered from 1 (pre-increment). All of them are then
                    // nested under the single key "1".
                    return new KeyValuePair<string, Dictionary<string, string>>($"{++indexer}", obj);
                }).ToDictionary(key => key.Key, val => val.Value);
                // With two parts the value is {"1":{"1":{...},"2":{...}}}. The outer "1" wraps the
                // whole numbered set.
                woSupplyParts = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>() {
                { "1", eSupply }
            };
            }

            // work_order_id comes from wo.ID. When called from PostWorkOrder, that is the id the
            // server just assigned. The two flags are sent as "1" or "0".
            var param = new List<PostModel>()
            {
                new PostModel("work_order_id",wo.ID),
                new PostModel("is_completed",isComplete ? "1" : "0"),
                new PostModel("workOrderReActivate",woReactivate ? "1" : "0"),
            }.ToList();

            if (wo.IsRegularRecurrence || wo.IsEquipment)
            {
                // regReccurenceObj is always set when this condition holds, so the empty fallback
                // is not reached.
                if (regReccurenceObj != null)
                {
                    param.Add(new PostModel("aRepeats", regReccurenceObj));
                }
                else
                {
                    param.Add(new PostModel("aRepeats", ""));
                }
            }

            // Each optional block is added only when it was built above. For example, an irregular
            // order sends neither aRepeats nor weeklyRepeatOn.
            if (weeklyRepeat.IsNotEmpty())
            {
                param.Add(new PostModel("weeklyRepeatOn", weeklyRepeat));
            }

            if (irregDates.IsNotEmpty())
            {
                param.Add(new PostModel("aIrregularRecurringDates", irregDates));
            }

            if (irregDatesYearSchedule.IsNotEmpty())
            {
                param.Add(new PostModel("aIrregularRecurringYearSchedule", irregDatesYearSchedule));
            }

            if (woEquipment != null)
            {
                param.Add(new PostModel("aEquipmentInfo", woEquipment));
            }

            if (woSupplyParts != null)
            {
                param.Add(new PostModel("equipmentSupply", woSupplyParts));
            }

            var res = await PostRequest<string>(API.PostWoRecurringURL, param, session);
            if (res.IsSuccess)
            {
                // The reply is read as a string-keyed object dictionary, so nested JSON values
                // arrive as Json.NET tokens, not as plain strings.
                var data = JsonConvert.DeserializeObject<Dictionary<string, object>>(res.Data);
                return new DataServiceModel<Dictionary<string, object>>(data);
            }

            return new DataServiceModel<Dictionary<string, object>>(false, null, res.Message);
        }

        /// <summary>
        /// Callback wrapper over the returning overload below. It never passes null data, so a
        /// failed load hands the callback an empty list along with the failure message.
        /// </summary>
        public async Task GetSupplyAndParts(ApiDelegate<BindList<SupplyPartModel>> callback, string woID, SessionModel session)
        {
            var result = await GetSupplyAndParts(woID, session);
            // Failure still hands an empty list to the callback, while success passes a null
            // message.
            callback?.Invoke(result.IsSuccess, result.IsSuccess ? result.Data : new BindList<SupplyPartModel>(), result.IsSuccess ? null : result.Message);
        }

        /// <summary>
        /// Loads a work order's supply and part lines. Exceptions from parsing are not caught here.
        /// They reach the caller, including the callback wrapper above.
        /// </summary>
        public async Task<DataServiceModel<BindList<SupplyPartModel>>> GetSupplyAndParts(string woID, SessionModel session)
        {
            var res = await GetRequest<string>(API.GetSupplyPartURL(woID), session);
            if (res.IsSuccess)
            {
                var json = JToken.Parse(res.Data);
                var supplies = new BindList<SupplyPartModel>();
                // Only an array response is read; each element is an object whose values are
                // parts. Any other shape gives an empty list that still reports success.
                if (json is JArray)
                {
                    var parts = json as JArray;
                    for (int i = 0; i < parts.Count; i++)
                    {
                        // Each array element is parsed as an object, and every one of its property
                        // values becomes a part. An element that is not an object makes
                        // JObject.Parse throw.
                        var part = JObject.Parse(parts[i].ToString());
                        foreach (var item in part.Properties())
                        {
                            supplies.Add(ParseSupplyPart(item.Value.ToString()));
                        }
                    }
                }

                return new DataServiceModel<BindList<SupplyPartModel>>(true, supplies);
            }

            return new DataServiceModel<BindList<SupplyPartModel>>(false, null, res.Message);
        }

        private SupplyPartModel ParseSupplyPart(string json)
        {
            return JsonConvert.DeserializeObject<SupplyPartModel>(json);
        }

        /// <summary>
        /// Loads the equipment list together with the distinct categories found in it. A failed
        /// request returns the helper's message, and a reply that is not an array returns "Response
        /// unknown.".
        /// </summary>
        public async Task<DataServiceModel<WOEquipment>> GetEquipments(SessionModel session)
        {
            var res = await GetRequest<string>(API.GetEquipmentsURL, session);
            if (!res.IsSuccess)
            {
                return new DataServiceModel<WOEquipment>(false, null, res.Message);
            }

            var json = JToken.Parse(res.Data) as JArray;
            if (json != null)
            {
                BindList<EquipmentModel> data = new BindList<EquipmentModel>();
                var cats = new Dictionary<string, string>();
                for (int i = 0; i < json.Count; i++)
                {
                    var item = JObject.Parse(json[i].ToString());
                    // Every field is read with ParseString from the flat equipment row. The
                    // category is kept as an id and name pair, so it can also feed the category
                    // list.
                    var e = new EquipmentModel()
                    {
                        ID = item["equipment_id"].ParseString(),
                        Name = item["equipment_name"].ParseString(),
                        Category = new KeyValuePair<string, string>(item["equipment_category_id"].ParseString(), item["equipment_category_name"].ParseString()),
                        BuildingID = item["building_id"].ParseString(),
                        LocationID = item["location_id"].ParseString(),
                    };

                    // Categories are deduplicated by key, keeping the first name seen, so the
                    // category list holds one entry per key.
                    if (!cats.ContainsKey(e.Category.Key))
                    {
                        cats.Add(e.Category.Key, e.Category.Value);
                    }

                    data.Add(e);
                }

                // The equipment is copied into a plain List, so WOEquipment holds its own list,
                // not the BindList built here.
                var clone = new List<EquipmentModel>(data);
                var result = new WOEquipment(cats.ToList(), clone);
                return new DataServiceModel<WOEquipment>(true, result);
            }

            return new DataServiceModel<WOEquipment>(false, null, "Response unknown.");
        }

        /// <summary>
        /// Callback wrapper over the returning overload. Success passes the WOEquipment and a null
        /// message, and failure passes null data and the message.
        /// </summary>
        public async Task GetEquipments(ApiDelegate<WOEquipment> callback, SessionModel session)
        {
            var result = await GetEquipments(session);
            if (result.IsSuccess)
            {
                callback?.Invoke(true, result.Data, null);
                return;
            }

            callback?.Invoke(false, null, result.Message);
        }

        /// <summary>
        /// Looks up cost and quantity for an inventory item. It queries the same URL as
        /// GetInventoryCategory, but with more filters, and reads the reply as an object keyed by
        /// item id. is_add_item is sent in every case, while the other filters are added only when
        /// non-empty.
        /// </summary>
        public async Task<InventoryCostQTY> InventoryCostandQTY(InventoryParameter invParam, SessionModel session)
        {
            var param = new List<KeyValuePair<string, string>>() {
                new KeyValuePair<string, string>("is_add_item",invParam.IsAddItem ? "1" : "0")
            };

            if (invParam.BuildingID.IsNotEmpty())
            {
                param.Add(new KeyValuePair<string, string>("building_id", invParam.BuildingID));
            }

            if (invParam.LocationID.IsNotEmpty())
            {
                param.Add(new KeyValuePair<string, string>("location_id", invParam.LocationID));
            }

            if (invParam.ItemID.IsNotEmpty())
            {
                param.Add(new KeyValuePair<string, string>("inventory_item_id", invParam.ItemID));
            }

            if (invParam.CategoryID.IsNotEmpty())
            {
                param.Add(new KeyValuePair<string, string>("inventory_category_id", invParam.CategoryID));
            }

            if (invParam.SubCategoryID.IsNotEmpty())
            {
                param.Add(new KeyValuePair<string, string>("inventory_subcategory_id", invParam.SubCategoryID));
            }

            string p = GetUrlParam(param);

            try
            {
                var res = await GetRequest<string>(API.GetInventoryCategoryURL + p, session);
                // The response is an object keyed by item id. Only the first entry is used, and
                // its key is stored as AddItemID. Empty or failed responses yield a blank
                // InventoryCostQTY.
                var items = JsonConvert.DeserializeObject<Dictionary<string, InventoryCostQTY>>(res.Data);
                if (!items.IsEmpty())
                {
                    // The first key is used twice: once to pick the entry and once as AddItemID,
                    // so the returned object records which item id it came from.
                    var costQty = items[items.Keys.ToArray()[0]];
                    costQty.AddItemID = items.Keys.ToArray()[0];
                    return costQty;
                }
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
            }

            return new InventoryCostQTY();
        }

        /// <summary>
        /// Builds the status choices locally without any request. Each ID is the status code as
        /// text and each Text its display string, in the fixed order listed. Task.FromResult only
        /// wraps the ready list.
        /// </summary>
        public async Task<ObservableCollection<SelectionModel>> GetSatus()
        {
            var status = new ObservableCollection<SelectionModel>() {
                new SelectionModel() { ID = $"{WOStatus.WOStatusNew.GetCode()}", Text = WOStatus.WOStatusNew.GetString()},
                new SelectionModel() { ID = $"{WOStatus.WOStatusApproved.GetCode()}", Text = WOStatus.WOStatusApproved.GetString()},
                new SelectionModel() { ID = $"{WOStatus.WOStatusAssigned.GetCode()}", Text = WOStatus.WOStatusAssigned.GetString()},
                new SelectionModel() { ID = $"{WOStatus.WOStatusCancelled.GetCode()}", Text = WOStatus.WOStatusCancelled.GetString()},
                new SelectionModel() { ID = $"{WOStatus.WOStatusCompleted.GetCode()}", Text = WOStatus.WOStatusCompleted.GetString()},
                new SelectionModel() { ID = $"{WOStatus.WOStatusRejected.GetCode()}", Text = WOStatus.WOStatusRejected.GetString()},
                new SelectionModel() { ID = $"{WOStatus.WOStatusFollowUpNeeded.GetCode()}", Text = WOStatus.WOStatusFollowUpNeeded.GetString()},
                new SelectionModel() { ID = $"{WOStatus.WOStatusOnHold.GetCode()}", Text = WOStatus.WOStatusOnHold.GetString()},
            };

            return await Task.FromResult(status);
        }

        public async Task<BindList<ServerModel>> GetServers()
        {
            // The built-in test site is always first. Fetched servers are appended after it,
            // sorted by name, and a failed fetch leaves only this entry.
            string json = "[{\"client_site_name\":\"Live Test Site\",\"client_site_url\":\"test-site\",\"is_test_site\":0}]";
            var res = JsonConvert.DeserializeObject<BindList<ServerModel>>(json);

            try
            {
                // The server list is fetched with a null session, the same as the other calls made
                // before login.
                var s = await GetRequest<string>(API.GetServerListURL(true), null);
                var servers = JsonConvert.DeserializeObject<BindList<ServerModel>>(s.Data);
                if (servers != null)
                {
                    // Fetched servers are sorted by ClientSiteName with the default string
                    // comparer before being appended.
                    res.AddRange(servers.OrderBy(arg => arg.ClientSiteName).ToList(), false);
                }
            }
            catch(Exception ex)
            {
                ex.PrintStackTrace();
            }


            return res;
        }

        /// <summary>
        /// Forms the full address of a push-registration endpoint by appending the given path to a
        /// fixed base. Only the two device methods below use it.
        /// </summary>
        private string FCMServer(string path)
        {
            return $"https://push-functions.example/{path}";
        }

        /// <summary>
        /// Recomputed on every read. The "user:password" text is UTF-8 encoded, base64 encoded and
        /// prefixed with "Basic ", as the HTTP Basic scheme requires.
        /// </summary>
        private string BasicAuthFCM
        {
            get
            {
                var plainTextBytes = Encoding.UTF8.GetBytes($"{"FCM_USER_PLACEHOLDER"}:{"FCM_PASSWORD_PLACEHOLDER"}");
                var base64 = Convert.ToBase64String(plainTextBytes);
                return $"Basic {base64}";
            }
        }

        /// <summary>
        /// Registers a push token with the push service through a client from BuildClient, which
        /// the using block disposes. The form sends the uid, the user name, the current API base
        /// URL as "server", and the token. Failures come back as a Result holding the exception
        /// message and false.
        /// </summary>
        public async Task<Result<string>> RegisterDevice(string uid, string userName, string token, string deviceID = null)
        {
            using (var client = BuildClient(15))
            {
                try
                {
                    // TryAddWithoutValidation adds the header without the framework checking its
                    // format.
                    client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", BasicAuthFCM);

                    List<KeyValuePair<string, string>> keys = new List<KeyValuePair<string, string>>(){
                        new KeyValuePair<string,string>("uid",uid),
                        new KeyValuePair<string,string>("user_name",userName),
                        new KeyValuePair<string,string>("server",API.BaseURL),
                        new KeyValuePair<string,string>("token",token),
                    };


                    var req = new HttpRequestMessage
                    {
                        Method = HttpMethod.Post,
                        RequestUri = new Uri(FCMServer("registerDevice")),
                        Content = new FormUrlEncodedContent(keys)
                    };

                    HttpResponseMessage res = await client.SendAsync(req);

                    // The body is read before EnsureSuccessStatusCode, so an error status throws
                    // and returns only the exception message, not the body.
                    string s = await res.Content.ReadAsStringAsync();
                    res.EnsureSuccessStatusCode();
                    return new Result<string>(s);
                }
                catch (Exception ex)
                {
                    ex.PrintStackTrace();
                    return new Result<string>(ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Unregisters a push token, with the same client, header and error handling as
        /// RegisterDevice. Only the token is sent.
        /// </summary>
        public async Task<Result<string>> UnregisterDevice(string token, string deviceID = null)
        {
            using (var client = BuildClient(15))
            {
                try
                {
                    client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", BasicAuthFCM);

                    List<KeyValuePair<string, string>> keys = new List<KeyValuePair<string, string>>(){
                        new KeyValuePair<string,string>("token",token),
                    };


                    var req = new HttpRequestMessage
                    {
                        Method = HttpMethod.Post,
                        RequestUri = new Uri(FCMServer("unRegisterDevice")),
                        Content = new FormUrlEncodedContent(keys)
                    };

                    HttpResponseMessage res = await client.SendAsync(req);

                    string s = await res.Content.ReadAsStringAsync();
                    res.EnsureSuccessStatusCode();
                    return new Result<string>(s);
                }
                catch (Exception ex)
                {
                    ex.PrintStackTrace();
                    return new Result<string>(ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Loads the blackout dates for a selected date. WOUtils.Converter is passed to the
        /// deserializer. A failed request or any exception gives an empty list, never null.
        /// </summary>
        public async Task<BindList<BlackoutDate>> GetBlackoutDates(DateTime selectedDate, SessionModel session)
        {
            try
            {
                var res = await GetRequest<string>(API.GetBlackoutDatesURL(selectedDate), session).ConfigureAwait(false);
                if (res.IsSuccess)
                {
                    return JsonConvert.DeserializeObject<BindList<BlackoutDate>>(res.Data, WOUtils.Converter);
                }
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
            }

            return new BindList<BlackoutDate>();
        }

        /// <summary>
        /// Runs an advanced work order search as a form POST and hands the mapped work orders to
        /// the callback. Failures inside the helper arrive as its message, and exceptions thrown
        /// while building or sending are caught here and reported with their message.
        /// </summary>
        public async Task SearchAdvance(WOPaging paging, SearchAdvancedAction searchParam, ApiDelegate<BindList<WorkOrder.Model.WorkOrder>> callbak, SessionModel session, bool useOrderParam = false)
        {
            try
            {
                var param = new List<PostModel>()
                {
                    new PostModel("page",paging.Page.ToString()),
                    new PostModel("limit",paging.Limit.ToString()),

                };

                // Order field and type are sent only when asked for. Otherwise the server's
                // default ordering applies.
                if (useOrderParam)
                {
                    param.Add(new PostModel(APIConfig.ORDER_FIELD, paging.OrderField));
                    param.Add(new PostModel(APIConfig.ORDER_TYPE, paging.OrderType));
                }

                // The status filter is sent as the sum of the selected status codes, which reads
                // as a bit mask. For example, codes 1, 2 and 8 give 11. With no selection, every
                // status from ListOfWOStatus is summed, so "all" is sent explicitly rather than as
                // 0.
                int status = 0;
                if (searchParam.Status.IsEmpty)
                {
                    WOEnumUtils.ListOfWOStatus().ForEach(arg => status += arg.GetCode());
                }
                else
                {
                    searchParam.Status.ToList().ForEach(arg => status += arg.GetCode());
                }

                param.Add(new PostModel("workorder_status", $"{status}"));
                // Each unset filter id is replaced by "0" through Coalesce.
                param.Add(new PostModel("building_id", searchParam.BuildingID.Coalesce("0")));
                param.Add(new PostModel("location_id", searchParam.LocationID.Coalesce("0")));
                param.Add(new PostModel("requester_id", searchParam.RequestedID.Coalesce("0")));
                param.Add(new PostModel("approver_id", searchParam.ApproverID.Coalesce("0")));
                param.Add(new PostModel("workorder_id", searchParam.WorkOrderID.Coalesce("0")));
                // A negative assigned id means "no worker" and is sent as 0.
                param.Add(new PostModel("worker_id", $"{(searchParam.AssignedID < 0 ? 0 : searchParam.AssignedID)}"));
                // The id range is sent only when a start id exists and UseContextRange is set,
                // e.g. "100-250". Otherwise the literal "0" is sent.
                if (!searchParam.WorkOrderIDFrom.IsEmpty() && searchParam.UseContextRange)
                {
                    param.Add(new PostModel("id_range", $"{searchParam.WorkOrderIDFrom}-{searchParam.WorkOrderIDTo}"));
                }
                else
                {
                    param.Add(new PostModel("id_range", "0"));
                }

                // DateID is sent twice, once as date_id here and again as date_range_id further
                // down.
                param.Add(new PostModel("date_id", searchParam.DateID.Coalesce("0")));

                // The date range uses the same rule, but its fallback is an empty string, not "0".
                if (!searchParam.DateFrom.IsEmpty() && searchParam.UseContextRange)
                {
                    param.Add(new PostModel("date_range", $"{searchParam.DateFrom}-{searchParam.DateTo}"));
                }
                else
                {
                    param.Add(new PostModel("date_range", ""));
                }

                param.Add(new PostModel("sort_by", searchParam.SortByID.Coalesce("0")));
                param.Add(new PostModel("sort_type", searchParam.SortTypeID.Coalesce("0")));

                // view_by is omitted entirely when ViewByID is not an integer.
                if (int.TryParse(searchParam.ViewByID, out int viewID))
                {
                    param.Add(new PostModel("view_by", viewID.ToString()));
                }
                param.Add(new PostModel("is_default_setting", $"{(searchParam.IsDefault ? 1 : 0)}"));
                param.Add(new PostModel("query_name", searchParam.QueryName.Coalesce("")));
                param.Add(new PostModel("category_of_request_id", searchParam.CategoryID.Coalesce("0")));
                param.Add(new PostModel("date_range_id", searchParam.DateID.Coalesce("0")));

                // MappingWO turns the raw reply text into work orders, using the session.
                await PostRequest<string>((success, data, message) =>
                {
                    if (success)
                    {
                        callbak?.Invoke(true, data.MappingWO(session), null);
                    }
                    else
                    {
                        callbak?.Invoke(false, null, message);
                    }
                }, API.GetSearchWoAdvanceURL, param, session);
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
                callbak?.Invoke(false, null, ex.Message);
            }
        }

        /// <summary>
        /// Runs a keyword search as a GET with everything in the query string. Paging, the keyword
        /// and the within-selection flag are sent in every case. The filter fields are added only
        /// when searching within a selection, and their source depends on SearchType.
        /// </summary>
        public async Task SearchByKeyword(WOPaging paging, SearchKeyword searchParam, ApiDelegate<BindList<WorkOrder.Model.WorkOrder>> callbak, SessionModel session)
        {
            var role = session.UserInfo.UserType;

            Dictionary<string, string> p = new Dictionary<string, string>() {
                {APIConfig.LIMIT,paging.Limit.ToString() },
                {APIConfig.PAGE,paging.Page.ToString() },
            };

            p.Add("keyword", searchParam.Keyword);
            p.Add("is_search_within_filter_selected", searchParam.SearchWithinSelected ? "1" : "0");

            if (searchParam.SearchWithinSelected)
            {
                if (searchParam.SearchType == WOSearchType.ByFilterParameter)
                {
                    var s = searchParam.FilterParam;
                    // In filter-parameter mode query_id and date_range_id are sent empty, and
                    // approver and worker fall back to empty strings.
                    p.Add("query_id", "");
                    p.Add("approver_id", s.ApproverID.Coalesce(""));
                    p.Add("worker_id", s.WorkerID.Coalesce(""));
                    // Unlike SearchAdvance, this endpoint takes status codes as a bracketed list,
                    // e.g. "[1,2,8]", not as a sum.
                    p.Add("istatus", $"[{s.Status.Select(arg => $"{arg.GetCode()}").Joined(",")}]");
                    p.Add("date_range_id", "");
                }
                else
                {
                    // A missing advanced search is replaced by a fresh SearchAdvancedAction, so
                    // the fields below read that object's defaults.
                    var s = searchParam.SearchAdvance ?? new SearchAdvancedAction();
                    // A missing or unparsable DateID becomes -1, which sends an empty
                    // date_range_id.
                    int dateID = int.TryParse(s.DateID, out int tmp) ? tmp : -1;

                    p.Add("date_range_id", dateID >= 0 ? $"{dateID}" : "");

                    // A selected saved query takes precedence over the QueryID on the advanced
                    // search; a negative QueryID sends an empty value.
                    if (searchParam.SavedQuery != null)
                    {
                        p.Add("query_id", searchParam.SavedQuery.QueryID.ToString());
                    }
                    else
                    {
                        p.Add("query_id", s.QueryID >= 0 ? $"{s.QueryID}" : "");
                    }

                    p.Add("approver_id", s.ApproverID.Coalesce(""));
                    // Unlike the approver, whose fallback is an empty string, a negative worker id
                    // is sent as "0".
                    p.Add("worker_id", s.AssignedID >= 0 ? $"{s.AssignedID}" : "0");
                    // An empty status selection is sent here as "[]". SearchAdvance instead sums
                    // every status when nothing is selected.
                    p.Add("istatus", $"[{s.Status.Select(arg => $"{arg.GetCode()}").Joined(",")}]");
                }
            }

            var url = API.GetWorkorderSearchByKeywordURL + GetUrlParam(p);
            try
            {
                await GetRequest<string>((success, data, message) =>
                {
                    if (success)
                    {
                        callbak?.Invoke(true, data.MappingWO(session), null);
                    }
                    else
                    {
                        callbak?.Invoke(false, null, message);
                    }
                }, url, session);
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
                callbak?.Invoke(false, null, ex.Message);
            }
        }

        /// <summary>
        /// Runs the saved-filter search as a GET. The role taken from session.UserInfo decides
        /// which fields are sent, so the session must already carry the profile that GetUserInfo
        /// sets.
        /// </summary>
        public async Task SearchByFilterParameter(WOPaging pagging, SearchFilterParam searchParam, ApiDelegate<BindList<WorkOrder.Model.WorkOrder>> callbak, SessionModel session)
        {
            try
            {

                WORole role = session.UserInfo.UserType;

                Dictionary<string, string> p = new Dictionary<string, string>() {
                {APIConfig.LIMIT,pagging.Limit.ToString() },
                {APIConfig.PAGE,pagging.Page.ToString() },
            };

                // getrecord_count is sent as "0" in every case.
                p.Add("getrecord_count", "0");

                // Only admins and supervisors send the saved query and date range. Other roles get
                // the server defaults.
                if (role == WORole.WORoleAdmin || role == WORole.WORoleSupervisor)
                {
                    // A missing saved query or date range sends "0" through the null-coalescing
                    // fallbacks.
                    p.Add("query_id", $"{searchParam.SavedQuery?.QueryID ?? 0}");
                    p.Add("date_range_id", searchParam.DateRange?.ID ?? "0");
                }
                p.Add("approver_id", searchParam.Approver?.ID ?? "0");
                p.Add("worker_id", searchParam.Worker?.ID ?? "0");

                // Requesters never send a status filter. Other roles with none selected send every
                // status from WOStatusAsList as a comma list, e.g. "[1,2,4]".
                if (role != WORole.WORoleRequester)
                {
                    string status = "";
                    if (searchParam.Status.IsEmpty)
                    {
                        WOEnumUtils.WOStatusAsList().ToList().ForEach(
                            arg => status += $"{(status.IsEmpty() ? "" : ",")}{arg.GetCode()}");
                    }
                    else
                    {
                        searchParam.Status.ToList().ForEach(
                            arg => status += $"{(status.IsEmpty() ? "" : ",")}{arg.GetCode()}");
                    }

                    p.Add("istatus", $"[{status}]");
                }

                // is_set_default is sent only for workers.
                if (role == WORole.WORoleWorker)
                {
                    p.Add("is_set_default", searchParam.IsDefault ? "1" : "0");
                }

                // Workers are sorted by requester, and every other role by status id, always
                // ascending.
                p.Add("sort_field", role == WORole.WORoleWorker ? "requester" : "status_id");
                p.Add("sort_type", "ASC");

                var url = API.GetSearchByFilterURL + GetUrlParam(p);
                await GetRequest<string>((success, data, message) =>
                {
                    if (!success)
                    {
                        callbak?.Invoke(false, null, message);
                        return;
                    }

                    // On success the callback is called without a message argument.
                    callbak?.Invoke(true, data.MappingWO(session));
                }, url, session);
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
                callbak?.Invoke(false, null, ex.Message);
            }
        }

        public async Task GetSavedQuery(ApiDelegate<BindList<QueryModel>> callback, SessionModel session)
        {
            try
            {
                await GetRequest<string>((s, d, m) =>
                {
                    if (s)
                    {
                        var json = JsonConvert.DeserializeObject<BindList<QueryModel>>(d);
                        callback?.Invoke(true, json, null);
                        return;
                    }

                    callback?.Invoke(false, null, m);

                }, API.GetSaveQueryURL, session);
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
                callback?.Invoke(false, null, ex.Message);
            }
        }

        /// <summary>
        /// Loads the filter conditions of a saved query. An empty body is reported as success with
        /// null data, so callers must handle a null result.
        /// </summary>
        public async Task GetFilterParamByQuery(string queryID, SessionModel session, ApiDelegate<WOSearchSavedQueryResults> callback)
        {
            try
            {
                // The query id is appended to the URL exactly as given.
                var url = $"{API.GetViewConditionsByQueryURL}{"?query_id=" + queryID}";
                await GetRequest<string>((s, d, m) =>
                {
                    if (s)
                    {
                        if (d.IsEmpty())
                        {
                            callback?.Invoke(true, null, null);
                            return;
                        }

                        var result = JsonConvert.DeserializeObject<List<WOSearchSavedQueryResults>>(d);
                        // Only the first result is used; an empty array would throw here.
                        callback?.Invoke(true, result[0], null);
                        return;
                    }

                    callback?.Invoke(false, null, m);

                }, url, session);
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
                callback?.Invoke(false, null, ex.Message);
            }
        }

        /// <summary>
        /// Deletes a saved query by id and hands the raw reply text to the callback as its data.
        /// </summary>
        public async Task DeleteSavedQuery(int queryId, SessionModel session, ApiDelegate<string> callback)
        {
            try
            {
                var url = API.DeleteSaveQueryURL + "?query_id=" + queryId.ToString();
                await GetRequest<string>((s, d, m) =>
                {
                    if (s)
                    {
                        callback?.Invoke(true, d, null);
                        return;
                    }

                    callback?.Invoke(false, null, m);

                }, url, session);
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
                callback?.Invoke(false, null, ex.Message);
            }
        }

        /// <summary>
        /// Loads permit details and their equipment lines for a work order. Any exception caught
        /// here is reported with the fixed text "Failed to get permits", not with the exception
        /// message.
        /// </summary>
        public async Task GetPermit(SessionModel session, int woID, ApiDelegate<PermitModel> callback)
        {
            try
            {
                await GetRequest<string>((s, d, m) =>
                {
                    if (!s)
                    {
                        callback?.Invoke(false, null, m);
                        return;
                    }

                    var json = JsonConvert.DeserializeObject<JObject>(d);

                    // A response carrying status_flag is treated as an error message. It is still
                    // reported to the callback as a success, with a PermitModel built from the
                    // message.
                    if (json.ContainsKey("status_flag"))
                    {
                        callback?.Invoke(true, PermitModel.InitWithError(json["message"].ToString()));
                        return;
                    }

                    var result = PermitModel.Init(
                        json["fs_client_name"].ParseString(),
                        json["fs_permit_number"].ParseString(),
                        json["fs_event_name"].ParseString(),
                        json["fs_event_start"].ParseString(),
                        json["fs_event_end"].ParseString());

                    // Equipment lines are optional. When fs_equipments is missing or is not an
                    // array, the permit keeps whatever Equipments list Init created.
                    JArray equipments = json["fs_equipments"] as JArray;
                    if(equipments != null){
                        for(int i=0;i<equipments.Count;i++){
                            var item = equipments[i] as JObject;
                            FSEquipment obj = new FSEquipment(){
                                ID = item["id"].ParseString(),
                                EventId = item["event_id"].ParseString(),
                                Name = item["name"].ParseString(),
                                EquipmentId = item["equipment_id"].ParseString(),
                                Quantity = item["quantity"].ParseDouble(),
                                Units = item["units"].ParseInt(),
                                Rate = item["rate"].ParseDouble(),
                                TaxRate = item["tax_rate"].ParseDouble(),
                                Amount = item["amount"].ParseDouble(),
                                TypeOfUseId = item["type_of_use_id"].ParseString(),
                                InvoiceId = item["invoice_id"].ParseString(),
                                Deleted = item["deleted"].ParseBoolean(),
                                UpdatedById = item["updated_by_id"].ParseString(),
                                UpdatedOn = item["updated_on"].ParseString(),
                                AccountCodeId = item["account_code_id"].ParseString(),
                                QuantityCustomized = item["quantity_customized"].ParseBoolean(),
                                RateCustomized = item["rate_customized"].ParseBoolean(),
                                IsDedicated = item["is_dedicated"].ParseBoolean(),
                            };
                            result.Equipments.Add(obj);
                        }
                    }

                    callback?.Invoke(true, result, null);

                }, API.GetPermitsURL(woID), session);
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
                callback?.Invoke(false, null, "Failed to get permits");
            }
        }

        /// <summary>
        /// Loads the requesters. Any failure, including an unparsable reply, returns an empty list.
        /// </summary>
        public async Task<BindList<RequesterModel>> GetRequester(SessionModel session)
        {
            try
            {
                var res = await GetRequest<string>(API.GetRequesterURL, session);
                return JsonConvert.DeserializeObject<BindList<RequesterModel>>(res.Data);
            }
            catch(Exception ex)
            {
                ex.PrintStackTrace();
            }

            return new BindList<RequesterModel>();
        }

        /// <summary>
        /// Loads work orders through the callback form of GetRequest. The parameters are passed as
        /// PostModels to the helper's fourth argument. Mapping errors are caught inside the
        /// callback and reported as "failed when parse wo".
        /// </summary>
        public async Task GetWorkOrders(ApiDelegate<BindList<WorkOrder.Model.WorkOrder>> callback, Dictionary<string, string> param, SessionModel session)
        {
            var p = param.Select(item => new PostModel(item.Key, item.Value)).ToList();
            await GetRequest<string>((isSuccess, data, message) =>
            {
                try
                {
                    if (!isSuccess)
                    {
                        callback?.Invoke(false, null, message);
                        return;
                    }

                    var res = data.MappingWO(session);

                    callback?.Invoke(true, res);
                }
                catch (Exception ex)
                {
                    ex.PrintStackTrace();
                    callback?.Invoke(false, null, "failed when parse wo");
                }
            }, API.WOListURL, session, p);
        }

        /// <summary>
        /// Same listing as above, but the parameters go into the query string through GetUrlParam.
        /// Any failure returns an empty list.
        /// </summary>
        public async Task<BindList<WorkOrder.Model.WorkOrder>> GetWorkOrders(Dictionary<string, string> param, SessionModel session)
        {
            try
            {
                var url = $"{API.WOListURL}{GetUrlParam(param)}";
                var res = await GetRequest<string>(url, session);
                return res.Data.MappingWO(session);
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
            }

            return new BindList<WorkOrder.Model.WorkOrder>();
        }

        /// <summary>
        /// Loads buildings with their locations. The list is filled as parsing goes, so an
        /// exception partway through returns the buildings parsed before it, not an empty list.
        /// </summary>
        public async Task<BindList<BuildingModel>> GetBuildings(SessionModel session)
        {
            var buildings = new BindList<BuildingModel>();
            try
            {
                var res = await GetRequest<string>(API.GetBuildingsURL, session);
                var json = JsonConvert.DeserializeObject<JArray>(res.Data);
                for (int i = 0; i < json.Count; i++)
                {
                    var item = JObject.Parse(json[i].ToString());

                    // Only logs; buildings without build_from_fs are still added.
                    if (item["build_from_fs"] == null)
                    {
                        "can not booked".DebugPrint();
                    }

                    // The building is deserialized from the whole row, and its Locations list is
                    // then filled from the keyed locations object below.
                    var building = JsonConvert.DeserializeObject<BuildingModel>(item.ToString());
                    var location = item["locations"];
                    // Locations are read only when they come as an object keyed by id. Any other
                    // shape leaves the list empty.
                    if (location is JObject)
                    {
                        var l = JObject.Parse(location.ToString());
                        foreach (var key in l.Properties().Select(arg => arg.Name))
                        {
                            var locationModel = JsonConvert.DeserializeObject<LocationModel>(l[key].ToString());
                            building.Locations.Add(locationModel);
                        }
                    }

                    buildings.Add(building);
                }
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
            }

            return buildings;
        }

        /// <summary>
        /// Loads approvers from an object keyed by approver id. As in GetBuildings, an exception
        /// partway returns the approvers added so far.
        /// </summary>
        public async Task<BindList<ApproverModel>> GetApprovers(SessionModel session)
        {
            var data = new BindList<ApproverModel>();
            try
            {
                var res = await GetRequest<string>(API.GetApproverURL, session);
                var json = JsonConvert.DeserializeObject<JObject>(res.Data);
                foreach (var item in json.Properties().Select(p => p.Name).ToList())
                {
                    // This key is a flag mixed in among the approver entries, so it is skipped.
                    // Every other key is an approver id.
                    if (item.Equals("has_limit_approver_permission")) { continue; }
                    var approver = JsonConvert.DeserializeObject<ApproverModel>(json[item].ToString());
                    // The property key is set as ID after deserialization, so it replaces any id
                    // the deserializer set.
                    approver.ID = item;
                    data.Add(approver);
                }
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
            }

            return data;
        }

        /// <summary>
        /// Builds staff entries from an object keyed by worker id, taking only the first and last
        /// names. A value that is not an object becomes null and throws, which leaves the staff
        /// added so far.
        /// </summary>
        public async Task<BindList<StaffModel>> GetWoWorkers(SessionModel session)
        {
            var data = new BindList<StaffModel>();
            try
            {
                var res = await GetRequest<string>(API.GetWoWorkerURL, session);
                var json = JsonConvert.DeserializeObject<JObject>(res.Data);
                foreach (var item in json.Properties().Select(p => p.Name).ToList())
                {
                    var jWorker = json[item] as JObject;
                    var staff = new StaffModel()
                    {
                        ID = item,
                        FirstName = jWorker["worker_first_name"].ParseString(),
                        LastName = jWorker["worker_last_name"].ParseString(),
                    };
                    data.Add(staff);
                }
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
            }

            return data;
        }

        /// <summary>
        /// Loads workers, filtered by building when a building id is given. The id is appended to
        /// the query as is.
        /// </summary>
        public async Task GetWorkers(ApiDelegate<BindList<WorkerModel>> callback, SessionModel session, string buildingID = null)
        {
            try
            {
                var url = API.GetWorkerURL + (buildingID.IsEmpty() ? "" : "?building_id=" + buildingID);
                await GetRequest<string>((s, d, m) =>
                {
                    if (s)
                    {
                        var json = JsonConvert.DeserializeObject<BindList<WorkerModel>>(d);
                        callback?.Invoke(true, json, null);
                        return;
                    }

                    callback?.Invoke(false, null, m);

                }, url, session);
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
                callback?.Invoke(false, null, ex.Message);
            }
        }

        /// <summary>
        /// The helper deserializes straight into the typed list, so the callback receives it
        /// unchanged.
        /// </summary>
        public async Task GetCategoryRequest(ApiDelegate<BindList<CategoryRequesterModel>> callback, SessionModel session)
        {
            try
            {
                await GetRequest<BindList<CategoryRequesterModel>>((s, d, m) =>
                {
                    if (s)
                    {
                        callback?.Invoke(true, d, null);
                        return;
                    }

                    callback?.Invoke(false, null, m);
                }, API.GetCategoryRequestURL, session);
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
                callback?.Invoke(false, null, ex.Message);
            }
        }

        public async Task GetWorkType(ApiDelegate<BindList<WorkTypeModel>> callback, SessionModel session)
        {
            try
            {
                await GetRequest<BindList<WorkTypeModel>>((s, d, m) =>
                {
                    if (s)
                    {
                        callback?.Invoke(true, d, null);
                        return;
                    }

                    callback?.Invoke(false, null, m);
                }, API.GetWorkTypeURL, session);
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
                callback?.Invoke(false, null, ex.Message);
            }
        }

        /// <summary>
        /// Loads priorities through the typed helper.
        /// </summary>
        public async Task GetPriority(SessionModel session, ApiDelegate<BindList<PriorityModel>> callback)
        {
            try
            {
                await GetRequest<BindList<PriorityModel>>((s, d, m) =>
                {
                    if (s)
                    {
                        // Priorities are ordered by OrderId before they reach the callback.
                        callback?.Invoke(true, d.OrderBy(item => item.OrderId).ToBindList());
                        return;
                    }

                    callback?.Invoke(false, null, m);
                }, API.GetPriorityURL, session);
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
                callback?.Invoke(false, null, ex.Message);
            }
        }

        /// <summary>
        /// Loads expense codes through the typed helper and passes them on unchanged.
        /// </summary>
        public async Task GetExpenses(SessionModel session, ApiDelegate<BindList<ExpenseModel>> callback)
        {
            try
            {
                await GetRequest<BindList<ExpenseModel>>((s, d, m) =>
                {
                    if (s)
                    {
                        callback?.Invoke(true, d, null);
                        return;
                    }
                    callback?.Invoke(false, null, m);
                }, API.GetExpenseCodeURL, session);
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
                callback?.Invoke(false, null, ex.Message);
            }
        }

        /// <summary>
        /// Creates a work order and then runs the follow-up saves that need its new id:
        /// inventories, notifications and, for recurring orders, the recurrence. It returns the
        /// server's reply, or null when no id came back, a recurring follow-up failed, or any
        /// exception was thrown.
        /// </summary>
        public async Task<Dictionary<string, string>> PostWorkOrder(PostWorkOrder wo, SessionModel session, bool isRecurring = false)
        {
            try
            {
                var url = API.PostWorkOrderURL;
                // ParsePostWO is called with isUpdate false, so it fetches and caches a fresh save
                // token before the post.
                var param = await ParsePostWO(wo, session);

                // Completion, repeat-repair and booking flags are sent only for one-off orders.
                if (!isRecurring)
                {
                    param.Add(new PostModel("is_workorder_completed", wo.IsWorkOrderCompleted ? "1" : "0"));
                    param.Add(new PostModel("repeat_repair", wo.IsRepeatRepair ? "1" : "0"));
                    param.Add(new PostModel("book_this_location", wo.BookThisLocation ? "1" : "0"));
                }

                var data = await PostRequest<Dictionary<string, string>>(url, param, session);
                // Follow-up saves run only after the server returns an id. A response without one
                // makes the method return null.
                if (data.Data.ContainsKey("workorder_id"))
                {
                    var woID = data.Data["workorder_id"];
                    // The new id is written back onto the passed work order, so SaveOccurrence
                    // posts it as work_order_id.
                    wo.ID = woID;

                    // This default result stands in when there is no inventory. For recurring
                    // orders its IsSuccess still takes part in the final check.
                    DataServiceModel<string> inv = new DataServiceModel<string>("", null);
                    if (wo.Inventory.IsNotEmpty)
                    {
                        // With a real id, the inventories are linked by work_order_id rather than
                        // by the save token.
                        inv = await SaveWorkOrderInventories(woID, wo.Inventory, session);
                    }

                    // Notification failures are only logged and do not fail the post.
                    if (!wo.NotificationIds.IsEmpty() || wo.NotificationOther.IsNotEmpty())
                    {
                        // wo.Notifications must be non-null here. A null value throws
                        // ArgumentNullException, which the outer catch turns into a null return.
                        var notifResult = await SaveWorkOrderNotification(wo.Notifications, woID, session);
                        if (!notifResult.IsSuccess)
                        {
                            notifResult.Message.DebugPrint("PostWorkOrder-SaveWorkOrderNotification");
                        }
                    }

                    // For recurring orders success needs both the occurrence and the inventory
                    // save to succeed. Otherwise the method returns null even though the work
                    // order was created. For other orders, inventory failures are ignored.
                    if (isRecurring)
                    {
                        // The recurrence is saved as not completed and not reactivated.
                        var rOccRes = await SaveOccurrence(wo, false, false, session);
                        if (rOccRes.IsSuccess && inv.IsSuccess)
                        {
                            return data.Data;
                        }
                    }
                    else
                    {
                        return data.Data;
                    }
                }
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
            }

            return null;
        }

        /// <summary>
        /// Builds the form shared by create and update. It always includes location, description,
        /// priority, notes, workers, materials and the attachment id. It adds workorder_id on
        /// update and a fresh save token on create. Exceptions are logged and rethrown, so the
        /// callers' own catches handle them.
        /// </summary>
        private async Task<List<PostModel>> ParsePostWO(WorkOrder.Model.WorkOrder wo, SessionModel session, bool isUpdate = false, bool isDeleteAttachment = false, bool recurringUpdate = false)
        {
            try
            {
                // A missing building, location, category or priority is sent as an empty string,
                // not omitted.
                var param = new List<PostModel>()
                {
                    new PostModel() { Name="building_id", Value=wo.Building == null ? "" : wo.Building.ID },
                    new PostModel() { Name="location_id", Value=wo.Location == null ? "" : wo.Location.ID },
                    new PostModel() { Name="category_of_request_id", Value=wo.CategoryRequester == null ? "" : wo.CategoryRequester.ID},
                    new PostModel() { Name="description", Value=wo.Description.Coalesce("")},
                    new PostModel() { Name="priority_id", Value=wo.Priority == null ? "" : wo.Priority.ID},
                };

                if (wo.PostNotes.IsNotEmpty())
                {
                    param.Add(new PostModel() { Name = "notes", Value = wo.PostNotes.Coalesce("") });
                }
                else
                {
                    param.Add(new PostModel() { Name = "notes", Value = "" });
                }

                if (isUpdate)
                {
                    param.Add(new PostModel() { Name = "workorder_id", Value = wo.ID });
                }

                // The completion block is sent only for one-off orders that are not equipment
                // orders.
                if (wo.Completion != null && !wo.IsRecurring && !wo.IsEquipment)
                {
                    // Dates use MM/dd/yyyy. A null start date makes the value null through the
                    // null-conditional call.
                    var completionList = new Dictionary<string, string>() {
                    { "is_asap", wo.Completion.ASAP ? "1" : "0"},
                    { "desired_start_date", wo.Completion.StartDate?.ToString("MM/dd/yyyy")},
                };

                    if (!wo.Completion.ASAP)
                    {
                        completionList.Add("desired_completion_date", wo.Completion.EndDate?.ToString("MM/dd/yyyy"));
                    }

                    if (wo.Completion.RequestedStartOn != null)
                    {
                        // Only the time of day is sent, so the date part of these values does not
                        // matter.
                        completionList.Add("requested_time_frame_start", new DateTime(wo.Completion.RequestedStartOn.Value.Ticks).ToString("HH:mm:ss"));
                    }

                    if (wo.Completion.RequestedCompleteBy != null)
                    {
                        completionList.Add("requested_time_frame_complete", new DateTime(wo.Completion.RequestedCompleteBy.Value.Ticks).ToString("HH:mm:ss"));
                    }

                    param.Add(new PostModel()
                    {
                        Name = "completion_list",
                        Value = JsonConvert.SerializeObject(completionList)
                    });
                }

                if (!wo.Workers.IsEmpty)
                {
                    var workers = new List<Dictionary<string, object>>();
                    foreach (var work in wo.Workers)
                    {
                        // Each assignee is sent with its worker id, work type and hourly rate.
                        // work.Worker and work.WorkType must not be null.
                        var assignee = new Dictionary<string, object>() {
                        { "workorder_worker_id", work.Worker.ID},
                        { "hourly_rate", work.WorkType.HourlyRate.ToString()},
                            { "workorder_worker_work_type_id", work.WorkType.ID},
                    };
                        var dateWorkingList = new List<Dictionary<string, string>>();
                        foreach (var w in work.WorkingDetail)
                        {
                            // Minutes are converted to a fraction of an hour. For example, 2 h 30
                            // min gives 2.5 hours, and at a rate of 40 the cost is 100. Zero or
                            // negative time costs 0.
                            var hours = w.Hours + (w.Minutes / 60d);
                            double cost = hours <= 0 ? 0 : work.WorkType.HourlyRate * hours;

                            // Worked dates use yyyy-MM-dd, unlike the MM/dd/yyyy used for
                            // completion and recurrence dates. Cost and hours are formatted with
                            // the current culture.
                            var date = new Dictionary<string, string>(){
                            { "date_worked", w.Date.ToString("yyyy-MM-dd")},
                                { "expense_code", w.Expense?.ID},
                                { "cost", cost.ToString()},
                                { "hours", hours.ToString()}
                            };
                            dateWorkingList.Add(date);
                        }

                        assignee.Add("date_working_list", dateWorkingList);
                        workers.Add(assignee);

                    }
                    // assignee_list is sent in both cases. With no workers it is an empty list.
                    param.Add(new PostModel("assignee_list", workers));
                }
                else
                {
                    param.Add(new PostModel("assignee_list", new List<Dictionary<string, object>>()));
                }

                if (!wo.Materials.IsEmpty)
                {
                    var materials = new List<Dictionary<string, string>>();
                    foreach (var item in wo.Materials)
                    {
                        // Material lines require item.Expense to be set. Worker dates tolerate a
                        // missing expense, but this line reads Expense.ID directly.
                        var material = new Dictionary<string, string>(){
                        { "material_name", item.MaterialName},
                        { "material_cost", item.Cost.ToString()},
                            { "material_expense_code_id", item.Expense.ID},
                    };
                        materials.Add(material);
                    }
                    param.Add(new PostModel("material_list", materials));
                }
                else
                {
                    param.Add(new PostModel("material_list", new List<Dictionary<string, string>>()));
                }

                // Uses a non-short-circuit OR; both operands are plain booleans, so the result
                // matches ||.
                if (wo.IsRecurring | recurringUpdate)
                {
                    // The scheduled type is the numeric RecurringType written as text.
                    param.Add(new PostModel("sm_is_scheduled", wo.RecurringType.ToString()));
                }
                else if (wo.IsEquipment)
                {
                    // Equipment orders that are not recurring are sent with scheduled type 2.
                    param.Add(new PostModel("sm_is_scheduled", Constants.MODE_EQUIPMENT));
                }

                // isUploadFile is true when an attachment id other than "0" is present, including
                // when WOFile is null (null != "0"). So "uploaded_file_id" is "0" when deletion
                // was asked or the id is already "0"; otherwise the id is sent, falling back to
                // "0" when WOFile is null.
                var isUploadFile = wo.WOFile?.ID != "0";
                if (isDeleteAttachment || !isUploadFile)
                {
                    param.Add(new PostModel("uploaded_file_id", "0"));
                }
                else
                {
                    param.Add(new PostModel("uploaded_file_id", wo.WOFile?.ID ?? "0"));
                }

                if (!isUpdate)
                {
                    // Every new work order fetches a fresh save token and stores it in SaveToken.
                    // Inventory and notification saves that run later without a work order id
                    // reuse this same cached token.
                    SaveToken = (await GetRequest<Dictionary<string, string>>(API.SaveTicketURL, session)).Data;
                    // The token is read from the freshly fetched reply. A reply without
                    // "save_token" throws, and the exception is logged and rethrown.
                    param.Add(new PostModel() { Name = "save_token", Value = SaveToken["save_token"] });
                }

                return param;
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
                throw;
            }
        }

        /// <summary>
        /// Posts an edited work order to the same URL used for creation and returns the server's
        /// reply, or null on any exception. Unlike PostWorkOrder, it runs no inventory,
        /// notification or recurrence saves and sends no completion flags.
        /// </summary>
        public async Task<Dictionary<string, string>> UpdateWorkOrder(WorkOrder.Model.WorkOrder wo, SessionModel session, bool isDeleteAttachment = false, bool recurringUpdate = false)
        {
            try
            {
                var url = API.PostWorkOrderURL;
                // The request counts as an update only when the work order already has an id.
                // Without one, ParsePostWO fetches a new save token as it does for a create.
                var param = await ParsePostWO(wo, session, wo.ID.IsNotEmpty(), isDeleteAttachment, recurringUpdate);

                var data = await PostRequest<Dictionary<string, string>>(url, param, session);
                return data.Data;
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
            }

            return null;
        }

        /// <summary>
        /// Cached save-token response shared by ParsePostWO, SaveWorkOrderInventories and
        /// SaveWorkOrderNotification. It is fetched lazily when null and replaced on each new work
        /// order, and it is never cleared here.
        /// </summary>
        Dictionary<string, string> SaveToken { get; set; }

        /// <summary>
        /// Takes the file name as the text after the last '/' of the path, so a path using '\'
        /// separators is passed through whole as the name. The whole file is read into memory
        /// before upload.
        /// </summary>
        public async Task<Dictionary<string, object>> PostWoFile(string woID, string filePath, SessionModel session)
        {
            var paths = filePath.Split('/');
            var fileName = paths[paths.Length - 1];

            return await PostWoFile(woID, File.ReadAllBytes(filePath), fileName, session);
        }

        /// <summary>
        /// Uploads file bytes as a multipart form made of the work order id and one file part
        /// carrying the given name. The reply is parsed into a dictionary, and any failure returns
        /// null.
        /// </summary>
        public async Task<Dictionary<string, object>> PostWoFile(string woID, byte[] fileObject, string fileName, SessionModel session)
        {
            try
            {
                var param = new List<PostModel>()
                {
                    new PostModel() { Name="workorder_id", Value=woID},
                    new PostModel("uploadFile",fileObject,fileName),
                };

                var res = await PostMultipartRequest<string>(API.PostWoFileURL, param, session);
                return JsonConvert.DeserializeObject<Dictionary<string, object>>(res.Data);
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
            }

            return null;
        }

        /// <summary>
        /// Loads one work order by id. The helper deserializes the reply as a JArray. A null array
        /// throws, is caught and logged, and the method returns null.
        /// </summary>
        public async Task<WorkOrder.Model.WorkOrder> GetWorkOrderByID(string woID, SessionModel session)
        {
            try
            {
                var res = await GetRequest<JArray>(API.GetWorkOrderByIdURL(woID), session);
                if (res.Data.Count > 0)
                {
                    // The first array element is an object keyed by work order id, and only its
                    // first value is parsed. An empty array returns null.
                    var child = res.Data[0] as JObject;
                    var keys = child.Properties().Select(arg => arg.Name).ToList();
                    // The value under the first key is turned back into text and passed to
                    // ParseWorkOrder.
                    return child[keys[0]].ToString().ParseWorkOrder();
                }
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
            }

            return null;
        }
    }
}
