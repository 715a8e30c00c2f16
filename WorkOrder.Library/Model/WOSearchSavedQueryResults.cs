/*
 * Saved search query as returned by the server, with every serialized field kept as raw text. It
 * also has unserialized slots for decoded values: selected statuses, view-by choice, approver,
 * worker and sort direction. The default flag is held twice, as the serialized Default string and
 * the IsDefault boolean. Each setter updates the other. ViewedBy pairs a view-by selection with
 * its range model.
 */
using System.Runtime.Serialization;
using jalneRo;
using jalneRo.Model;

namespace WorkOrder.Model {
    [DataContract]
    public class WOSearchSavedQueryResults {
        [DataMember(Name = "squery_id")]
        public string QueryID { get; set; }

        [DataMember(Name = "squery_name")]
        public string QueryName { get; set; }

        [DataMember(Name = "squery_user_id")]
        public string UserID { get; set; }

        [DataMember(Name = "squery_workorder_id")]
        public string WO_ID { get; set; }

        [DataMember(Name = "squery_workorder_id_from")]
        public string WO_ID_From { get; set; }

        [DataMember(Name = "squery_workorder_id_to")]
        public string WO_ID_TO { get; set; }

        [DataMember(Name = "squery_status")]
        public string Status { get; set; }

        /// <summary>
        /// Not serialized; created empty here with no setter, so the list instance never changes.
        /// </summary>
        public BindList<WOStatus> SelectedStatus { get; }
        public WOSearchSavedQueryResults() {
            SelectedStatus = new BindList<WOStatus>();
        }

        [DataMember(Name = "squery_view_by")]
        public string ViewBy { get; set; }
        public ViewedBy Viewed { get; set; }

        [DataMember(Name = "squery_daterange_id")]
        public string DateRangeID { get; set; }

        [DataMember(Name = "squery_daterange_start")]
        public string DateRangeStart { get; set; }

        [DataMember(Name = "squery_daterange_end")]
        public string DateRangeEnd { get; set; }

        [DataMember(Name = "squery_show_fields")]
        public string ShowFields { get; set; }

        [DataMember(Name = "squery_building_id")]
        public string BuildingID { get; set; }

        [DataMember(Name = "squery_location_id")]
        public string LocationID { get; set; }

        [DataMember(Name = "squery_requested_by_id")]
        public string RequestedBy { get; set; }

        [DataMember(Name = "squery_assigned_to_id")]
        public string AssignedTo { get; set; }
        /// <summary>
        /// Approver and Worker carry no DataMember attribute; the attribute below belongs to
        /// CategoryRequest.
        /// </summary>
        public ApproverModel Approver { get; set; }
        public StaffModel Worker { get; set; }
        [DataMember(Name = "squery_category_request_id")]
        public string CategoryRequest { get; set; }

        [DataMember(Name = "squery_sort_by")]
        public string SortBy { get; set; }

        [DataMember(Name = "squery_sort_type")]
        public string SortType { get; set; }

        private string _default;
        private bool _isDefault;
        /// <summary>
        /// Raised by IsDefault just before it writes Default, so the Default setter does not
        /// re-parse the text it was handed.
        /// </summary>
        private bool _fromSetDef;


        [DataMember(Name = "squery_is_make_default")]
        public string Default {
            get => _default;
            set {
                _default = value;
                // Reached only on the write made by IsDefault. Clearing the flag at once means a
                // later direct assignment of Default is parsed again.
                if (_fromSetDef) {
                    _fromSetDef = false;
                    return;
                }
                // Server text becomes the boolean through ParseBoolean, with false as the fallback
                // argument.
                _isDefault = _default.ParseBoolean(false);
            }
        }

        /// <summary>
        /// Not serialized; the sort direction travels in SortType as text.
        /// </summary>
        public bool SortByAscending { get; set; }
        public bool IsDefault {
            get => _isDefault;
            set {
                _isDefault = value;
                _fromSetDef = true;
                // Trace for IsDefault = true: stores true and raises the flag, then Default = "1"
                // stores the text, sees the flag, clears it and returns without parsing.
                Default = _isDefault ? "1" : "0";
            }
        }
    }

    public class ViewedBy {
        public SelectionModel By { get; set; }
        public WOViewByModel Model { get; set; }
    }
}
