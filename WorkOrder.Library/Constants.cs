/*
 * Collects the string keys the app uses as JSON field names and request parameters, along with
 * preference store names, message texts, action names, numeric form modes and a few switches read
 * at run time. It also maps form option names to the FormOption enum and back. ToOpts turns a
 * string name into an enum value, OptsName turns the value back into the string, and OptsValue
 * looks the value up in a dictionary the caller supplies. Most members are const strings, so their
 * values are compiled into the code that uses them. FCMEnable and CreateMode are the only mutable
 * static state.
 */
using System.Collections.Generic;
using jalneRo;
using WorkOrder.Model;

namespace WorkOrder
{
    /// <summary>
    /// The class is static so that ToOpts and OptsName can be extension methods, which callers
    /// write as name.ToOpts() and option.OptsName().
    /// </summary>
    public static class Constants
    {
        public const int RateMS = 1500;
        public const bool DecodeHTML = true;

        /// <summary>
        /// This is the shared store name that Utils.GetPreferences and Utils.SetPreferences always
        /// pass. Logout writes FilterParamDefault into this store.
        /// </summary>
        public const string PrefName = "rwo-Preferences";
        /// <summary>
        /// This is a separate store name. WOBaseViewModel passes it as the sharedName to
        /// Preferences.Set when it resets FCMPrefUsername and FCMPrefRegistered at logout, so those
        /// entries never mix with the PrefName store.
        /// </summary>
        public const string FCMPref = "rwo-fcm";
        public const string FCMPrefUsername = "rwo-username";
        public const string FCMPrefRegistered = "deviceRegistered";
        /// <summary>
        /// This is a field, not a const, so it can be changed at run time. While it is false,
        /// logout does not get an IFCMServices instance or unregister the device, and it resets
        /// only FCMPrefUsername.
        /// </summary>
        public static bool FCMEnable = false;

        #region Options
        /// <summary>
        /// Each private Opts string is both the name ToOpts matches and the name OptsName returns,
        /// so editing one value changes both directions of the mapping.
        /// </summary>
        private const string OptsBuilding = "building";
        private const string OptsLocation = "location";
        private const string OptsCategoryOfRequest = "category_of_request";
        private const string OptsPriority = "priority";
        private const string OptsDesiredStartDate = "desired_start_date";
        private const string OptsDesiredCompletionDate = "desired_completion_date";
        private const string OptsCompleteASAP = "complete_asap";
        private const string OptsScheduleTime = "scheduled_time";
        private const string OptsAssignStaff = "assign_staff";
        private const string OptsMaterials = "materials";
        private const string OptsNotes = "notes";
        #endregion

        #region other text
        public const string TokenExpiredMessage = "Token expired. Please re-login to get new access token.";
        public const string OfflineMessage = "Make sure your device is connected to the internet.";
        #endregion

