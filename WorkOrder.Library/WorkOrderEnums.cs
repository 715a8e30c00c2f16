/*
 * Enumerations shared across the work-order app: search types, view ranges, approval actions, sort
 * order, statuses, roles, work-order types, API call state, add-wizard steps, form options,
 * creation modes and edit row kinds. WOSearchType and WOStatus serialize with Json.NET as member
 * names rather than numbers.
 */
using System;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using jalneRo;

namespace WorkOrder {
    [JsonConverter(typeof(StringEnumConverter))]
    public enum WOSearchType {
        ByFilterParameter = 1,
        BySavedQuery = 2,
        BySearchKeyword = 3,
        ByAdvanceSearch = 4,
        /// <summary>
        /// Declared last but valued 0, so None is the default of this enum.
        /// </summary>
        None = 0,
    }

    public enum WOViewType {
        /// <summary>
        /// Numbering starts at 1, so default(WOViewType) is 0, which names no member.
        /// </summary>
        None = 1,
        IdRange = 2,
        StatusDateRange = 3,
        OccurrenceDateRange = 4
    }

    public enum WOApprovalAction {
        WOActionNothing, //default action
        WOActionDelete,
        WOActionApprove,
        WOActionReject,
        WOActionComplete,
        WOActionActivate,
        WOActionCancel,
        WOActionAssign,
        WOActionFollowUpNeeded,
        WOActionOnHold,
        WOActionUpdate
    }

    public enum WOSortType {
        /// <summary>
        /// Also starts at 1, leaving 0 unnamed.
        /// </summary>
        WOSortNewestToOldest = 1,
        WOSortOldestToNewsest = 2,
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum WOStatus {
        /// <summary>
        /// Values are powers of two, so statuses combine bitwise, e.g. WOStatusNew |
        /// WOStatusAssigned is 5; the enum has no Flags attribute.
        /// </summary>
        WOStatusNew = 1,
        WOStatusApproved = 2,
        WOStatusAssigned = 4,
        WOStatusInProgress = 8,
        WOStatusCompleted = 16,
        WOStatusCancelled = 32,
        WOStatusRejected = 64,
        WOStatusFollowUpNeeded = 128,
        WOStatusOnHold = 256,
    }

    /// <summary>
    /// Supplier, Contractor and Completed follow Vendor = 5 implicitly, giving 6, 7 and 8.
    /// </summary>
    public enum WORole {
        WORoleSupervisor = 1,
        WORoleRequester = 2,
        WORoleWorker = 3,
        WORoleAdmin = 4,
        // roles the server does not give (0: no user type in the user info)
        No_Role = 0, Vendor = 5, Supplier, Contractor, Completed
    }

    public enum WOType {
        WOTypeRegular = 0,
        WOTypeRecurring = 1,

        WOTypeEquipment = 2
    }

    public enum ApiState {
        Start,
        Result,
        Error
    }

    /// <summary>
    /// FinalStep follows AssignStep implicitly and so equals 3.
    /// </summary>
    public enum WOAddStep {
        StepOne = 1,
        AssignStep = 2,
        FinalStep
    }

    /// <summary>
    /// Numbered in declaration order from OptsBuilding = 0 to OptsNotes = 10.
    /// </summary>
    public enum FormOption {
        OptsBuilding = 0,
        OptsLocation,
        OptsCategoryOfRequest,
        OptsPriority,
        OptsDesiredStartDate,
        OptsDesiredCompletionDate,
        OptsCompleteASAP,
        OptsScheduleTime,
        OptsAssignStaff,
        OptsMaterials,
        OptsNotes,
    }

    public enum CreateWorkOrderMode {
        RegularWO = 0,
        RecurringWO
    }

    /// <summary>
    /// Numbered in declaration order from ID = 0 to Permit = 13.
    /// </summary>
    public enum EditWoItemType {
        ID = 0,
        Status,
        Notes,
        Data,
        Desc,
        Choose,
        Completion,
        CostHead,
        CostItem,
        MaterialCostItem,
        CostTotal,
        File,
        Action,
        Permit,
    }
}
