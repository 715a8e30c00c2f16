/*
 * Notification recipients and timing. AssignedDay is true only for a positive day count, so 0 or
 * -1 read as false.
 */
using System.Collections.Generic;
namespace WorkOrder.Model
{
    public class NotificationModel
    {
        public List<string>? SendToIDs { get; set; }
        public string? OtherRecipient { get; set; }
        public int AssignedNotifDays { get; set; }
        public bool AssignedDay => AssignedNotifDays > 0;
        public bool NotifyMe { get; set; }
        public int BeforeNextOccurrence { get; set; }
    }
}
