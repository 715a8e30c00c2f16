/*
 * Holds the data models for work orders. Worker time entries sum their hours and minutes and price
 * them with a work type's hourly rate. Per-day entries keep a numeric and a text form of the same
 * value in step through change notifications. Data-contract classes map API field names onto
 * properties for work types, expenses, notes, workers and search settings. The WorkOrder aggregate
 * derives its Status, status text and status colour from the raw status code when that code is
 * set. Its recurrence flags all come from one parsed RecurringType value.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using jalneRo;
using jalneRo.Model;
using System.Runtime.ConstrainedExecution;
using System.Reactive.Linq;
using System.Reactive;
using Xamarin.Essentials;
using System.ComponentModel;
using ReactiveUI.Fody.Helpers;

namespace WorkOrder.Model
{
    /// <summary>
    /// Holds one worker's time on a work order: the dated entries, the work type whose rate prices
    /// them, and totals computed on each read.
    /// </summary>
    public class WorkerDetailModel
    {
        public StaffModel Worker {get;set;}
        /// <summary>
        /// Get-only and created in the constructor, so the totals below can enumerate it without a
        /// null check.
        /// </summary>
        public BindList<WorkDateModel> WorkingDetail {get;}
        public WorkTypeModel WorkType { get; set; }
        public string PostNotes { get; set; }
        public double TotalHours
        {
            get
            {
                double total = 0.0;
                foreach (var item in WorkingDetail)
                {
                    // A zero entry adds 0 directly. Any other value is formatted to text and
                    // parsed back, so each entry in effect adds its own Hours.
                    double hours = item.Hours == 0 ? double.Parse("0") : double.Parse(item.Hours.ToString() ?? "");
                    total += hours;
                }

                return total;
            }
        }

        public double TotalMinutes
        {
            get
            {
                double total = 0.0;
                foreach (var item in WorkingDetail)
                {
                    // Works the same way as the hours loop. Minutes are summed as given and are
                    // not capped at 59 per entry.
                    double minutes = item.Minutes == 0 ? double.Parse("0") : double.Parse(item.Minutes.ToString() ?? "");
                    total += minutes;
                }

                return total;
            }
        }

        /// <summary>
        /// Minutes are converted to fractional hours before the rate is applied. Example: 3 hours
        /// plus 90 minutes gives 3 + 1.5 = 4.5 hours, and 4.5 × a rate of 20 gives 90. With no
        /// WorkType the cost is 0.
        /// </summary>
        public double TotalCost => (TotalHours + (TotalMinutes/60)) * (WorkType == null ? 0 : WorkType.HourlyRate);
        public WorkerDetailModel() {
            WorkingDetail = new BindList<WorkDateModel>();
        }
    }

    /// <summary>
    /// Holds one dated time entry that a UI can bind to. Each setter returns early when the value
    /// is unchanged, so a notification fires only on a real change.
    /// </summary>
    public class WorkDateModel : BaseModel
    {
        int _ID;
        public int ID
        {
            get => _ID;
            set
            {
                if (_ID == value)
                    return;

                _ID = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Defaults to the moment the entry is created, not to midnight of that day.
        /// </summary>
        DateTime _Date = DateTime.Now;
        public DateTime Date
        {
            get => _Date;
            set
            {
                if (DateTime.Equals(_Date, value))
                    return;

                _Date = value;
                OnPropertyChanged();
            }
        }

        double _Hours;
        public double Hours
        {
            get => _Hours;
            set
            {
                if (_Hours == value)
                    return;

                _Hours = value;
                // HoursText is derived from Hours, so bindings on the text form must refresh too.
                OnPropertyChanged("HoursText");
                OnPropertyChanged();
            }
        }

        double _Minutes;
        public double Minutes
        {
            get => _Minutes;
            set
            {
                if (_Minutes == value)
                    return;

                _Minutes = value;
                // MinutesText is derived from Minutes, so its binding must refresh together with
                // the number.
                OnPropertyChanged("MinutesText");
                OnPropertyChanged();
            }
        }

        public string HoursText
        {
            // Zero or a negative value shows as null, leaving the field empty instead of showing
            // "0". Example: Hours 2.5 displays as "2.5", formatted with the current culture.
            get => Hours <= 0 ? null : $"{Hours}";
            set
            {                
                // Setting Hours raises a HoursText change, and a binding may write the same text
                // straight back. This equality check ends that round trip.
                if (String.Equals(HoursText, value, StringComparison.Ordinal))
                    return;

                // Text that is empty or does not parse becomes 0, which the getter then shows as
                // null. Example: "abc" sets Hours to 0, and HoursText reads back null.
                Hours = Double.TryParse(value, out var hours) ? hours : 0.0;
                OnPropertyChanged();
            }
        }

        public string MinutesText
        {
            get => Minutes <= 0 ? null : $"{Minutes}";
            set
            {                
                if (String.Equals(MinutesText, value, StringComparison.Ordinal))
                    return;

                // Example: "90" stores 90 minutes. TotalMinutes then counts 90, and TotalCost
                // turns that into 1.5 hours.
                Minutes = Double.TryParse(value, out var minutes) ? minutes : 0.0;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts as true, so a new entry can be deleted unless the flag is cleared.
        /// </summary>
        bool _CanDelete = true;
        public bool CanDelete
        {
            get => _CanDelete;
            set
            {
                if (_CanDelete == value)
                    return;

                _CanDelete = value;
                OnPropertyChanged();
            }
        }

        ExpenseModel _Expense;
        public ExpenseModel Expense
        {
            get => _Expense;
            set
            {
                if (object.Equals(_Expense,value))
                    return;

                _Expense = value;
                OnPropertyChanged();
            }
        }

        bool _IsAdd;
        public bool IsAdd
        {
            get => _IsAdd;
            set 
            {
                if (_IsAdd == value)
                    return; 

                _IsAdd = value;
                OnPropertyChanged();
            }
        }

        bool _Editable;
        [Reactive]
        public bool Editable
        {
            get => _Editable;
            set
            {
                if (_Editable == value)
                    return;

                // The event fires after the field is updated and before the property notification,
                // so a handler that reads Editable sees the new value.
                _Editable = value;
                OnEditableChanged();
                OnPropertyChanged();
            }
        }

        void OnEditableChanged()
        {
 			this.EditableChanged?.Invoke(Editable);
        }
		/// <summary>
		/// Carries the new Editable value. It fires only when the value actually changes.
		/// </summary>
		public event Action<bool> EditableChanged;
    }

    /// <summary>
    /// Maps id, pr_name and pr_hourly_rate. HourlyRate is the multiplier in
    /// WorkerDetailModel.TotalCost.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class WorkTypeModel
    {
        [System.Runtime.Serialization.DataMember(Name = "id")]
        public string ID { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "pr_name")]
        public string Name { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "pr_hourly_rate")]
        public double HourlyRate { get; set; }
    }

    /// <summary>
    /// Holds the serialized view settings: a context range given as text and as a SelectionModel,
    /// and work order ID bounds, with a flag choosing whether the context range applies.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class WOViewByModel
    {
        [System.Runtime.Serialization.DataMember(Name = "id")]
        public string ID {get;set;}

        [System.Runtime.Serialization.DataMember(Name = "use_context_range")]
        public bool UseContextRange {get;set;}
        
        [System.Runtime.Serialization.DataMember(Name = "context_range")]
        public string ContextRange {get;set;}

        [System.Runtime.Serialization.DataMember(Name = "context_from")]
        public string ContextFrom {get;set;}

        [System.Runtime.Serialization.DataMember(Name = "context_to")]
        public string ContextTo {get;set;}

        [System.Runtime.Serialization.DataMember(Name = "wo_id")]
        public string WoID {get;set;}

        [System.Runtime.Serialization.DataMember(Name = "wo_id_from")]
        public string WoIDFrom {get;set;}

        [System.Runtime.Serialization.DataMember(Name = "wo_id_to")]
        public string WoIDTo {get;set;}

        [System.Runtime.Serialization.DataMember(Name = "context_range_obj")]
        public SelectionModel ContextRangeObj {get;set;}
    }

    /// <summary>
    /// Has no data-contract attributes, so data-contract serialization does not map it directly.
    /// </summary>
    public class MaterialModel
    {
        public string MaterialName {get;set;}
        public ExpenseModel Expense {get;set;}  
		public double Cost {get;set;}
    }

    [System.Runtime.Serialization.DataContract]
    public class ExpenseModel
    {
        [System.Runtime.Serialization.DataMember(Name = "id")]
        public string ID {get;set;}

        [System.Runtime.Serialization.DataMember(Name = "ec_short_name")]
        public string Name {get;set;}

        [System.Runtime.Serialization.DataMember(Name = "ec_code")]
        public string Code {get;set;}

        [System.Runtime.Serialization.DataMember(Name = "ec_description")]
        public string Description {get;set;}
    }

    public class WOPaging
    {
        public int Offset {get;set;}
        public int Page {get;set;}
        public int Limit {get;set;}
        public string OrderField {get;set;}
        public string OrderType {get;set;}
    }

    /// <summary>
    /// The nullable dates and times are null until a value is chosen.
    /// </summary>
    public class CompletionModel
    {
        public bool ASAP {get;set;}
        public DateTime? StartDate {get;set;}
        public DateTime? EndDate {get;set;}
        public TimeSpan? RequestedStartOn {get;set;}
        public TimeSpan? RequestedCompleteBy {get;set;}
    }

    public class WOFileModel
    {
        public string ID {get;set;}
        public string FileName {get;set;}
        public string FileLink {get;set;}
    }

    /// <summary>
    /// Holds the option flags for one named form. They come either from the constructor's string
    /// array or from deserialization through the private setters.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class FormOptionModel
    {
        public FormOptionModel()
        {

        }

        /// <summary>
        /// Needs at least five strings: index 0 is the description and indexes 1 to 4 are the
        /// flags. A shorter array throws IndexOutOfRangeException. Example: {"d","1","0","x","1"}
        /// gives WOSpvWor true, RESpvWor false, WORequester false and ShowRequester true.
        /// </summary>
        public FormOptionModel(string name, string[] opts) : this()
        {
            Name = name;
            Description = opts[0];
            WOSpvWor = ParseValue(opts[1]);
            RESpvWor = ParseValue(opts[2]);
            WORequester = ParseValue(opts[3]);
            ShowRequester = ParseValue(opts[4]);
        }   

        /// <summary>
        /// Uses the same index numbers as the constructor's array. Index 0 or any index outside 1
        /// to 4 returns false.
        /// </summary>
        public bool OptsValueByIndex(int index)
        {
            switch (index)
            {
                case 1: return WOSpvWor;
                case 2: return RESpvWor;
                case 3: return WORequester;
                case 4: return ShowRequester;
            }

            return false;
        }

        [System.Runtime.Serialization.DataMember(Name = "opts_name")]
        public string Name { get; private set; }

        [System.Runtime.Serialization.DataMember(Name = "opts_desc")]
        public string Description {get;private set;}

        [System.Runtime.Serialization.DataMember(Name = "opts_wospvwor")]
        public bool WOSpvWor {get;private set;}

        [System.Runtime.Serialization.DataMember(Name = "opts_respvwor")]
        public bool RESpvWor {get;private set;}

        [System.Runtime.Serialization.DataMember(Name = "opts_woreq")]
        public bool WORequester {get;private set;}

        [System.Runtime.Serialization.DataMember(Name = "opts_showreq")]
        public bool ShowRequester {get;private set;}

        /// <summary>
        /// A flag is true only when the text parses to the integer 1, so "1" and "01" are true
        /// while "2", "true" and null are false.
        /// </summary>
        bool ParseValue(string val) => int.TryParse(val, out var num) ? num == 1 : false;
    }

    /// <summary>
    /// The raw notes are a private data member, filled during deserialization and reached only
    /// through the decoded DisplayedNotes.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class WONotesModel
    {
        [System.Runtime.Serialization.DataMember(Name = "user_id")]
        public string UserID {get; set;}

        [System.Runtime.Serialization.DataMember(Name = "user_permission")]
        public string Permission {get; set;}

        [System.Runtime.Serialization.DataMember(Name = "user_fullname")]
        public string FullName {get; set;}

        [System.Runtime.Serialization.DataMember(Name = "notes")]
        string HtmlNotes {get;set;}

        string Notes => DecodeHtml(HtmlNotes);

        /// <summary>
        /// Prefixes the author's name and a colon when FullName is not empty. Otherwise it shows
        /// only the decoded notes.
        /// </summary>
        public string DisplayedNotes => FullName.IsEmpty() ? Notes : $"{FullName}: {Notes}";

        /// <summary>
        /// URL-decodes first, then decodes HTML entities, then strips tags with a non-greedy
        /// pattern. Example: "&amp;lt;b&amp;gt;Hi&amp;lt;/b&amp;gt;" becomes
        /// "&lt;b&gt;Hi&lt;/b&gt;" and then "Hi". URL decoding also turns "+" into a space. Because
        /// "." does not match a newline, a tag that spans lines stays in the text.
        /// </summary>
        string DecodeHtml(string input) => System.Text.RegularExpressions.Regex.Replace(System.Web.HttpUtility.HtmlDecode(System.Web.HttpUtility.UrlDecode(input.Coalesce(""))), "<.*?>", string.Empty);
    }

    [System.Runtime.Serialization.DataContract]
    public class WorkerModel
    {
        [System.Runtime.Serialization.DataMember(Name = "id")]
        public int ID {get;set;}
        /// <summary>
        /// Puts the last name first, then one space, then the first name, and leaves out the middle
        /// name. Example: Last "Lee" and First "Ana" give "Lee Ana".
        /// </summary>
        public string FullName => $"{LastName.Coalesce("")} {FirstName.Coalesce("")}";

        [System.Runtime.Serialization.DataMember(Name = "wrk_first_name")]
        public string FirstName {get;set;}

        [System.Runtime.Serialization.DataMember(Name = "wrk_middle_name")]
        public string MiddleName {get;set;}

        [System.Runtime.Serialization.DataMember(Name = "wrk_last_name")]
        public string LastName {get;set;}

        [System.Runtime.Serialization.DataMember(Name = "work_type_id")]
        public int? WorkTypeID {get;set;}

        [System.Runtime.Serialization.DataMember(Name = "work_type_name")]
        public string WorkType {get;set;}

        [System.Runtime.Serialization.DataMember(Name = "work_type_hourly_rate")]
        public double WorkTypeHourlyRate {get;set;}
    }

    /// <summary>
    /// Adds completion, repeat-repair and booking flags for posting a work order. NotesUpdated and
    /// ImgPathUpdated carry no DataMember, so data-contract serialization leaves them out.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class PostWorkOrder : WorkOrder
    {
        [System.Runtime.Serialization.DataMember(Name = "is_workorder_completed")]
        public bool IsWorkOrderCompleted {get;set;}

        [System.Runtime.Serialization.DataMember(Name = "repeat_repair")]
        public bool IsRepeatRepair {get;set;}

        [System.Runtime.Serialization.DataMember(Name = "book_this_location")]
        public bool BookThisLocation { get; set; }

        public bool NotesUpdated { get; set; }
        public bool ImgPathUpdated {get;set;}
    }

    /// <summary>
    /// The central work order aggregate. Raw fields are deserialized by name, and the status and
    /// recurrence views are computed from them.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
	public class WorkOrder
    {
        public ItemType ItemType {get;set;}
        public bool IsEdited {get;set;}
        
        /// <summary>
        /// Creates each get-only collection, so callers can add items without creating the lists
        /// first.
        /// </summary>
        public WorkOrder()
        {
            IsEdited = false;

            if (Workers == null)
                Workers = new BindList<WorkerDetailModel>();

            if (Materials == null)
                Materials = new BindList<MaterialModel>();
            
            if (Inventory == null)
                Inventory = new BindList<InventoryModel>();

            if (ApprovalRoutes == null)
                ApprovalRoutes = new BindList<ApprovalRoute>();

            if (IrregularDates == null)
                IrregularDates = new BindList<string>();

            if (NotificationIds == null)
                NotificationIds = new BindList<string>();

            if (SupplyAndParts == null)
                SupplyAndParts = new BindList<SupplyPartModel>();
        }

        [System.Runtime.Serialization.DataMember(Name = "json_wo")]
        public string JSON {get;set;}

		[System.Runtime.Serialization.DataMember(Name = "workorder_id")]
		public string ID { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "workorder_status_updated_on")]
        public DateTime CreatedDate {get;set;}

        [System.Runtime.Serialization.DataMember(Name = "scheduled_maintenance_created_on")]
        public DateTime EQCreatedOn {get;set;}

        [System.Runtime.Serialization.DataMember(Name = "work_order_format")]
        public string OrderCode {get;set;}

        [System.Runtime.Serialization.DataMember(Name = "workorder_calendar_date")]
        public DateTime WorkOrderDate { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "workorder_description")]
        public string Description {get;set;}

        [System.Runtime.Serialization.DataMember(Name = "is_building_has_inventory")]
        public bool IsBuildingHasInventory {get;set;}

        /// <summary>
        /// OldNotes has a private setter, so code outside deserialization assigns it through this
        /// method.
        /// </summary>
        public void SetOldNotes(string notes) => OldNotes = notes;

        [System.Runtime.Serialization.DataMember(Name = "workorder_notes")]
        public string OldNotes {get;private set;}

        public string PostNotes {get;set;}

        [System.Runtime.Serialization.DataMember(Name = "workorder_notes_html")]
        BindList<WONotesModel> NewNotes {get;set;}

        /// <summary>
        /// Never returns null. When no notes were set it returns a new empty list, and that list is
        /// not stored.
        /// </summary>
        public BindList<WONotesModel> HtmlNotes => NewNotes ?? new BindList<WONotesModel>();
        
        /// <summary>
        /// Stores an empty list in place of null, so HtmlNotes later returns the stored list.
        /// </summary>
        public void SetHtmlNotes(BindList<WONotesModel> notes) => NewNotes = notes ?? new BindList<WONotesModel>();

        string _woStatus;
		[System.Runtime.Serialization.DataMember(Name = "workorder_status")]
		public string OrderStatus
		{
			get => _woStatus; 
			// The setter is private, so the value comes from deserialization. Setting it maps the
			// code to Status, which in turn recomputes TextStatus and ColorStatus.
			private set
            {
                _woStatus = value;

                // The codes are powers of two. Example: "16" maps to Completed. Null, empty or
                // unknown codes fall back to New.
                Status = (_woStatus.Coalesce("").ToLower()) switch
                {
                    "1" => WOStatus.WOStatusNew,
                    "2" => WOStatus.WOStatusApproved,
                    "4" => WOStatus.WOStatusAssigned,
                    "8" => WOStatus.WOStatusInProgress,
                    "16" => WOStatus.WOStatusCompleted,
                    "32" => WOStatus.WOStatusCancelled,
                    "64" => WOStatus.WOStatusRejected,
                    "128" => WOStatus.WOStatusFollowUpNeeded,
                    "256" => WOStatus.WOStatusOnHold,
                    _ => WOStatus.WOStatusNew
                };

            }   
		}

        public StaffModel Requester { get; set; }
        public BindList<WorkerDetailModel> Workers { get; }
		public BindList<MaterialModel> Materials { get; }
        public BindList<InventoryModel> Inventory { get; }
        public BindList<SupplyPartModel> SupplyAndParts { get; }
        public bool SupplyPartUpdated { get; set; }
        public PermitModel FSPermit { get; set; }

        /// <summary>
        /// True for equipment orders until they are completed, and always true for regular
        /// recurring orders. Irregular recurrences are never ongoing.
        /// </summary>
        public bool OnGoing => (RecurringType == Constants.MODE_EQUIPMENT && Status != WOStatus.WOStatusCompleted) || RecurringType == Constants.MODE_RECURRING_REGULAR;
        public bool IsRecurring => RecurringType == Constants.MODE_RECURRING_REGULAR || RecurringType == Constants.MODE_RECURRING_IRREGULAR || RecurringType == Constants.MODE_RECURRING_IRREGULAR_YEARLY;
        public bool IsRegularRecurrence => RecurringType == Constants.MODE_RECURRING_REGULAR;
        public bool IsEquipment => RecurringType == Constants.MODE_EQUIPMENT;

        public PriorityModel Priority { get; set; }
        public CategoryRequesterModel CategoryRequester { get; set; }

        public BindList<ApprovalRoute> ApprovalRoutes {get;}

        /// <summary>
        /// Returns the active route with the lowest Sequence, or null when no route is active.
        /// </summary>
        public ApprovalRoute NextApproval
        {
            get
            {
                if (ApprovalRoutes != null)
                {                
                    foreach(var item in ApprovalRoutes.OrderBy(arg => arg.Sequence))
                    {
                        if (item.IsActive)
                            return item;                    
                    }
                }

                return null;
            }
        }
        public CompletionModel Completion {get;set;}
        public BuildingModel Building { get; set; }
        public LocationModel Location { get; set; }

        public bool WOFileDeleted {get;set;}
        public WOFileModel WOFile {get;set;}
        public string TmpFilePath {get;set;}

        WOStatus _status;

        /// <summary>
        /// Always set Status rather than the display fields: each assignment recomputes the
        /// upper-cased status text and the hex colour from the enum.
        /// </summary>
        public WOStatus Status
        {
            get => _status;
            set
            {
                _status = value;
                TextStatus = WOEnumUtils.GetString(_status, true).ToUpper();
                ColorStatus = global::WorkOrder.AppUtils.WoColor(_status).ToHex();
            }
        }

        [System.Runtime.Serialization.DataMember(Name = "scheduled_maintenance_is_scheduled")]
		public string ScheduleMaintenance {get;set;}
        /// <summary>
        /// Parses ScheduleMaintenance with ParseInt, passing 0, and is read again on every access.
        /// OnGoing, IsRecurring, IsRegularRecurrence and IsEquipment all compare this value against
        /// Constants modes.
        /// </summary>
        public int RecurringType => ScheduleMaintenance.ParseInt(0);

		/// <summary>
		/// Equipment is checked before recurrence, and anything else gets "W". Example: a regular
		/// recurring order with ID "42" yields "R42".
		/// </summary>
		public string TypeID {
			get { 
				var label = "W"; 
				if(IsEquipment) label = "E";
				else if(IsRecurring) label = "R";
				return label + ID;
			}
		}

        public string ColorStatus {get;private set;}
        public string TextStatus { get; private set; }

        public string RepeatType { get; set; }
        public string RepeatEvery {get;set;}
        public string RepeatStartOn {get;set;}
        public string RepeatEndType {get;set;}
        public string RepeatAfter {get;set;}
        public string RepeatEndOn {get;set;}
        public string RepeatMonthlyOn {get;set;}
        public string RepeatWeeklyOn {get;set;}
        public BindList<string> IrregularDates {get;}
        public EquipmentModel Equipment {get;set;}

        /// <summary>
        /// Builds a new snapshot on each read. SendToIDs is a new List copied from NotificationIds
        /// at that moment, so later changes to the IDs do not show in an earlier snapshot.
        /// </summary>
        public NotificationModel Notifications => new NotificationModel
        {
            NotifyMe = IsEnableNotification,
            BeforeNextOccurrence = InventoryNotifDayBefore,
            AssignedNotifDays = AssignedNotifDays,
            SendToIDs = NotificationIds.ToList(),
            OtherRecipient = NotificationOther            
        };

        public bool IsEnableNotification { get; set; }
        public int InventoryNotifDayBefore { get; set; }
        public int AssignedNotifDays { get; set; }
        public string NotificationOther { get; set; }
        public BindList<string> NotificationIds {get;}
    }

    public class EquipmentModel
    {
        public string ID {get;set;}
        public string Name {get;set;}
        public string BuildingID {get;set;}
        public string LocationID {get;set;}
        public KeyValuePair<string,string> Category {get;set;}
    }

    public class WOEquipment
    {
        public List<KeyValuePair<string,string>> Categories {get;}
        public List<EquipmentModel> Equipments {get;}

        public WOEquipment(List<KeyValuePair<string,string>> categories, List<EquipmentModel> equipments)
        {
            // Copies both input lists so that later additions or removals by the caller do not
            // reach this object. The items themselves are shared, and a null argument throws
            // ArgumentNullException.
            Categories = new List<KeyValuePair<string, string>>(categories);
            Equipments = new List<EquipmentModel>(equipments);
        }
    }

	[System.Runtime.Serialization.DataContract]
	public class WoSearchModel
	{
        public WORole Role {get;set;}

        [System.Runtime.Serialization.DataMember(Name = "selected")]
        public bool IsSelected {get; set;}

        [System.Runtime.Serialization.DataMember(Name = "SearchType")]
        public WOSearchType SearchType { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "IsResetToDefaultView")]
        public bool IsResetToDefaultView { get; set; }

        /// <summary>
        /// The Name_ properties return property names through nameof, so key strings follow a
        /// rename of the property.
        /// </summary>
        public static string Name_IsResetToDefaultView { get => nameof(IsResetToDefaultView); }

        [System.Runtime.Serialization.DataMember(Name = "UseCurrentFilter")]
		public bool UseCurrentFilter {get; set;}
		public static string Name_UseCurrentFilter { get => nameof(UseCurrentFilter); }

		[System.Runtime.Serialization.DataMember(Name = "SearchFilterParam")]
		public SearchFilterParam SearchFilterParam { get; set; }
		public static string Name_SearchFilterParam { get => nameof(SearchFilterParam); }

		/// <summary>
		/// Takes the saved query from the advanced action first, then from the filter parameters,
		/// then from the keyword search. The result is null when none of them has one.
		/// </summary>
		public SearchSavedQuery SearchSavedQuery => (SearchAdvancedAction?.SavedQuery ?? SearchFilterParam?.SavedQuery) ?? SearchKeyword?.SavedQuery;

		[System.Runtime.Serialization.DataMember(Name = "SearchKeyword")]
		public SearchKeyword SearchKeyword {get; set;}
		public static string Name_SearchKeyword { get => nameof(SearchKeyword); }

		[System.Runtime.Serialization.DataMember(Name = "SearchAdvancedAction")]
		public SearchAdvancedAction SearchAdvancedAction { get; set; }
		public static string Name_SearchAdvancedAction { get => nameof(SearchAdvancedAction); }
    }

	public class SearchFilterParam
	{
        public ApproverModel Approver {get;set;}
		public string ApproverID => Approver?.ID;

        public StaffModel Worker {get;set;}
		public string WorkerID => Worker?.ID;

		public BindList<WOStatus> Status {get;set;}
        public SelectionModel DateRange {get;set;}
		public string DateRangeID => DateRange?.ID;
        /// <summary>
        /// Only a positive query ID becomes text. Example: QueryID 7 gives "7", while 0, a negative
        /// ID or a missing SavedQuery gives null.
        /// </summary>
        public string QueryID => (SavedQuery?.QueryID ?? -1) > 0 ? $"{SavedQuery?.QueryID}" : null;
        public SearchSavedQuery SavedQuery {get;set;}
        public bool IsDefault {get;set;}
        /// <summary>
        /// True only when SortBy's ID is exactly "1". A null SortBy or any other ID means
        /// descending.
        /// </summary>
        public bool SortAscending => SortBy?.ID == "1";
        public SelectionModel SortBy {get;set;}

        public SearchFilterParam()
        {
            // Creates the status list, so a fresh filter starts with no statuses selected instead
            // of null.
            Status = new BindList<WOStatus>();
        }
    }

	[System.Runtime.Serialization.DataContract]
	public class SearchSavedQuery
	{
        [System.Runtime.Serialization.DataMember(Name = "q_id")]
        public int QueryID { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "q_name")]
        public string QueryName { get; set; }
    }

	public class SearchKeyword
	{
        public string Keyword {get;set;}
        public bool IsDefault {get;set;}
        public bool SearchWithinSelected {get;set;}
        public SearchSavedQuery SavedQuery {get;set;}
        public SearchAdvancedAction SearchAdvance {get;set;}
        public SearchFilterParam FilterParam {get;set;}
        public WOSearchType SearchType {get;set;}
    }

    public enum ItemType {
        WO,
        Reload,
        End,
        Empty
    }

    public enum WOActionEnum {
        Delete,
        Nothing,
        Reject,
        Approve,
        Assign,
        Update,
        Activate
    }

    public enum WOType {
        Reguler,
        Recurring,
        Equipment,
        None
    }
}
