/*
 * Advanced work-order search criteria as a data contract. Each chosen model is serialized whole:
 * building, location, requester, worker, category, view and sort choices, approver, view-by range
 * and saved query. A computed property beside each model reads its ID, or a fallback when the
 * model is null. Status has only a getter and is created empty in the constructor, so statuses are
 * added to that one list instance.
 */
using System.Linq;
using System.Runtime.Serialization;
using jalneRo;
using jalneRo.Model;

namespace WorkOrder.Model {
    [DataContract]
    public class SearchAdvancedAction {
        [DataMember(Name ="woStatus")]
        public BindList<WOStatus> Status { get; }
        /// <summary>
        /// Each status goes through WOEnumUtils.GetCode to text. The list is then passed through
        /// Joined with a comma, Prefix with "[" and Suffix with "]".
        /// </summary>
        public string ArrStatus => Status.Select(arg => $"{WOEnumUtils.GetCode(arg)}").ToList().Joined(",").Prefix("[").Suffix("]");

        [DataMember(Name = "building")]
        public BuildingModel Building { get; set; }
        public string BuildingID => Building?.ID;

        [DataMember(Name = "location")]
        public LocationModel Location { get; set; }
        public string LocationID => Location?.ID;

        [DataMember(Name = "requestedBy")]
        public RequesterModel RequestedBy { get; set; }
        public string RequestedID => RequestedBy?.ID;

        [DataMember(Name = "assignedTo")]
        public WorkerModel AssignedTo { get; set; }
        /// <summary>
        /// Yields -1 when AssignedTo is null, because the ID is an int.
        /// </summary>
        public int AssignedID => AssignedTo?.ID ?? -1;

        [DataMember(Name = "category")]
        public CategoryRequesterModel Category { get; set; }
        public string CategoryID => Category?.ID;

        [DataMember(Name ="viewBy")]
        public SelectionModel ViewBy { get; set; }
        /// <summary>
        /// Shifts the selection ID down by one: "3" gives "2" and "1" gives "0". A null model, null
        /// ID or non-numeric ID also gives "0".
        /// </summary>
        public string ViewByID => $"{(int.TryParse(ViewBy?.ID, out int v) ? v - 1 : 0)}";

        [DataMember(Name ="sortBy")]
        public SelectionModel SortBy { get; set; }
        public string SortByID => SortBy?.ID;

        [DataMember(Name ="sortType")]
        public SelectionModel SortType { get; set; }
        public string SortTypeID => SortType?.ID;

        [DataMember(Name ="isDefault")]
        public bool IsDefault { get; set; }

        [DataMember(Name = "approver")]
        public ApproverModel Approver { get; set; }
        public string ApproverID => Approver?.ID;


        [DataMember(Name = "viewByModel")]
        public WOViewByModel ViewByModel { get; set; }
        /// <summary>
        /// Falls back to false without a view-by model; the range values below fall back to null in
        /// the same case.
        /// </summary>
        public bool UseContextRange => ViewByModel?.UseContextRange ?? false;
        public string WorkOrderID => ViewByModel?.WoID;
        public string WorkOrderIDFrom => ViewByModel?.WoIDFrom;
        public string WorkOrderIDTo => ViewByModel?.WoIDTo;
        public string DateID => ViewByModel?.ContextRange;
        public string DateFrom => ViewByModel?.ContextFrom;
        public string DateTo => ViewByModel?.ContextTo;

        [DataMember(Name ="savedQuery")]
        public SearchSavedQuery SavedQuery { get; set; }
        /// <summary>
        /// Yields -1 when SavedQuery is null; QueryName yields null in that case.
        /// </summary>
        public int QueryID => SavedQuery?.QueryID ?? -1;
        public string QueryName => SavedQuery?.QueryName;

        public SearchAdvancedAction() {
            Status = new BindList<WOStatus>();
        }
    }
}
