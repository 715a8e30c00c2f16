namespace WorkOrder.Model {
    /// <summary>
    /// Default is 0 and later values follow declaration order.
    /// </summary>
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
        Popup,
        // the names the detail selector and view-model use
        Header = ID, Combo = Option, DETAIL = Option, PermitChoose = Permit, PERMIT = Permit, FilePlan = File, NOTIFICATION = Notif,
        Time = Completion, TimeRecurring = CompletionRecurring, SpareCostHead = CostHead, SpareCostItem = CostItem, Information = Info, HtmlString = HtmlNotes
    }
}
