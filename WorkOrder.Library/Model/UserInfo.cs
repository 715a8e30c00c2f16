using System.Runtime.Serialization;

namespace WorkOrder.Model
{
    /// <summary>
    /// The signed-in user as /getuserinformation sends it; kept in the session as "user_info".
    /// </summary>
    [DataContract]
    public class UserInfo
    {
        [DataMember(Name = "id")]
        public int ID { get; set; }
        [DataMember(Name = "user_id")]
        public string UserID { get; set; }
        [DataMember(Name = "first_name")]
        public string FirstName { get; set; }
        [DataMember(Name = "last_name")]
        public string LastName { get; set; }
        [DataMember(Name = "role")]
        public string Role { get; set; }
        [DataMember(Name = "user_type")]
        public WORole UserType { get; set; }
        [DataMember(Name = "worker_id")]
        public string WorkerID { get; set; }
        [DataMember(Name = "admin_id")]
        public string AdminID { get; set; }
        [DataMember(Name = "requester_id")]
        public string RequesterID { get; set; }
        [DataMember(Name = "date_range")]
        public UserDateRange DateRange { get; set; }
        [DataMember(Name = "default_query")]
        public DefaultProfile DefaultQuery { get; set; }
        [DataMember(Name = "allow_create_wo")]
        public bool AllowCreateWO { get; set; }
        [DataMember(Name = "allow_create_recurring_wo")]
        public bool AllowCreateRecurringWO { get; set; }
        [DataMember(Name = "allow_create_equipment_wo")]
        public bool AllowCreateEquipmentWO { get; set; }
        [DataMember(Name = "allow_worker_input_hours_wo")]
        public bool AllowWorkerInputHoursWO { get; set; }
        [DataMember(Name = "allow_add_hour_expense_wo")]
        public bool AllowAddHourExpenseWO { get; set; }
        [DataMember(Name = "allow_add_workers_wo")]
        public bool AllowAddWorkersWO { get; set; }

        /// <summary>
        /// The reply as it came, set by the client.
        /// </summary>
        public string JSON { get; set; }

        /// <summary>
        /// A worker or supervisor edits his own row; a supervisor allowed to add workers edits every row.
        /// </summary>
        public bool AllowEditWorker(string workerID, WorkOrder wo) =>
            wo != null && (workerID == WorkerID || (UserType == WORole.WORoleSupervisor && AllowAddWorkersWO));

        /// <summary>
        /// Only admins edit the staff rows of other roles.
        /// </summary>
        public bool AllowEditStaff(WorkOrder wo) => wo != null && UserType == WORole.WORoleAdmin;

        /// <summary>
        /// The two buttons of the detail page for this order and status: admins and supervisors approve or
        /// reject new orders, assign approved ones, update open ones and activate rejected or cancelled ones
        /// (only admins delete); workers update open orders; requesters delete their new orders.
        /// </summary>
        public (WOActionEnum NegativeAction, WOActionEnum PositiveAction) ApprovalPermission(WorkOrder wo)
        {
            var open = wo.Status == WOStatus.WOStatusAssigned || wo.Status == WOStatus.WOStatusInProgress
                || wo.Status == WOStatus.WOStatusFollowUpNeeded || wo.Status == WOStatus.WOStatusOnHold;
            switch (UserType)
            {
                case WORole.WORoleAdmin:
                case WORole.WORoleSupervisor:
                    var negative = UserType == WORole.WORoleAdmin ? WOActionEnum.Delete : WOActionEnum.Nothing;
                    return wo.Status switch
                    {
                        WOStatus.WOStatusNew => (WOActionEnum.Reject, WOActionEnum.Approve),
                        WOStatus.WOStatusApproved => (negative, WOActionEnum.Assign),
                        WOStatus.WOStatusRejected or WOStatus.WOStatusCancelled => (negative, WOActionEnum.Activate),
                        _ => (negative, open ? WOActionEnum.Update : WOActionEnum.Nothing)
                    };
                case WORole.WORoleWorker:
                    return (WOActionEnum.Nothing, open ? WOActionEnum.Update : WOActionEnum.Nothing);
                default:
                    return (wo.Status == WOStatus.WOStatusNew ? WOActionEnum.Delete : WOActionEnum.Nothing, WOActionEnum.Nothing);
            }
        }
    }

    [DataContract]
    public class UserDateRange
    {
        [DataMember(Name = "is_default")]
        public bool IsDefault { get; set; }
        [DataMember(Name = "date_range_id")]
        public string DateRangeID { get; set; }
    }

    /// <summary>
    /// The saved query the user made his default view.
    /// </summary>
    [DataContract]
    public class DefaultProfile
    {
        [DataMember(Name = "query_id")]
        public string QueryID { get; set; }
        [DataMember(Name = "query_name")]
        public string QueryName { get; set; }
    }
}
