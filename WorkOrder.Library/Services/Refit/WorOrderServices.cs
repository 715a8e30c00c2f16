/*
 * Extension methods on the Refit work-order client that turn model objects into form-field
 * dictionaries, call the matching endpoints, and convert the JSON replies into dictionaries,
 * result models or bound lists. Creating an order runs PostWorkOrder, then ParsePostWO, then the
 * interface's PostWorkOrder; once the reply carries workorder_id it goes on to save inventories,
 * notifications and, for recurring orders, the occurrence schedule. The static SaveToken is
 * shared: ParsePostWO replaces it for every new order, and inventory or notification saves without
 * an order ID reuse it, fetching one only while it is still null. Most methods catch exceptions,
 * print them and return null, an empty or partial list, or a failed callback. ParsePostWO
 * rethrows, and SaveWorkOrderInventories, SaveWorkOrderNotification and SaveOccurrence do not
 * catch at all.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using jalneRo;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WorkOrder.Model;
using WorkOrder.Delegates;
using WorkOrder.Utils;
using Refit;

namespace WorkOrder.Services.Refit
{
    public static class WorOrderServices
    {

        /// <summary>
        /// Last save-token reply from GetSaveToken, read by its "save_token" key. ParsePostWO
        /// overwrites it for every new order. The inventory and notification saves only fill it
        /// when it is null, so they send whatever token the most recent create fetched.
        /// </summary>
        private static Dictionary<string, string> SaveToken { set; get; }

        /// <summary>
        /// Takes the file name from the text after the last '/', so "docs/site/photo.jpg" gives
        /// "photo.jpg" and a path without '/' is used whole. The whole file is read into memory and
        /// handed to the byte-array overload.
        /// </summary>
        public static async Task<Dictionary<string, object>> PostWoFile(this IWorkOrderServices refit, string woID, string filePath)
        {
            var paths = filePath.Split('/');
            var fileName = paths[paths.Length - 1];

            return await refit.PostWoFile(woID, File.ReadAllBytes(filePath), fileName);
        }

        /// <summary>
        /// Wraps the bytes in a MemoryStream multipart part named fileName and parses the reply
        /// string into a dictionary. Any exception, including a parse failure, is printed and
        /// yields null.
        /// </summary>
        public static async Task<Dictionary<string, object>> PostWoFile(this IWorkOrderServices refit, string woID, byte[] fileObject, string fileName)
        {
            try
            {
                var data = await refit.PostWoFile(woID, new StreamPart(new MemoryStream(fileObject), fileName));
                return JsonConvert.DeserializeObject<Dictionary<string, object>>(data);

            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
            }

            return null;
        }

        /// <summary>
        /// Creates a work order and then its dependent records. It returns the server's reply
        /// dictionary, or null when the reply lacks workorder_id, an exception occurs, or a
        /// recurring order's follow-up saves do not both succeed.
        /// </summary>
        public static async Task<Dictionary<string, string>> PostWorkOrder(this IWorkOrderServices refit, Model.PostWorkOrder wo, bool isRecurring = false)
        {
            try
            {
                // Called with isUpdate left false, so no workorder_id is sent and a fresh save
                // token is fetched into SaveToken.
                Dictionary<string, string> param = await ParsePostWO(refit, wo);

                // The completion, repeat-repair and booking flags are only sent for one-off
                // orders; recurring posts omit them.
                if(!isRecurring)
                {
                    param.Add("is_workorder_completed", wo.IsWorkOrderCompleted ? "1" : "0");
                    param.Add("repeat_repair", wo.IsRepeatRepair ? "1" : "0");
                    param.Add("book_this_location", wo.BookThisLocation ? "1" : "0");
                } 
                
                var data = await refit.PostWorkOrder(param);

                // Success is judged only by the presence of workorder_id in the reply. Without it
                // nothing further is saved and the method returns null.
                if (data.ContainsKey("workorder_id"))
                {
                    string woID = data["workorder_id"];
                    // The new ID is written back onto the model so that SaveOccurrence below can
                    // send it as work_order_id.
                    wo.ID = woID;

                    // Default result kept when there is no inventory to save, so the recurring
                    // check below always has a model to read. What IsSuccess reports for this
                    // default depends on DataServiceModel.
                    var inv = new DataServiceModel<string>("", null);
                    if (wo.Inventory.IsNotEmpty)
                        inv = await refit.SaveWorkOrderInventories(woID, wo.Inventory);

                    // Notifications are saved when either recipient IDs or other recipients are
                    // set. A failed save is only logged and does not change the return value.
                    if(!wo.NotificationIds.IsEmpty() || !wo.NotificationOther.IsEmpty()) {
                        var respN = await refit.SaveWorkOrderNotification(wo.Notifications, woID);
                        if(!respN.IsSuccess) {
                            respN.Message.DebugPrint("PostWorkOrder-SaveWorkOrderNotification");
                        }
                    }
                            

                    // For recurring orders the reply is returned only when the occurrence save and
                    // the inventory save both succeeded. Otherwise the method falls through to
                    // null, even though the order itself was already created on the server.
                    if (isRecurring)
                    {
                        var save = await refit.SaveOccurrence(wo, false, false);
                        if (save.IsSuccess && inv.IsSuccess)
                            return data;
                    } else
                        return data;
                }
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
            }

            return null;
        }

        /// <summary>
        /// Builds the form fields shared by create and update. Nested structures such as
        /// completion, assignees and materials are serialized to JSON strings inside single fields.
        /// Exceptions are printed and rethrown, so callers' own handlers decide the outcome.
        /// </summary>
        private static async Task<Dictionary<string, string>> ParsePostWO(IWorkOrderServices refit, Model.WorkOrder wo, bool isUpdate = false, bool isDeleteAttachment = false, bool recurringUpdate = false)
        {
            try
            {
                var param = new Dictionary<string, string>();

                // Missing related objects are sent as empty strings rather than leaving the key
                // out, so the server always receives these fields.
                param.Add("building_id", wo.Building == null ? "" : wo.Building.ID);
                param.Add("location_id", wo.Location == null ? "" : wo.Location.ID);
                param.Add("category_of_request_id", wo.CategoryRequester == null ? "" : wo.CategoryRequester.ID);
                param.Add("description", wo.Description.Coalesce(""));
                param.Add("priority_id", wo.Priority == null ? "" : wo.Priority.ID);
                // The notes field is always present: the note text when it is non-empty, otherwise
                // "".
                if (wo.PostNotes.IsNotEmpty()) 
                {
                    param.Add("notes", wo.PostNotes.Coalesce("")); 
                }
                else
                {
                    param.Add("notes", "");
                }

                // The order ID is only included on updates; on create the save token added at the
                // end takes its place.
                if (isUpdate)
                {
                    param.Add("workorder_id", wo.ID);
                }

                // Completion details are sent only for one-off orders, not for recurring or
                // equipment orders.
                if (wo.Completion != null && !wo.IsRecurring && !wo.IsEquipment)
                {
                    var completion = new Dictionary<string, string>
                    {
                        { "is_asap", wo.Completion.ASAP ? "1" : "0" },
                        { "desired_start_date", wo.Completion.StartDate?.ToString("MM/dd/yyyy") },
                    };
                    // When ASAP is set, no completion date is sent.
                    if (!wo.Completion.ASAP) completion.Add("desired_completion_date", wo.Completion.EndDate?.ToString("MM/dd/yyyy"));
                    // The value's ticks are turned into a DateTime so that only its time of day is
                    // formatted. For example, a value of 9 hours 30 minutes becomes "09:30:00".
                    if (wo.Completion.RequestedStartOn.HasValue) completion.Add("requested_time_frame_start", new DateTime(wo.Completion.RequestedStartOn.Value.Ticks).ToString("HH:mm:ss"));
                    if (wo.Completion.RequestedCompleteBy.HasValue) completion.Add("requested_time_frame_complete", new DateTime(wo.Completion.RequestedCompleteBy.Value.Ticks).ToString("HH:mm:ss"));

                    // Sent as a JSON string nested inside the form field, not as separate form
                    // keys.
                    param.Add("completion_list", JsonConvert.SerializeObject(completion));
                }

                // One entry per assigned worker, with that worker's work type and hourly rate and
                // a nested list of the days worked.
                if (!wo.Workers.IsEmpty)
                {
                    var workers = new List<Dictionary<string, object>>();
                    foreach (var worker in wo.Workers)
                    {
                        var wParam = new Dictionary<string, object>()
                        {
                            { "workorder_worker_id", worker.Worker.ID },
                            { "hourly_rate", worker.WorkType.HourlyRate.ToString() },
                            { "workorder_worker_work_type_id", worker.WorkType.ID },
                        };

                        var wDate = new List<Dictionary<string, string>>();
                        foreach (var date in worker.WorkingDetail)
                        { 
                            // Converts hours plus minutes into decimal hours. For example, 2 h 30
                            // min gives 2 + 30/60 = 2.5.
                            var hour = date.Hours + (date.Minutes / 60.0);
                            // Cost is rate times hours, so a rate of 40 and 2.5 hours gives 100.
                            // Zero or negative hours cost 0.
                            var cost = hour <= 0 ? 0 : (worker.WorkType.HourlyRate * hour);

                            var wd = new Dictionary<string, string>
                            {
                                { "date_worked", date.Date.ToString("yyyy-MM-dd") },
                                { "expense_code", date.Expense?.ID },
                                { "cost",  cost.ToString() },
                                { "hours", hour.ToString() }
                            };

                            wDate.Add(wd);
                        }

                        wParam.Add("date_working_list", wDate);
                        workers.Add(wParam);
                    }

                    // assignee_list is always sent; with no workers it is the empty JSON array
                    // "[]".
                    param.Add("assignee_list", JsonConvert.SerializeObject(workers));
                }
                else
                {
                    param.Add("assignee_list", JsonConvert.SerializeObject(new List<Dictionary<string, object>>()));
                }

                // Materials follow the same pattern: one entry per material, or "[]" when there
                // are none.
                if (!wo.Materials.IsEmpty)
                {
                    var materials = new List<Dictionary<string, string>>();
                    foreach (var material in wo.Materials)
                    {
                        var mParam = new Dictionary<string, string>()
                        {
                            { "material_name", material.MaterialName },
                            { "material_cost", material.Cost.ToString() },
                            { "material_expense_code_id", material.Expense.ID },
                        };

                        materials.Add(mParam);
                    }

                    param.Add("material_list", JsonConvert.SerializeObject(materials));
                }
                else
                {
                    param.Add("material_list", JsonConvert.SerializeObject(new List<Dictionary<string, string>>()));
                }

                // Recurring orders, or any call flagged as a recurring update, send the recurrence
                // type. Equipment orders send the equipment mode constant. Other orders omit the
                // field.
                if (wo.IsRecurring || recurringUpdate)
                {
                    param.Add("sm_is_scheduled", wo.RecurringType.ToString() );

                }else if(wo.IsEquipment)
                {
                    param.Add("sm_is_scheduled", Constants.MODE_EQUIPMENT.ToString());
                }

                // A null file counts as an upload here because null differs from "0"; the "??
                // \"0\"" fallback then still sends "0". A file whose ID is "0" also sends "0".
                bool isUploadFile = wo.WOFile?.ID != "0";
                if (isDeleteAttachment || !isUploadFile) 
                {
                    param.Add("uploaded_file_id", "0");
                }
                else
                {
                    param.Add("uploaded_file_id", wo.WOFile?.ID ?? "0");
                }

                // Only creates fetch a token. This replaces the static SaveToken that the later
                // inventory and notification saves may reuse.
                if (!isUpdate)
                {
                    SaveToken = await refit.GetSaveToken();
                    // The indexer throws KeyNotFoundException if the reply has no "save_token"
                    // entry; that exception is printed and rethrown below.
                    param.Add("save_token", SaveToken["save_token"]);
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
        /// The order is treated as an update only when it already has an ID. With an empty ID,
        /// ParsePostWO builds create-style fields with a new save token, but none of the follow-up
        /// saves that PostWorkOrder performs happen here. Returns the reply or null on any
        /// exception.
        /// </summary>
        public static async Task<Dictionary<string, string>> UpdateWorkOrder(this IWorkOrderServices refit, Model.WorkOrder wo, bool isDeleteAttachment = false, bool recurringUpdate = false)
        {
            try
            {
                var param = await ParsePostWO(refit, wo, wo.ID.IsNotEmpty(), isDeleteAttachment, recurringUpdate);

                return await refit.PostWorkOrder(param);
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
            }
            return null;
        }

        /// <summary>
        /// Saves inventory lines either against an existing order or, when woID is empty, against
        /// the current save token. Returns a success or failure model built from the reply's
        /// status_flag and message.
        /// </summary>
        public static async Task<DataServiceModel<string>> SaveWorkOrderInventories(this IWorkOrderServices refit,
            string woID, BindList<InventoryModel> inventories)
        {
            if(inventories == null)
            {
                throw new ArgumentNullException("Inventories");
            }

            // Builds the JSON object by hand, keyed by item. Two items give a shape like
            // {"12":{...},"15":{...}}, and an empty list gives "{}".
            var obj = "{";
            foreach (var item in inventories)
            {
                // The string is longer than "{" only after the first entry, so every entry after
                // the first is preceded by a comma.
                if (obj.Length > 1) obj += ",";

                // The key is the item detail ID when it is set, otherwise the item ID, otherwise
                // "0". The value is the item's name, cost, quantity and expense code serialized as
                // a JSON object.
                obj += string.Format("\"{0}\":{1}", item.Item.ItemDetailID.IsNotEmpty() ? item.Item.ItemDetailID : item.Item.ID.Coalesce("0"),
                    JsonConvert.SerializeObject(new Dictionary<string, string>
                    {
                        { "item_name", item.Item?.Name },
                        { "cost", string.Format("{0}", item?.Cost) },
                        { "quantity", string.Format("{0}", item?.QTY) },
                        { "expensecode", item.Expense?.ID }
                    }
                    )
                );
            }
            obj += "}";



            var param = new Dictionary<string, string>
            {
                { "aInventory", obj }
            };

            // An empty woID means the order has no ID yet, so the save token ties the inventories
            // to it. Otherwise the order ID is sent instead.
            if (woID.IsEmpty())
            {
                // The token is reused from the last create or earlier fetch and is only requested
                // when none is held yet.
                if (SaveToken == null)
                {
                    SaveToken = await refit.GetSaveToken();
                }
                    
                param.Add("save_token", SaveToken["save_token"]);
            }
            else
            {
                param.Add("work_order_id", woID);
            }

            var resp = await refit.SaveWorkOrderInventories(param);
            // An empty reply is reported as a failure with a fixed message.
            if (resp.IsNotEmpty())
            {
                var jsonResp = JsonConvert.DeserializeObject<JToken>(resp);
                // status_flag chooses the result: the message becomes the success payload on true,
                // or the error text on false.
                var status = jsonResp["status_flag"].ParseBoolean();

                return status ? new DataServiceModel<string>(true, jsonResp["message"].ParseString()) : new DataServiceModel<string>(false, null, jsonResp["message"].ParseString());
            }

            return new DataServiceModel<string>(false, null, "failed to get inventories");
        }

        /// <summary>
        /// Sends notification settings for an order. The argument named wo is the notification
        /// model, not a work order. Like the inventory save, it falls back to the save token when
        /// woID is empty.
        /// </summary>
        public static async Task<DataServiceModel<string>> SaveWorkOrderNotification(this IWorkOrderServices refit,
            NotificationModel wo, string woID)
        {
            if (wo == null)
            {
                throw new ArgumentNullException("Notification");
            }

            // Recipient IDs are sent as one comma-joined string, for example IDs 3 and 7 become
            // "3,7".
            var param = new Dictionary<string, string>
            {
                {"work_order_id", woID},
                { "scheduled_maintenance_admin_ids", wo.SendToIDs.Joined(",") },
                { "workorder_other_recipients", wo.OtherRecipient },
                { "scheduled_maintenance_assigned_num_days_before", wo.AssignedNotifDays.ToString() },
                { "scheduled_maintenance_notify_inventory_num_day_before", wo.BeforeNextOccurrence.ToString() }
            };

            // The two check-box flags are sent as "1" when set and left out entirely when not set.
            if (wo.AssignedDay)
            {
                param.Add("scheduled_maintenance_assigned_is_check_num_days_before", "1");
            }

            if (wo.NotifyMe)
            {
                param.Add("scheduled_maintenance_is_notify_inventory", "1");
            }

            // work_order_id is always in the dictionary, even when empty. The save token is added
            // only in that empty case, reusing any token already held.
            if (woID.IsEmpty())
            {
                if (SaveToken == null)
                {
                    SaveToken = await refit.GetSaveToken();
                }
                   
                param.Add("save_token", SaveToken["save_token"]);
            }

            var resp = await refit.SaveWorkOrderNotification(param);
            // An empty reply becomes a failure before any JSON parsing is attempted.
            if (resp.IsEmpty())
                return new DataServiceModel<string>(false, null, "failed to save notification");
            var result = JsonConvert.DeserializeObject<JObject>(resp);

            return result["status_flag"].ParseBoolean() ? new DataServiceModel<string>(true, result["message"].ParseString())
                : new DataServiceModel<string>(false, null, result["message"].ParseString());
        }

        /// <summary>
        /// Method will save work order occurrence.
        /// saveToken is not needed.
        /// Parameter for work order id: work_order_id 
        /// </summary>
        public static async Task<DataServiceModel<Dictionary<string, object>>> SaveOccurrence(this IWorkOrderServices refit,
            Model.WorkOrder wo, bool isComplete, bool woReactivate)
        {
            // Each schedule part is built according to the recurrence mode, and only the parts
            // that were produced are added to the request below.
            string weeklyRepeat = null, irregularDate = null, irregularYear = null;
            Dictionary<string, string> repeats = null;
            Dictionary<string, string> espType = null;
            Dictionary<string, Dictionary<string, Dictionary<string, string>>> supplies = null;

            if (wo.IsRegularRecurrence || wo.IsEquipment)
            {
                // A start date that does not parse falls back to the current date and time.
                var start = DateTime.TryParse(wo.RepeatStartOn, out DateTime startOn) ? startOn : DateTime.Now;
                // The end date "on" defaults to the formatted start date when none is set.
                // weekly_repeat_on is always blank here; the weekly days travel separately as
                // weeklyRepeatOn.
                repeats = new List<PostModel>
                {
                    new PostModel("repeats_type", wo.RepeatType),
                    new PostModel("monthly_repeat_on", wo.RepeatMonthlyOn),
                    new PostModel("weekly_repeat_on", ""),
                    new PostModel("repeat_every", wo.RepeatEvery),
                    new PostModel("starts_on", start.ToString("MM/dd/yyyy")),
                    new PostModel("ends", wo.RepeatEndType),
                    new PostModel("after", wo.RepeatAfter.Coalesce("")),
                    new PostModel("on", wo.RepeatEndOn.Coalesce(start.ToString("MM/dd/yyyy"))),
                }.ToDictionary();


                // Weekly days map each value to itself. For example, "Mon,Wed" gives
                // {"Mon":"Mon","Wed":"Wed"}. A repeated day would make ToDictionary throw.
                // Equipment orders never send weekly days.
                if (wo.RepeatWeeklyOn.IsNotEmpty() && !wo.IsEquipment){
                    weeklyRepeat = JsonConvert.SerializeObject(wo.RepeatWeeklyOn.Coalesce("").Split(',').Select(item => new KeyValuePair<string, string>(item, item)).ToDictionary(key => key.Key, val => val.Value));
                }
            }

            else if (wo.RecurringType == Constants.MODE_RECURRING_IRREGULAR)
            {
                int index = 0;
                // Irregular dates are keyed by position starting at "0". For example, two dates
                // give {"0":first,"1":second}. The counter advances as ToDictionary enumerates the
                // sequence once.
                irregularDate = JsonConvert.SerializeObject(wo.IrregularDates.Select(item => new KeyValuePair<string, string>((index++).ToString(), item)).ToDictionary(key => key.Key, val => val.Value));
            }
            
            else if (wo.RecurringType == Constants.MODE_RECURRING_IRREGULAR_YEARLY)
            {
                int index = 0;
                // Same positional keying, sent under the yearly field instead.
                irregularYear = JsonConvert.SerializeObject(wo.IrregularDates.Select(item => new KeyValuePair<string, string>((index++).ToString(), item)).ToDictionary(key => key.Key, val => val.Value));
            }

            // Equipment orders add the equipment identity, with an empty subcategory, plus their
            // supplies and parts.
            if (wo.IsEquipment)
            {
                espType = new Dictionary<string, string>
                {
                    { "equipment_id", wo.Equipment.ID },
                    { "equipment_category", wo.Equipment.Category.Key },
                    { "equipment_subcategory", "" }
                };

                // Unlike the irregular dates, supplies are numbered from "1" because the counter
                // is pre-incremented.
                var index = 0;
                var data = wo.SupplyAndParts.Select(item => {
                    var espParam = new Dictionary<string, string>
                    {
                        { "esp_name", item.Name },
                        { "esp_size", item.EspSize },
                        { "esp_qty", item.QTY.ToString() },
                        { "esp_notes", item.Notes },
                        { "esp_cost", item.Cost.ToString() },
                        { "esp_expense", item.ExpenseCode.ToString() },
                    };

                    // serial_id is only sent for parts that have a serial.
                    if(item.Serial.IsNotEmpty()) espParam.Add("serial_id", item.Serial);

                    return new KeyValuePair<string, Dictionary<string, string>>((++index).ToString(), espParam); })
                    .ToDictionary(key => key.Key, val => val.Value);

                // The numbered supplies are nested one level further under the key "1".
                supplies = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>
                {
                    {"1", data }
                };
            }

            var param = new Dictionary<string, string>
            {
                { "work_order_id", wo.ID },
                { "is_completed", isComplete ? "1" : "0" },
                { "workOrderReActivate", woReactivate ? "1" : "0" }
            };

            // This uses the same condition that built repeats, so repeats is set whenever this
            // branch runs.
            if (wo.IsRegularRecurrence || wo.IsEquipment)
            {
                if(repeats != null)
                    param.Add("aRepeats", JsonConvert.SerializeObject(repeats));
                else
                    param.Add("aRepeats", "");
            }
            if (weeklyRepeat.IsNotEmpty())
            {
                param.Add("weeklyRepeatOn", weeklyRepeat);
            }
            if (irregularDate.IsNotEmpty())
            {
                param.Add("aIrregularRecurringDates", irregularDate);
            }
            if (irregularYear.IsNotEmpty())
            {
                param.Add("aIrregularRecurringYearSchedule", irregularYear);
            }
            if (espType != null)
            {
                param.Add("aEquipmentInfo", JsonConvert.SerializeObject(espType));
            }
            if (supplies != null)
            {
                param.Add("equipmentSupply", JsonConvert.SerializeObject(supplies));
            }

            // The reply is not checked for a status flag; any non-empty reply is parsed into the
            // result dictionary.
            var resp = await refit.SaveOccurrence(param);

            if (resp.IsNotEmpty())
            {
                return new DataServiceModel<Dictionary<string, object>>(JsonConvert.DeserializeObject<Dictionary<string, object>>(resp), null);
            }

            // An empty reply produces a failure model whose message is that reply itself.
            return new DataServiceModel<Dictionary<string, object>>(false, null, resp);
        }

        /// <summary>
        /// Reports through the callback rather than a return value: success with the mapped list,
        /// or failure with a message.
        /// </summary>
        public static async Task GetWorkOrders(this IWorkOrderServices refit, Dictionary<string, object> param, ApiDelegate<BindList<Model.WorkOrder>> callback)
        {
            
            try
            {
                // Values are URL-encoded, so values containing '&' or '=' keep the query intact.
                var stringParam = param.Select(item => $"{item.Key}={Uri.EscapeDataString($"{item.Value}")}").Joined("&");
                // The whole query, including the leading "?", is passed as one string. For
                // example, {"page":1,"q":"a b"} becomes "?page=1&q=a%20b".
                var resp = await refit.GetWorkOrders("?" + stringParam);

                var data = WOUtils.MappingWO(resp);
                callback?.Invoke(true, data);
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
                // Errors whose message contains "OFFLINE" pass that message on; all other errors
                // report a fixed parse-failure text.
                if (ex.Message.Contains("OFFLINE")) callback?.Invoke(false, null, ex.Message);
                else callback?.Invoke(false, null, "failed when parse wo");
            }
        }

        /// <summary>
        /// Expects a JSON array of buildings. Each building's locations arrive as an object keyed
        /// by location, and every value is added to the building.
        /// </summary>
        public static async Task<BindList<BuildingModel>> GetBuildings(this IWorkOrderServices refit)
        {
            try
            {
                var buildings = new BindList<BuildingModel>();

                var resp = await refit.GetBuildings();

                var array = JsonConvert.DeserializeObject<JArray>(resp);
                for (var i = 0; i < array.Count; i++)
                {
                    // Each element is re-parsed as an object. A non-object element throws, which
                    // discards the whole list in favour of an empty one.
                    var item = JObject.Parse(array[i].ToString());
                    // A missing build_from_fs field is only logged; the building is still added.
                    if (item["build_from_fs"] == null)
                    {
                        "can not booked".DebugPrint();
                    }

                    var building = JsonConvert.DeserializeObject<BuildingModel>(item.ToString());
                    var locations = item["locations"];

                    // Locations are read only when they form a JSON object. An array, null or
                    // missing value leaves the building without added locations.
                    if (locations is JObject)
                    {
                        var child = JObject.Parse(locations.ToString());

                        var keys = child.Properties().Select(arg => arg.Name);
                        foreach (var key in keys)
                        {
                            var location = JsonConvert.DeserializeObject<LocationModel>(child[key].ToString());
                            building.Locations.Add(location);
                        }
                    }

                    buildings.Add(building);
                }
                return buildings;
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
            }
            // On any failure the caller gets a new empty list, not the buildings parsed so far.
            return new BindList<BuildingModel>();
        }

        /// <summary>
        /// The reply is an object keyed by approver ID. Each key becomes the approver's ID, except
        /// the permission flag key, which is skipped.
        /// </summary>
        public static async Task<BindList<ApproverModel>> GetApprovers(this IWorkOrderServices refit)
        {
            var data = new BindList<ApproverModel>();
            try
            {
                var resp = await refit.GetApprovers();

                var parent = JsonConvert.DeserializeObject<JObject>(resp);
                var parentKeys = parent.Properties().Select(p => p.Name).ToList();

                foreach (var key in parentKeys)
                {
                    if (!key.Equals("has_limit_approver_permission"))
                    {
                        var approver = JsonConvert.DeserializeObject<ApproverModel>(parent[key].ToString());
                        approver.ID = key;
                        data.Add(approver);
                    }

                }
                return data;
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
            }
            // The list is created before the try, so on failure it holds any approvers added
            // before the error.
            return data;
        }

        /// <summary>
        /// Same keyed-object layout as the approvers: each key becomes the staff ID, and only first
        /// and last names are read.
        /// </summary>
        public static async Task<BindList<StaffModel>> GetWoWorkers(this IWorkOrderServices refit)
        {
            var data = new BindList<StaffModel>();
            try
            {
                
                var resp = await refit.GetWoWorkers();

                var parent = JsonConvert.DeserializeObject<JObject>(resp);
                var parentKeys = parent.Properties().Select(p => p.Name).ToList();

                foreach (var key in parentKeys)
                {
                    // A value that is not a JSON object becomes null here and throws on the next
                    // read. The exception is caught and the partial list returned.
                    var child = parent[key] as JObject;
                    var staff = new StaffModel()
                    {
                        ID = key,
                        FirstName = child["worker_first_name"].ParseString(),
                        LastName = child["worker_last_name"].ParseString()
                    };

                    data.Add(staff);
                }
                return data;
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
            }
            return data;
        }

        public static async Task GetWorkers(this IWorkOrderServices refit, ApiDelegate<BindList<WorkerModel>> callback, string buildingID = null)
        {
            try
            {
                // The building filter is added as a query string only when a building ID is given;
                // otherwise all workers are requested.
                var resp = await refit.GetWorkers(buildingID.IsEmpty() ? "" : "?building_id=" + buildingID);

                callback?.Invoke(true, JsonConvert.DeserializeObject<BindList<WorkerModel>>(resp), null);
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
                callback?.Invoke(false, null, ex.Message);
            }
        }

        /// <summary>
        /// Deserializes the reply straight into the list and reports it through the callback. Any
        /// error goes to the callback with the exception message.
        /// </summary>
        public static async Task GetCategoryRequest(this IWorkOrderServices refit, ApiDelegate<BindList<CategoryRequesterModel>> callback)
        {
            try
            {
                var resp = await refit.GetCategoryRequest();

                callback?.Invoke(true, JsonConvert.DeserializeObject<BindList<CategoryRequesterModel>>(resp), null);
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
                callback?.Invoke(false, null, ex.Message);
            }
        }
        /// <summary>
        /// Same callback pattern as the category request, for work types.
        /// </summary>
        public static async Task GetWorkType(this IWorkOrderServices refit, ApiDelegate<BindList<WorkTypeModel>> callback)
        {
            try
            {
                var resp = await refit.GetWorkType();

                callback?.Invoke(true, JsonConvert.DeserializeObject<BindList<WorkTypeModel>>(resp), null);
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
                callback?.Invoke(false, null, ex.Message);
            }
        }
        public static async Task GetPriority(this IWorkOrderServices refit, ApiDelegate<BindList<PriorityModel>> callback)
        {
            try
            {
                var data = JsonConvert.DeserializeObject<BindList<Model.PriorityModel>>(await refit.GetPriority());

                // Priorities are reported sorted by OrderId in ascending order.
                callback?.Invoke(true, data
                .OrderBy(item => item.OrderId)
                .ToBindList(), null);
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
                callback?.Invoke(false, null, ex.Message);
            }
        }
        
        /// <summary>
        /// Same callback pattern as the category request, for expense codes.
        /// </summary>
        public static async Task GetExpenses(this IWorkOrderServices refit, ApiDelegate<BindList<ExpenseModel>> callback)
        {
            try
            {
                var resp = await refit.GetExpenses();
                callback?.Invoke(true, JsonConvert.DeserializeObject<BindList<ExpenseModel>>(resp), null);
            }
            catch (Exception ex)
            {
                ex.PrintStackTrace();
                callback?.Invoke(false, null, ex.Message);
            }
        }
        public static async Task<WorkOrder.Model.WorkOrder> GetWorkOrderByID(this IWorkOrderServices refit, string woID)
        {
            try
            {
                // int.Parse throws on a non-numeric ID; the exception is caught and null returned.
                var resp = await refit.GetWorkOrderByID(int.Parse(woID));
                var parent = JsonConvert.DeserializeObject<JArray>(resp);
                // The reply is an array whose first element is an object. The value of that
                // object's first property holds the work order JSON. An empty array, or an object
                // with no properties, yields null.
                if (parent.Count > 0)
                {
                    var child = parent[0] as JObject;
                    var keys = child.Properties().Select(arg => arg.Name).ToList();

                    return WOUtils.ParseWorkOrder(child[keys[0]].ToString());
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