        #region Json fields
        /// <summary>
        /// Several keys below share a value. WO_STATUS_ID and WO_STATUS are both
        /// "workorder_status", WO_REQUESTER_MIDDLE_NAME and MIDDLE_NAME are both "middle_name", and
        /// ID equals FS_EQ_ID. Editing one of these leaves its twin unchanged.
        /// </summary>
        public const string ID = "id";
        public const string WO_ID = "workorder_id";
        /// <summary>
        /// WO_ID, W_O_ID and WO_WORK_ORDER_ID hold three different keys and cannot be swapped for
        /// one another.
        /// </summary>
        public const string W_O_ID = "work_order_id";
        public const string WO_BUILDING_ID = "workorder_building_id";
        public const string WO_LOCATION_ID = "workorder_location_id";
        public const string WO_LOCATION_NAME = "location_name";
        public const string WO_BUILDING_NAME = "building_name";
        public const string WO_REQUESTER_FIRST_NAME = "requester_first_name";
        public const string WO_REQUESTER_LAST_NAME = "requester_last_name";
        public const string WO_REQUESTER_MIDDLE_NAME = "middle_name";
        public const string WO_REQUEST_CATEGORY_ID = "workorder_request_category_id";
        public const string WO_REQUEST_CATEGORY_NAME = "request_category_name";
        public const string WO_REQUESTER_INFORMATION = "requester_contact_information";
        public const string WO_REQUESTER_EMAIL = "emailaddress";
        public const string WO_REQUESTER_MOBILE_PHONE = "mobile";
        public const string WO_REQUESTER_OFFICE_PHONE = "officephone";
        public const string WO_DESCRIPTION = "workorder_description";
        public const string WO_PRIORITY_ID = "workorder_priority_id";
        public const string WO_PRIORITY_NAME = "workorder_priority_name";
        public const string WO_STATUS_ID = "workorder_status";
        public const string WO_STATUS_NAME = "workorder_status_name";
        public const string WO_NOTES = "workorder_notes";
        public const string WO_COMPLETION = "workorder_completion";
        public const string WO_START_DATE = "workorder_start_date";
        public const string WO_DATE_COMPLETION = "workorder_date_completion";
        public const string WO_CREATED_DATE = "workorder_created_date";
        public const string WO_CALENDAR_DATE = "workorder_calendar_date";
        public const string WO_STATUS = "workorder_status";
        public const string WO_STATUS_UPDATE_ON = "workorder_status_updated_on";
        public const string WO_WORKSERS = "workers";
        public const string WO_MATERIAL = "materials";
        public const string WO_REQUESTER_ID = "scheduled_maintenance_requester_id";
        public const string WO_IS_SCHEDULED = "scheduled_maintenance_is_scheduled";
        public const string WO_FILE_ID = "wo_uploaded_file_id";
        public const string WO_FILE_FILENAME = "uploaded_file_filename";
        public const string WO_FILE_DESCRIPTION = "uploaded_file_description";
        public const string WO_FILE_LINK_ID = "uploaded_file_id";
        /// <summary>
        /// _WORKER_ID, WORKER_ID and WORKER_WORKER_ID differ in value ("worker_id",
        /// "workorder_worker_id", "workorder_worker_worker_id"), so choose by the exact key needed.
        /// </summary>
        public const string _WORKER_ID = "worker_id";
        public const string WORKER_ID = "workorder_worker_id";
        public const string WORKER_WORKER_ID = "workorder_worker_worker_id";
        public const string WORKER_CREATED_ON = "workorder_worker_created_on";
        public const string WORKER_FIRST_NAME = "worker_first_name";
        public const string WORKER_LAST_NAME = "worker_last_name";
        public const string WORKER_TYPE_ID = "worker_type_id";
        public const string WORKER_TYPE_NAME = "worker_type_name";
        /// <summary>
        /// These two values differ only by the trailing "_id".
        /// </summary>
        public const string WORKER_WORK_TYPE_ID = "workorder_worker_work_type";
        public const string WO_WORKER_WORK_TYPE_ID = "workorder_worker_work_type_id";
        public const string WORKER_WORK_TYPE_NAME = "workorder_worker_work_type_name";
        public const string WORKER_PAY_RATE = "worker_type_hourly_rate";

        public const string WORKER_DATES = "dates";

        public const string WO_MATERIAL_ID = "wom_id";
        public const string WO_MATERIAL_NAME = "wom_name";
        public const string WO_MATERIAL_COST = "wom_cost";
        public const string WO_MATERIAL_EXPENSE_CODE_ID = "wom_expense_code";
        public const string WO_MATERIAL_EXPENSE_CODE_NAME = "ec_short_name";
        public const string WO_ROUTES = "workorder_routes";
        public const string WO_APPROVER_DATE = "wor_date_sent";
        public const string WO_APPROVER_USER_ID = "wor_user_id";
        public const string WO_APPROVER_NAME = "wor_name";
        public const string WO_APPROVER_EMAIL = "wor_email";
        public const string WO_APPROVER_NOTE = "wor_notes";
        public const string WO_APPROVER_STATUS = "wor_is_active";
        public const string WOR_STATUS = "wor_status";
        public const string WORKER_DATE_ID = "workorder_date_id";
        public const string WORKER_DATE_DATE = "workorder_date_date";
        public const string WORKER_DATE_HOURS = "workorder_date_hours";
        public const string WORKER_DATE_MINUTES = "workorder_date_minutes";
        public const string WORKER_DATE_CREATED_ON = "workorder_date_created_on";
        public const string IS_ASAP = "is_asap";
        /// <summary>
        /// These equal the private OptsDesiredStartDate and OptsDesiredCompletionDate strings, and
        /// WO_MATERIAL equals OptsMaterials. They are separate constants, though, so changing them
        /// does not change the option mapping.
        /// </summary>
        public const string DESIRED_START_DATE = "desired_start_date";
        public const string DESIRED_COMPLETION_DATE = "desired_completion_date";
        public const string COMPLETION_LIST = "completion_list";
        public const string DATE_WORKED = "date_worked";
        public const string HOURS = "hours";
        public const string MINUTES = "minutes";
        public const string DATE_WORKING_LIST = "date_working_list";
        public const string ASSIGNEE_LIST = "assignee_list";
        public const string MATERIAL_NAME = "material_name";
        public const string MATERIAL_COST = "material_cost";
        public const string MATERIAL_EXPENSE_CODE_ID = "material_expense_code_id";
        public const string MATERIAL_LIST = "material_list";
        public const string MESSAGE = "message";
        public const string WOR_UID = "wor_uid";
        public const string WOR_SEQUENCE = "wor_sequence";
        public const string WO_WORK_ORDER_ID = "wor_work_order_id";
        #region Work Order List
        /// <summary>
        /// These are the work order list filter keys. BUILDING holds the same string as the private
        /// OptsBuilding.
        /// </summary>
        public const string QUERY = "query_name";
        public const string DATE = "date";
        public const string BUILDING = "building";
        public const string REQUESTER = "requester";
        public const string ASSIGN_TO = "assign_to";
        public const string VIEW_BY = "view_by";
        #endregion

