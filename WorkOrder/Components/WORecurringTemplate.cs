/*
 * Picks a row template for recurring-schedule items from the model's numeric item type.
 */
using Xamarin.Forms;
using WorkOrder.Model;

namespace WorkOrder.Components
{
    /// <summary>
    /// Each template property is set from outside. Any one left unset makes the selector return
    /// null for its case.
    /// </summary>
    public class WORecurringTemplate : DataTemplateSelector
    {
        public DataTemplate RepeatTemplate { get; set; }
        public DataTemplate DateTemplate { get; set; }
        public DataTemplate SegmentedTemplate { get; set; }
        public DataTemplate EveryTemplate { get; set; }
        public DataTemplate DayOfTemplate { get; set; }
        public DataTemplate RepeatOnTemplate { get; set; }
        public DataTemplate EndAfterTemplate { get; set; }
        public DataTemplate RepeatOnLabelTemplate { get; set; }
        public DataTemplate RepeatEveryQuarterlyTemplate { get; set; }
        public DataTemplate RepeatEverySemiAnnuallyTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Anything that is not a WoRecurringModel falls through to the final return and gets
            // RepeatTemplate.
            if (item is WoRecurringModel model)
                switch(model.ItemType)
                {
                    case 1:
                        return DateTemplate;
                    case 2:
                        return SegmentedTemplate;
                    case 3:
                        return EveryTemplate;
                    case 4:
                        return DayOfTemplate;
                    case 5:
                        return RepeatOnTemplate;
                    case 6:
                        return EndAfterTemplate;
                    // Codes 7 to 9 do not follow the order the properties are declared in. For
                    // example, 9 selects RepeatOnLabelTemplate, not
                    // RepeatEverySemiAnnuallyTemplate.
                    case 7:
                        return RepeatEveryQuarterlyTemplate;
                    case 8:
                        return RepeatEverySemiAnnuallyTemplate;
                    case 9:
                        return RepeatOnLabelTemplate;
                    // Covers 0, negative values and anything above 9, so a model with ItemType 0
                    // shows RepeatTemplate.
                    default:
                        return RepeatTemplate;
                }
            return RepeatTemplate;
        }
    }
}
