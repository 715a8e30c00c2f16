/*
 * Turns work-order JSON from the server into Model.WorkOrder objects. MappingWO walks an array
 * whose elements each wrap one work order as their first property and hands each one to
 * ParseWorkOrder. ParseWorkOrder deserializes the base fields with the shared date converter, then
 * fills the nested parts by hand, delegating approval routes, workers and inventory lines to
 * ParseApprover, ParseWorker and ParseInventory. Dates that the helpers convert by hand go through
 * ParseDateTime, which tries the ordered AllowedDateTimeFormat list. The helpers keep no state;
 * the format list, culture and converter are rebuilt on each access.
 */
using Newtonsoft.Json;
using jalneRo;
using WorkOrder.Model;
using WorkOrder.Services;
using System;
using System.Globalization;
using jalneRo.Helpers;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace WorkOrder.Utils
{
    public static class WOUtils
    {
        /// <summary>
        /// Empty input gives an empty list. Each array element must be an object whose first
        /// property holds the work order, so [{"123":{...}}] yields one order parsed from the inner
        /// object. An entry that ParseWorkOrder rejects is not added; its text goes to DebugPrint
        /// instead.
        /// </summary>
        public static BindList<Model.WorkOrder> MappingWO(this string json, SessionModel session = null)
        {
            if (AppExtensions.IsEmpty(json)) return new BindList<Model.WorkOrder> ();

            var result = new BindList<Model.WorkOrder> ();
            var jArrayWO = JsonConvert.DeserializeObject<JArray> (json);
            for (var i = 0; i < jArrayWO.Count; i++)
            {
                // Only the first property of each element is read; any further properties are
                // ignored.
                var woProperties = JObject.Parse (jArrayWO [i].ToString ()).Properties ().ToList ();
                var wo = ParseWorkOrder (woProperties[0].Value.ToString());
                if (wo != null)
                {
                    result.Add (wo);
                }else{
					woProperties[0].Value.ToString().DebugPrint("WoNull");
				}
            }
			result.Count.DebugPrint("WO List");
            return result;
        }

        /// <summary>
        /// Returns null when AppExtensions.IsJsonObject rejects the text. The base members come
        /// from JsonConvert with Converter, and the members assigned below then hold the
        /// hand-parsed values instead of the deserializer's. The raw text is kept in JSON.
        /// </summary>
        public static Model.WorkOrder ParseWorkOrder(this string jsonObject)
        {
            if (!AppExtensions.IsJsonObject(jsonObject)) return null;
            
            var wo = JObject.Parse (jsonObject);

            var result = JsonConvert.DeserializeObject<Model.WorkOrder> (wo.ToString (), Converter);
            result.JSON = jsonObject;

            // Priority is always created, even when both priority fields are absent.
            result.Priority = new PriorityModel {
                ID = wo ["workorder_priority_id"].ParseString (),
                Name = wo ["workorder_priority_name"].ParseString ()
            };

            var requestCategory = wo ["workorder_request_category_id"].ParseString ();

            // CategoryRequester is set only when a category ID is present; otherwise it keeps what
            // the deserializer gave it.
            if (!AppExtensions.IsEmpty(requestCategory))
            {
                result.CategoryRequester = new CategoryRequesterModel { 
                    ID = wo["workorder_request_category_id"].ParseString() ,
                    RC_Name = wo["request_category_name"].ParseString()
                };
            } 

            // Cleared before filling, so only routes parsed here remain; a missing or JSON-null
            // workorder_routes leaves the list empty.
            result.ApprovalRoutes.Clear ();
            if (!wo ["workorder_routes"].IsNull())
            {
                var jsonAppr = wo ["workorder_routes"].ToString ();
                result.ApprovalRoutes.AddRange (ParseApprover (jsonAppr));
            }

            // ASAP is true only for the exact text "1"; other text such as "0" or "true" gives
            // false.
            bool isAsap = wo["workorder_completion"].ParseString() == "1";
            var startDate = wo["workorder_calendar_date"].ParseString();
            var endDate = wo["workorder_date_completion"].ParseString();

            var scheduledStartTime = "";
            var scheduledEndTime = "";
            // Both scheduled time fields are optional. They are read only when present and
            // otherwise stay empty, which skips their blocks below.
            if (wo.ContainsKey("scheduled_maintenance_scheduled_time_start"))
                scheduledStartTime = wo["scheduled_maintenance_scheduled_time_start"].ParseString();

            if (wo.ContainsKey("scheduled_maintenance_scheduled_time_end"))
                scheduledEndTime = wo["scheduled_maintenance_scheduled_time_end"].ParseString();

            result.Completion = new CompletionModel {
                ASAP = isAsap
            };

            // Only the time of day is kept. For example, "08:30:00" fails the four date formats,
            // matches "HH:mm:ss" and yields 08:30:00; text that no format accepts stores
            // TimeSpan.Zero rather than leaving the member unset.
            if (AppExtensions.IsNotEmpty(scheduledStartTime))
            {
                var val = WOUtils.ParseDateTime(scheduledStartTime.Coalesce());
                result.Completion.RequestedStartOn = val == null ? TimeSpan.Zero : val.Value.TimeOfDay;
            }
            if (AppExtensions.IsNotEmpty(scheduledEndTime))
            {
                var val = WOUtils.ParseDateTime(scheduledEndTime.Coalesce());
                result.Completion.RequestedCompleteBy = val == null ? TimeSpan.Zero : val.Value.TimeOfDay;
            }
            // Start and end dates keep the full DateTime, and an unparsable value stores null.
            if (AppExtensions.IsNotEmpty(startDate))
            {
                DateTime? val = WOUtils.ParseDateTime(startDate.Coalesce());
                result.Completion.StartDate = val;
            }
            if (AppExtensions.IsNotEmpty(endDate))
            {
                var val = WOUtils.ParseDateTime(endDate.Coalesce());
                result.Completion.EndDate = val;
            }

            // parse Requester
            var jRC = wo["requester_contact_information"];
            // The name tokens come from the contact object when one exists and from top-level
            // fields otherwise.
            JToken reqFname, reqLname;

            // Read before the branch but used only when contact details exist, so the fallback
            // requester gets no ID.
            var staffId = wo["scheduled_maintenance_requester_id"].ParseInt();
            if (!jRC.IsNull())
            {
                reqFname = jRC["first_name"];
                reqLname = jRC["last_name"];
                var middleName = jRC["middle_name"].ParseString();
                var email = jRC["emailaddress"].ParseString();
                var mobilePhone = jRC["mobile"].ParseString();
                var officePhone = jRC["officephone"].ParseString();

                result.Requester = new StaffModel
                {
                    ID = staffId.ToString().Coalesce(),
                    FirstName = reqFname.ParseString(),
                    MiddleName = middleName,
                    LastName = reqLname.ParseString(),
                    Email = email,
                    MobilePhone = mobilePhone,
                    OfficePhone = officePhone
                };
            }
            else
            {
                // Without contact information only the first and last names are known.
                reqFname = wo["requester_first_name"];
                reqLname = wo["requester_last_name"];

                result.Requester = new StaffModel
                {
                    FirstName = reqFname.ParseString(),
                    LastName = reqLname.ParseString()
                };
            }

            // Built unconditionally, so a parsed work order always has Building and Location
            // objects, even when their IDs are empty.
            var building = new BuildingModel
            {
                ID = wo["workorder_building_id"].ParseString(),
                Name = wo["building_name"].ParseString()
            };
            result.Building = building;

            var location = new LocationModel
            {
                ID = wo["workorder_location_id"].ParseString(),
                Name = wo["location_name"].ParseString()
            };
            result.Location = location;

            var woFileId = wo["wo_uploaded_file_id"].ParseInt();
            var woFileDescription = wo["uploaded_file_description"].ParseString();
            var woFileLink = wo["uploaded_file_filename"].ParseString();



            // An attachment is recorded only for a positive file ID; zero or a missing ID leaves
            // WOFile as the deserializer set it.
            if (woFileId > 0)
            {
                result.WOFile = new WOFileModel()
                {
                    ID = woFileId.ToString().Coalesce(),
                    FileName = woFileDescription,
                    FileLink = woFileLink,
                };
            }

            // Cleared first, so only the workers parsed here remain.
            result.Workers.Clear();

            if (!wo["workers"].IsNull())
            {
                var workerToken = wo["workers"];
                // Workers arrive either as an array or as an object whose property values are
                // worker objects; both forms are handled.
                if (workerToken is JArray)
                {
                    var arrWorker = JArray.Parse(workerToken.ToString());
                    var workers = new BindList<WorkerDetailModel>();
                    for (var i = 0; i < arrWorker.Count; i++)
                    {
                        var workerObject = arrWorker[i].ToString();
                        workers.Add(ParseWorker(workerObject));
                    }

                    // Only the array form is sorted, by Worker.ID; the object form below keeps the
                    // property order.
                    result.Workers.AddRange(workers.OrderBy(item => item.Worker.ID));
                }
                else
                {
                    var workerObject = JsonConvert.DeserializeObject<JObject>(workerToken.ToString());
                    foreach (var item in workerObject.Properties())
                    {
                        result.Workers.Add(ParseWorker(workerObject[item.Name].ToString()));
                    }
                }
            }

            // Each material gets an expense whose ID comes from wom_expense_code and whose Code
            // and Name both come from ec_short_name.
            if (!wo["materials"].IsNull())
            {
                JArray jArrayWOMaterials = JsonConvert.DeserializeObject<JArray> (wo["materials"].ToString());
                for (var i = 0; i < jArrayWOMaterials.Count; i++)
                {
                    //temp array items
                    var jItemWOMaterials = jArrayWOMaterials[i] as JObject;
                    var matname = jItemWOMaterials["wom_name"].ParseString();
                    var cost = jItemWOMaterials["wom_cost"].ParseDouble();
                    var exp = new ExpenseModel
                    {
                        ID = jItemWOMaterials["wom_expense_code"].ToString(),
                        Code = jItemWOMaterials["ec_short_name"].ToString(),
                        Name = jItemWOMaterials["ec_short_name"].ToString()
                    };
                    result.Materials.Add(new MaterialModel { MaterialName = matname, Cost = cost, Expense = exp });
                }
            }

            // Recurrence settings are copied as raw strings and not parsed here; a value that is
            // not an object is ignored.
            if (wo.ContainsKey("regulary_recurrence_info"))
            {   
                if (wo["regulary_recurrence_info"] is JObject regularity)
                {
                    result.RepeatType = regularity["repeat_type"].ParseString();
                    result.RepeatEvery= regularity["repeat_every"].ParseString();
                    result.RepeatStartOn = regularity["repeat_starts_on"].ParseString();
                    result.RepeatEndType = regularity["repeat_ends"].ParseString();
                    result.RepeatAfter = regularity["repeat_after"].ParseString();
                    result.RepeatEndOn = regularity["repeat_ends_on"].ParseString();
                    result.RepeatMonthlyOn = regularity["repeat_monthly_repeat_on"].ParseString();
                    result.RepeatWeeklyOn = regularity["repeat_weekly_repeat_on"].ParseString();
                }
                
            }

            if (wo.ContainsKey("irregulary_recurrence_info"))
            {
                // Each irregular date is kept as text; a value that is not an array is ignored.
                if (wo["irregulary_recurrence_info"] is JArray irregularDates)
                {
                    for (var i = 0; i < irregularDates.Count; i++)
                        result.IrregularDates.Add(irregularDates[i].ParseString());
                }
            }

            // For irregular yearly recurrence, the work order's own calendar date is appended
            // after any listed irregular dates.
            if (result.RecurringType == Constants.MODE_RECURRING_IRREGULAR_YEARLY)
            {
                result.IrregularDates.Add(wo["workorder_calendar_date"].ParseString());
            }
					
			// Equipment is set only when both the equipment ID and its category ID exist and are
			// non-empty. It inherits the work order's building and location IDs.
			if (wo.ContainsKey("workorder_equipment_id") 
				&& wo.ContainsKey ("ec_im_category_id")
				&& AppExtensions.IsNotEmpty(wo ["workorder_equipment_id"].ParseString ())
				&& AppExtensions.IsNotEmpty(wo ["ec_im_category_id"].ParseString ())
            ) {
				var equipment = new EquipmentModel {
					ID = wo["workorder_equipment_id"].ParseString(),
					Name = wo["equipment_name"].ParseString(),
					Category = new System.Collections.Generic.KeyValuePair<string, string>(wo ["ec_im_category_id"].ParseString(), wo ["equipment_category"].ParseString()),
                    BuildingID = wo["workorder_building_id"].ParseString(),
                    LocationID = wo["workorder_location_id"].ParseString()
                };

				result.Equipment = equipment;
			}

            // Inventory lines arrive as an array or as an object keyed by item ID. Only the object
            // form passes a key, so array lines get a null Item.ID. Every line is tagged with this
            // work order's ID, building and location.
            if (!wo["workorder_user_inventory_items"].IsNull())
            {
                var userInventoryItem = wo["workorder_user_inventory_items"];
                if (userInventoryItem is JArray)
                {
                    var arrUserInv = JsonConvert.DeserializeObject<JArray>(userInventoryItem.ToString());
                    for (var i = 0; i < arrUserInv.Count; i++)
                    {
                        var inventoryObject = arrUserInv[i].ToString();
                        var inventory = ParseInventory(inventoryObject);
                        inventory.WoID = result.ID;
                        inventory.BuildingID = result.Building?.ID;
                        inventory.LocationID = result.Location?.ID;
                        result.Inventory.Add(inventory);
                    }
                }
                else
                {
                    var inventoryObject = JsonConvert.DeserializeObject<JObject>(userInventoryItem.ToString());
                    foreach (var item in inventoryObject.Properties())
                    {
                        var inventory = ParseInventory(inventoryObject[item.Name].ToString(), item.Name);
                        inventory.WoID = result.ID;
                        inventory.BuildingID = result.Building?.ID;
                        inventory.LocationID = result.Location?.ID;
                        result.Inventory.Add(inventory);
                    }
                }
            }

            // Notifications are enabled only for the exact text "1".
            result.IsEnableNotification = wo["scheduled_maintenance_is_notify_inventory"].ParseString("") == "1";
            result.InventoryNotifDayBefore = wo["scheduled_maintenance_notify_inventory_num_day_before"].ParseInt();
            result.AssignedNotifDays = wo["scheduled_maintenance_assigned_num_days_before"].ParseInt();
            result.NotificationOther = wo["workorder_other_recipients"].ParseString();
            if (wo.ContainsKey("workorder_admin_ids"))
            {
                // Admin IDs arrive as a string for PHerializer to decode; empty text and the
                // literal text "null" are skipped.
                var strAdminIdsArray = wo["workorder_admin_ids"].ParseString("");
                if (AppExtensions.IsNotEmpty(strAdminIdsArray) && strAdminIdsArray != "null")
                {
                    var serializer = new PHerializer();
                    var adminIds = serializer.Deserialize(strAdminIdsArray);
                    // A Hashtable enumerates as DictionaryEntry items, so each value is cast to
                    // string and stripped of double quotes. Hashtable order is unspecified, so
                    // NotificationIds need not follow the source order.
                    if (adminIds is System.Collections.Hashtable hashTable)
                    {
                        foreach (var table in hashTable)
                        {
                            if (table is System.Collections.DictionaryEntry)
                            {
                                var item = (System.Collections.DictionaryEntry)table;
                                result.NotificationIds.Add(((string)item.Value).Replace("\"", ""));
                            }
                            else
                            {
                                var item = JsonConvert.SerializeObject(table);
                                result.NotificationIds.Add(item.Replace("\"", ""));
                            }
                        }
                    }
                    else
                    {
                        // For a list result, entries that are not DictionaryEntry are
                        // JSON-serialized and their quotes stripped: the string 12 becomes
                        // "\"12\"" and then 12, and the number 12 stays 12. Any other result adds
                        // nothing.
                        var adminIdList = adminIds as System.Collections.ArrayList;
                        if (adminIdList != null)
                        {
                            foreach (var arr in adminIdList)
                            {
                                if (arr is System.Collections.DictionaryEntry)
                                {
                                    var item = (System.Collections.DictionaryEntry)arr;
                                    result.NotificationIds.Add(((string)item.Value).Replace("\"", ""));
                                }
                                else
                                {
                                    var item = JsonConvert.SerializeObject(arr);
                                    result.NotificationIds.Add(item.Replace("\"", ""));
                                }
                            }
                        }
                    }
                }
            }

            // Ensures a non-null notes list, set through SetHtmlNotes rather than by direct
            // assignment.
            if (result.HtmlNotes == null)
                result.SetHtmlNotes(new BindList<WONotesModel>());

            // Applies only when the key exists: "1", as a string or a number, sets true, and
            // anything else, including JSON null, sets false. Without the key the model's value is
            // left alone.
            if(wo.ContainsKey("has_inventory"))
            {
                var hasInventory = wo["has_inventory"];
                if (!hasInventory.IsNull() && hasInventory.ToString() == "1")
                {
                    result.IsBuildingHasInventory = true;
                }
                else
                {
                    result.IsBuildingHasInventory = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Covers both a missing key, for which the JObject indexer returns null, and an explicit
        /// JSON null, which is a non-null token of type Null.
        /// </summary>
        static bool IsNull(this JToken token)
        {
            return token == null 
                   || token.Type == JTokenType.Null;
        }


        /// <summary>
        /// Builds one inventory line from its JSON, using key, when given, as the item ID. A
        /// missing expensecode_name leaves the expense name null.
        /// </summary>
        static InventoryModel ParseInventory(string json, string key = null)
        {
            var result = JsonConvert.DeserializeObject<JObject>(json);
            var model = new InventoryModel();


            model.Cost = result["item_cost"].ParseDouble();
            model.QTY = result["item_quantity"].ParseDouble();
            model.TotalCost = result["item_subtotal"].ParseDouble();
            model.Item = new InventoryItem { ID = key, Name = result["item_name"].ParseString() };
            model.Expense = new ExpenseModel { ID = result["expensecode_id"].ParseString(), Name = result.ContainsKey("expensecode_name") ? result["expensecode_name"].ParseString() : null };

            return model;
        }

        /// <summary>
        /// Parses an array of route objects. An unparsable wor_date_sent becomes default(DateTime)
        /// through GetValueOrDefault, while an unparsable wor_date_marked leaves ApprovedOn null.
        /// IsActive is true only when wor_is_active is 1.
        /// </summary>
        public static BindList<ApprovalRoute> ParseApprover(string json)
        {
            var result = JsonConvert.DeserializeObject<JArray> (json);
            var approvers = new BindList<ApprovalRoute> ();
            for (var i = 0; i < result.Count; i++)
            {
                var jAppr = JObject.Parse (result [i].ToString ());
                var dateSent = ParseDateTime (jAppr ["wor_date_sent"].ParseString ().Coalesce ());
                var user = new StaffModel {
                    ID = jAppr["wor_user_id"].ParseString(),
                    FirstName = jAppr["wor_name"].ParseString(),
                    Email = jAppr["wor_email"].ParseString()
                };
                var dateApproved = jAppr["wor_date_marked"].ParseString();

                approvers.Add (new ApprovalRoute (dateSent.GetValueOrDefault (), user, jAppr ["wor_notes"].ParseString (), jAppr ["wor_status"].ParseInt ()) {
                    ID = jAppr ["id"].ParseInt (),
                    UID = jAppr ["wor_uid"].ParseString (),
                    WO_ID = jAppr ["wor_work_order_id"].ParseInt (),
                    Sequence = jAppr ["wor_sequence"].ParseInt (),
                    IsActive = jAppr ["wor_is_active"].ParseInt () == 1,
                    ApprovedOn = ParseDateTime (dateApproved.Coalesce ()),
                });
            }

            return approvers;
        }

        /// <summary>
        /// Builds one worker entry: the staff member, the work type with its hourly rate, and one
        /// WorkDateModel for each entry in the dates object.
        /// </summary>
        public static WorkerDetailModel ParseWorker(string jsonObject)
        {
            var result = new WorkerDetailModel();
            var jsWorker = JsonConvert.DeserializeObject<JObject>(jsonObject);

            var worker = new StaffModel
            {
                ID = jsWorker["workorder_worker_worker_id"].ParseString(),
                FirstName = jsWorker["worker_first_name"].ParseString(),
                LastName = jsWorker["worker_last_name"].ParseString(),
            };
            result.Worker = worker;

            var workType = new WorkTypeModel
            {
                ID = jsWorker["workorder_worker_work_type"].ParseString(),
                Name = jsWorker["worker_type_name"].ParseString(),
                HourlyRate = jsWorker["worker_type_hourly_rate"].ParseDouble()
            };
            result.WorkType = workType;

            // A missing or null dates value is treated as "[]". Any dates text containing "[]"
            // anywhere is skipped. Otherwise it must be an object keyed per date.
            string wDates = jsWorker["dates"].IsNull() ? "[]" : jsWorker["dates"].ToString();

            if (!wDates.Contains("[]"))
            {
                var jsonWD = JsonConvert.DeserializeObject<JObject>(wDates);
                foreach (var item in jsonWD.Properties())
                {
                    var wd = JsonConvert.DeserializeObject<JObject>(jsonWD[item.Name].ToString());

                    var id = wd["workorder_date_id"].ParseInt(-1);
                    // The date falls back to the current time both when the key is missing and
                    // when ParseDateTime rejects its text.
                    DateTime date = DateTime.Now;
                    if (wd["workorder_date_date"] != null)
                    {
                        DateTime? val = ParseDateTime(wd["workorder_date_date"].ParseString().Coalesce());
                        date = val == null ? DateTime.Now : val.GetValueOrDefault();
                    }
                    var hours = wd["workorder_date_hours"].ParseDouble();
                    var minutes = wd["workorder_date_minutes"].ParseDouble();

                    
                    var wdModel = new WorkDateModel
                    {
                        ID = id,
                        Date = date,
                        Hours = hours,
                        Minutes = minutes
                    };

                    // An expense is attached only when both the code and its ID are present; the
                    // code text fills both Code and Name.
                    if (wd.ContainsKey("workorder_date_expensecode") && wd.ContainsKey("workorder_date_expensecode_id"))
                    {
                        ExpenseModel expense = new ExpenseModel
                        {
                            Code = wd["workorder_date_expensecode"].ParseString(),
                            Name = wd["workorder_date_expensecode"].ParseString(),
                            ID = wd["workorder_date_expensecode_id"].ParseString()
                        };
                        wdModel.Expense = expense;
                    }

                    result.WorkingDetail.Add(wdModel);
                }
            }

            

            return result;
        }

        /// <summary>
        /// A new en-US culture is created on each access; ParseDateTime uses it for exact-format
        /// parsing.
        /// </summary>
        public static CultureInfo CultureName { get { return new CultureInfo("en-US"); } }

        /// <summary>
        /// Index 2 is "yyyy-MM-dd" and index 3 is "MM/dd/yyyy", so these defaults depend on the
        /// list's order.
        /// </summary>
        public static string DefaultDateFormat { get { return WOUtils.AllowedDateTimeFormat[2]; } }
        public static string DefaultIrregularDateFormat { get { return WOUtils.AllowedDateTimeFormat[3]; } }

        /// <summary>
        /// Each get builds a fresh list, so a caller that changes it affects no other caller. Order
        /// matters: ParseDateTime tries the formats top to bottom and stops at the first match, and
        /// the trailing empty entry means free-form DateTime.Parse as a last resort.
        /// </summary>
        public static BindList<string> AllowedDateTimeFormat
        {
            get
            {
                var val = new BindList<string>();
                val.Add("yyyy-MM-dd HH:mm:ss");
                val.Add("MM/dd/yyyy HH:mm:ss");
                val.Add("yyyy-MM-dd");
                val.Add("MM/dd/yyyy");
                
                val.Add("HH:mm:ss");
                val.Add("");

                return val;
            }
        }

        /// <summary>
        /// Returns the first successful parse, or null. For example, "03/04/2021" fails the first
        /// three formats and matches "MM/dd/yyyy" as March 4, and "2021-03-04" matches
        /// "yyyy-MM-dd". Null or empty input makes every attempt throw; the exceptions are
        /// swallowed, giving null.
        /// </summary>
        public static DateTime? ParseDateTime(String strDateTime)
        {
            DateTime? val = null;
            
            foreach (var format in AllowedDateTimeFormat)
            {
                try
                {
                    // The empty format selects DateTime.Parse, which uses the device's current
                    // culture rather than en-US.
                    if (format.IsEmpty())
                        val = System.DateTime.Parse(strDateTime);
                    else
                        val = DateTime.ParseExact(strDateTime, format, WOUtils.CultureName);
                    
                    // A parse that does not throw always yields a value, so the loop ends at the
                    // first format that succeeds.
                    if (val != null) break;
                }
                catch { }
            }

            return val;
        }

        /// <summary>
        /// ParseWorkOrder passes this to DeserializeObject for the work order's base fields.
        /// </summary>
        public static JsonDateTimeConverter Converter
        {
            get
            {
                // A new converter is built on each access. It uses the first format as its main
                // format and accepts the whole list. It reads with the invariant culture it matches
                // the formats with, whatever the device's culture.
                var result = new JsonDateTimeConverter();

                result.DateTimeFormat = AllowedDateTimeFormat[0];
                result.Culture = CultureInfo.InvariantCulture;
                result.DateTimeFormats.AddRange(AllowedDateTimeFormat);

                return result;
            }
        }

    }
}