        #region request category list
        public const string IS_PARAM = "is_param";
        public const string SEARCH_NAME = "search_name";
        #endregion

        #region get requester list
        public const string REQUESTER_ID = "requester_id";
        public const string PROPERTY_ID = "property_id";
        public const string PROPERTY_NAME = "property_name";
        public const string PROPERTY_TYPE = "property_type";
        public const string FIRST_NAME = "first_name";
        public const string MIDDLE_NAME = "middle_name";
        public const string LAST_NAME = "last_name";
        public const string EMAIL = "email";
        public const string MOBILE_PHONE = "mobile_phone";
        public const string OFFICE_PHONE = "office_phone";
        public const string STAFF_TYPE = "staff_type";

        public const string WORK_TYPE_ID = "work_type_id";
        public const string WORK_TYPE_NAME = "work_type_name";
        public const string WORK_TYPE_PAY_RATE = "work_type_hourly_rate";
        #endregion

        #region material list
        public const string COST = "cost";
        #endregion

        #region assignee list
        public const string STAFF_ID = "staff_id";
        #endregion

        #region approvals
        public const string APPROVER_NOTES = "approver_notes";
        #endregion

        public const string ERROR = "error";
        public const string ERROR_DESC = "error_description";

        public const string PROF_NAME = "prof_name";
        public const string WORK_ORDER_STATUS = "workorder_status_code";
        
        #endregion

        public const string FILENAME = "filename";

        // Work Order actions
        public const string WO_ACTION_ACTIVATE_NAME = "reactivate";
        /// <summary>
        /// There is one lower-case verb per action. The activate action is sent as "reactivate".
        /// </summary>
        public const string WO_ACTION_APPROVED_NAME = "approve";
        public const string WO_ACTION_COMPLETE_NAME = "complete";
        public const string WO_ACTION_CANCELLED_NAME = "cancel";
        public const string WO_ACTION_REJECTED_NAME = "reject";
        public const string WO_ACTION_DELETE_NAME = "delete";
        public const string WO_ACTION_FOLLOWUP_NAME = "followup";
        public const string WO_ACTION_ON_HOLD_NAME = "onhold";
        /// <summary>
        /// This is a read-only property rather than a const. When it returns true,
        /// WOBaseViewModel.AppVersion appends " - Beta".
        /// </summary>
        public static bool IsTestSite => false;

        public static bool UseLegacyCreateNavigation => false;
        /// <summary>
        /// This property is static and settable, so every reader in the process sees the last value
        /// assigned. Before any assignment it holds default(CreateWorkOrderMode).
        /// </summary>
        public static CreateWorkOrderMode CreateMode { get; set; }

