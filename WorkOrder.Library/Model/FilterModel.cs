/*
 * One filter entry with a type number, title and value. Passing false to the constructor hides the
 * value and leaves it null.
 */
namespace WorkOrder.Model
{
    public class FilterModel
    {
        public int Type { get; set; }
        public string? Title { get; set; }
        public string? Value { get; set; }
        public bool ShowValue { get; set; } = true;
        public FilterModel(bool showValue = true)
        {
            ShowValue = showValue;
            if (!showValue)
                Value = null;
        }
    }
}
