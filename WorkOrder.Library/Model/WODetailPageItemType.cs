/*
 * Kinds of items on a work-order detail page, numbered upward from Default = 0 to Popup = 18.
 */
namespace WorkOrder.Model {
    public enum WODetailPageItemType {
        Default = 0,
        Option,
        Text,
        Status,
        Requester,
        ID,
        Input,
        Notif,
        Info,
        Permit,
        Button,
        File,
        Completion,
        CostHead,
        CostItem,
        CostTotal,
        CompletionRecurring,
        HtmlNotes,
        Popup
    }
}