        /// <summary>
        /// The name goes through Coalesce("") and is then matched against the ten mapped option
        /// strings. Anything else, including "notes", falls to the last arm and becomes OptsNotes
        /// instead of failing. For example, "priority" gives OptsPriority, but "Priority" gives
        /// OptsNotes because string patterns match case-sensitively.
        /// </summary>
        public static FormOption ToOpts(this string name) => name.Coalesce("") switch
        {
            OptsBuilding => FormOption.OptsBuilding,
            OptsLocation => FormOption.OptsLocation,
            OptsCategoryOfRequest => FormOption.OptsCategoryOfRequest,
            OptsPriority => FormOption.OptsPriority,
            OptsDesiredStartDate => FormOption.OptsDesiredStartDate,
            OptsDesiredCompletionDate => FormOption.OptsDesiredCompletionDate,
            OptsCompleteASAP => FormOption.OptsCompleteASAP,
            OptsScheduleTime => FormOption.OptsScheduleTime,
            OptsAssignStaff => FormOption.OptsAssignStaff,
            OptsMaterials => FormOption.OptsMaterials,
            _ => FormOption.OptsNotes,
        };

        /// <summary>
        /// This is a plain dictionary indexer. If the map has no entry for the option it throws
        /// KeyNotFoundException, so the map must cover every option a caller asks for.
        /// </summary>
        public static FormOptionModel OptsValue(this FormOption opts, Dictionary<FormOption, FormOptionModel> formOption) => formOption[opts];

        /// <summary>
        /// This is the inverse of ToOpts. Any value without its own arm, OptsNotes included,
        /// returns "notes". For the ten mapped names a round trip returns the same name, e.g.
        /// "materials" → OptsMaterials → "materials". An unmapped name such as "unknown" comes back
        /// as "notes".
        /// </summary>
        public static string OptsName(this FormOption opts) => opts switch
        {
            FormOption.OptsBuilding => OptsBuilding,
            FormOption.OptsLocation => OptsLocation,
            FormOption.OptsPriority => OptsPriority,
            FormOption.OptsCategoryOfRequest => OptsCategoryOfRequest,
            FormOption.OptsDesiredStartDate => OptsDesiredStartDate,
            FormOption.OptsDesiredCompletionDate => OptsDesiredCompletionDate,
            FormOption.OptsCompleteASAP => OptsCompleteASAP,
            FormOption.OptsScheduleTime => OptsScheduleTime,
            FormOption.OptsAssignStaff => OptsAssignStaff,
            FormOption.OptsMaterials => OptsMaterials,
            _ => OptsNotes,
        };

        #region fieldservice stuff
        /// <summary>
        /// The field service keys use short generic values such as "id", "name" and "rate". Some of
        /// these also appear in other key sets.
        /// </summary>
        public const string FS_CL_NAME = "fs_client_name";
        public const string FS_PM_NUM = "fs_permit_number";
        public const string FS_EV_NAME = "fs_event_name";
        public const string FS_EV_START = "fs_event_start";
        public const string FS_EV_END = "fs_event_end";
        public const string FS_EQ = "fs_equipments";

        public const string FS_EQ_ID = "id";
        public const string FS_EQ_EV_ID = "event_id";
        public const string FS_EQ_NAME = "name";
        public const string FS_EQ_EQ_ID = "equipment_id";
        public const string FS_EQ_QTY = "quantity";
        public const string FS_EQ_UNITS = "units";
        public const string FS_EQ_RATE = "rate";
        public const string FS_EQ_TAX = "tax_rate";
        public const string FS_EQ_AMOUNT = "amount";
        public const string FS_EQ_TYPE_USE_ID = "type_of_use_id";
        public const string FS_EQ_INV_ID = "invoice_id";
        public const string FS_EQ_DEL = "deleted";
        public const string FS_EQ_UPD_BY = "updated_by_id";
        public const string FS_EQ_UPD_ON = "updated_on";
        public const string FS_EQ_ACC_ID = "account_code_id";
        public const string FS_EQ_QTY_CUS = "quantity_customized";
        public const string FS_EQ_RATE_CUS = "rate_customized";
        public const string FS_EQ_IS_DED = "is_dedicated";

        #region Dynamic Form Values
        /// <summary>
        /// The numbers do not follow the order of the names: equipment is 2 and recurring regular
        /// is 3. Compare against these constants instead of assuming an order.
        /// </summary>
        public const int MODE_NORMAL = 0;
        public const int MODE_RECURRING_IRREGULAR = 1;
        public const int MODE_EQUIPMENT = 2;
        public const int MODE_RECURRING_REGULAR = 3;
        public const int MODE_RECURRING_IRREGULAR_YEARLY = 4;
        #endregion
        #endregion
        #region obselete projects
        public static bool UseRefit => true;
        #endregion
    }
}
