/*
 * Kinds of completion item: plain, date or time.
 */
namespace WorkOrder.Model
{
    public enum CompletionItemType
    { Default, Date, Time }
}
