/*
 * Helpers for the work order enums. They build bindable lists of statuses and view types, convert
 * enum values to integer codes and back, join codes into separated strings, and give display
 * labels. Status and view-type codes go through GetCode before joining.
 */
using jalneRo;
using System.Collections.Generic;
using System.Linq;
using WorkOrder.Services;

namespace WorkOrder
{
    public static class WOEnumUtils
    {
        /// <summary>
        /// Builds the status list from every WOStatus value except WOStatusInProgress.
        /// WOStatusCount is therefore one less than the number of distinct statuses.
        /// </summary>
        public static BindList<WOStatus> WOStatusAsList()
        {
            var status = new BindList<WOStatus>();
            ListOfWOStatus().ForEach(obj =>
            {
                if (obj == WOStatus.WOStatusInProgress) return;
                status.Add(obj);
            });
            return status;
        }

        /// <summary>
        /// Enum.GetValues returns values sorted by their underlying numbers, so list order follows
        /// the codes.
        /// </summary>
        public static List<WOStatus> ListOfWOStatus()
                => ((WOStatus[])System.Enum.GetValues(typeof(WOStatus))).ToList();

        /// <summary>
        /// Rebuilds the whole list on each read.
        /// </summary>
        public static int WOStatusCount => WOStatusAsList().Count;

        /// <summary>
        /// Joins numeric codes, e.g. New and Assigned with "," give "1,4"; null source gives null.
        /// </summary>
        public static string Joined(this IEnumerable<WOStatus> source, string seperatedBy) => source?
            .Select(arg => $"{arg.GetCode()}")
            .Joined(seperatedBy);


        /// <summary>
        /// Enum.ToObject does not check that the code is defined. An unknown number gives a
        /// WOStatus with no named member, and GetString turns that into an empty string.
        /// </summary>
        public static WOStatus GetWOStatus(int code) => (WOStatus)System.Enum.ToObject(typeof(WOStatus), code);

        /// <summary>
        /// fromWO picks the shorter follow-up label. WOStatusInProgress and unknown values give an
        /// empty string.
        /// </summary>
        public static string GetString(this WOStatus value, bool fromWO = false) => value switch
        {
            WOStatus.WOStatusNew => "New",
            WOStatus.WOStatusApproved => "Approved",
            WOStatus.WOStatusAssigned => "Assigned",
            WOStatus.WOStatusCancelled => "Cancelled",
            WOStatus.WOStatusCompleted => "Completed",
            WOStatus.WOStatusRejected => "Rejected",
            WOStatus.WOStatusFollowUpNeeded => fromWO ? "Follow up" : "Follow up Needed",
            WOStatus.WOStatusOnHold => "On Hold",
            _ => ""
        };

        /// <summary>
        /// Unlike the status list, this keeps every declared view type, None included.
        /// </summary>
        public static BindList<WOViewType> WOViewingTypeAsList()
                    => new BindList<WOViewType>((WOViewType[])System.Enum.GetValues(typeof(WOViewType)));

        public static int WOViewingTypeCount => WOViewingTypeAsList().Count;

        /// <summary>
        /// Works like the status overload: numeric codes joined by the separator, or null when
        /// source is null.
        /// </summary>
        public static string Joined(this IEnumerable<WOViewType> source, string seperatedBy) => source?
            .Select(arg => $"{arg.GetCode()}")
            .Joined(seperatedBy);

        public static string GetString(this WOViewType value) => value switch
        {
            WOViewType.None => "None",
            WOViewType.IdRange => "ID# Range",
            WOViewType.StatusDateRange => "Status Date Range",
            WOViewType.OccurrenceDateRange => "Occurrence Date Range",
            _ => ""
        };

        /// <summary>
        /// Any method other than Post and PostMultipart is labeled GET, unknown values included.
        /// </summary>
        public static string GetString(this ServiceMethod method) => method switch
        {
            ServiceMethod.Post => "POST",
            ServiceMethod.PostMultipart => "POST-M",
            _ => "GET"
        };

        /// <summary>
        /// Each GetCode overload returns the enum's underlying integer, the same number GetWOStatus
        /// accepts back.
        /// </summary>
        public static int GetCode(this WOViewType value) => (int)value;

        public static int GetCode(this WOStatus value) => (int)value;

        public static int GetCode(this WORole value) => (int)value;

        public static int GetCode(this WOSearchType value) => (int)value;

        public static int GetCode(this WOType value) => (int)value;

        public static int GetCode(this WOSortType value) => (int)value;

        public static int GetCode(this WOApprovalAction value) => (int)value;

        public static int GetCode(this WOAddStep value) => (int)value;
    }
}
