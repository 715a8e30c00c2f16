/*
 * Maps work order actions to their display titles.
 */
using WorkOrder.Model;

namespace WorkOrder
{
    public static class WOActionExtension
    {
        /// <summary>
        /// An action without an arm gets null, so callers must handle a missing title.
        /// </summary>
        public static string GetActionTitle(this WOActionEnum action) => action switch
        {
            WOActionEnum.Activate => "Activate",
            WOActionEnum.Approve => "Approve",
            WOActionEnum.Assign => "Assign",
            WOActionEnum.Delete => "Delete",
            WOActionEnum.Reject => "Reject",
            WOActionEnum.Update => "Update",
            _ => null
        };
    }
}
