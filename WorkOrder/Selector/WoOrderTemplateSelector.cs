/*
 * Xamarin.Forms template selectors that choose the DataTemplate for each row of the work order
 * lists and forms. Each selector exposes settable template properties, filled in by the view that
 * uses it. Xamarin.Forms calls OnSelectTemplate for each bound item, and the override checks the
 * item's type and then a kind field, either an enum or a plain number, to return one of those
 * properties. Items of an unexpected type, and kinds without a case, fall back to a template that
 * each selector picks for itself.
 */
using System;
using WorkOrder.Model;
using Xamarin.Forms;

namespace WorkOrder.Selector
{
    /// <summary>
    /// Selector untuk menu work order
    /// </summary>
    public class WokOrderTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Used for ordinary work order data rows (ItemType.WO).
        /// </summary>
        public DataTemplate ValidTemplate { get; set; }

        public DataTemplate ReloadTemplate { get; set; }

        public DataTemplate EmptyTemplate { get; set; }

        public DataTemplate EndTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            DataTemplate template = null;

            // Outside a ListView the item is not inspected at all, and the empty template is used.
            if (container is ListView list)
            {
                // Only a Model.WorkOrder is switched on; its ItemType chooses among the data,
                // reload, end and empty rows.
                if (item is Model.WorkOrder wo)
                    switch (wo.ItemType)
                    {
                        // The Reload, WO and End rows let one list carry data rows plus
                        // reload and end-of-list marker rows.
                        case ItemType.Reload:
                            template = ReloadTemplate;
                            break;
                        case ItemType.WO:
                            template = ValidTemplate;
                            break;
                        case ItemType.End:
                            template = EndTemplate;
                            break;
                        // Any ItemType other than Reload, WO or End falls back to the
                        // empty-list row.
                        default:
                            //Setting the empty cell when I get no data in my list
                            template = EmptyTemplate;
                            break;
                    }
            }
            else
                template = EmptyTemplate;

            return template;
        }
    }

    /// <summary>
    /// Selector untuk menu option untuk search WO
    /// </summary>
    public class SearchWoSelector : DataTemplateSelector
    {
        public DataTemplate TemplateChoose { get; set; }
        public DataTemplate TemplateInput { get; set; }
        public DataTemplate TemplateText { get; set; }
        public DataTemplate TemplateRemove { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            DataTemplate template;

            // Any container other than a ListView, and any item that is not a SearchWoMenu, gets
            // the text template.
            if (!(container is ListView list))
                template = TemplateText;
            else
            {
                if (!(item is SearchWoMenu menu))
                    return TemplateText;

                // Type 1 selects choose, 2 input and 4 remove; type 3 has no case, so it shares
                // the text template with unknown types.
                switch (menu.Type)
                {
                    case 1:
                        template = TemplateChoose;
                        break;
                    case 2:
                        template = TemplateInput;
                        break;
                    case 4:
                        template = TemplateRemove;
                        break;
                    default:
                        template = TemplateText;
                        break;
                }
            }

            return template;
        }
    }

    public class EditWoSelector : DataTemplateSelector
    {
        public DataTemplate IDTemplate { get; set; }
        public DataTemplate ChooseTemplate { get; set; }
        public DataTemplate StatusTemplate { get; set; }

        /// <summary>
        /// Named like its type; serves EditWoItemType.Data rows.
        /// </summary>
        public DataTemplate DataTemplate { get; set; }

        public DataTemplate DescTemplate { get; set; }

        public DataTemplate CompletionTemplate { get; set; }
        public DataTemplate CostHeadTemplate { get; set; }
        public DataTemplate CostItemTemplate { get; set; }
        public DataTemplate MaterialCostItemTemplate { get; set; }
        public DataTemplate CostTotalTemplate { get; set; }
        public DataTemplate FileTemplate { get; set; }

        public DataTemplate NotesTemplate { get; set; }

        public DataTemplate ActionTemplate { get; set; }

        public DataTemplate EmptyTemplate { get; set; }
        public DataTemplate PermitTemplate { get; set; }

        /// <summary>
        /// Each listed EditWoItemType maps to the property of the same name; items that are not
        /// EditWoItem, and unlisted kinds, get EmptyTemplate.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (!(item is EditWoItem wo))
                return EmptyTemplate;

            switch (wo.ItemType)
            {
                case EditWoItemType.ID:
                    return IDTemplate;
                case EditWoItemType.Choose:
                    return ChooseTemplate;
                case EditWoItemType.Status:
                    return StatusTemplate;
                case EditWoItemType.Data:
                    return DataTemplate;
                case EditWoItemType.Desc:
                    return DescTemplate;
                case EditWoItemType.Completion:
                    return CompletionTemplate;
                case EditWoItemType.CostHead:
                    return CostHeadTemplate;
                case EditWoItemType.CostItem:
                    return CostItemTemplate;
                case EditWoItemType.MaterialCostItem:
                    return MaterialCostItemTemplate;
                case EditWoItemType.CostTotal:
                    return CostTotalTemplate;
                case EditWoItemType.File:
                    return FileTemplate;
                case EditWoItemType.Notes:
                    return NotesTemplate;
                case EditWoItemType.Action:
                    return ActionTemplate;
                case EditWoItemType.Permit:
                    return PermitTemplate;
                default:
                    return EmptyTemplate;
            }
        }
    }

    public class FilterTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }

        public DataTemplate InputTemplate { get; set; }

        public DataTemplate OptionTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (!(item is ViewingModel model))
                return DefaultTemplate;

            // IsInput is checked first, so a model flagged as both input and switch gets the input
            // template.
            if (model.IsInput) return InputTemplate;
            if (model.IsSwitch) return OptionTemplate;
            return DefaultTemplate;
        }
    }

    /// <summary>
    /// Template untuk detail staff di work order
    /// </summary>
    public class ItemStaffDetailSelector : DataTemplateSelector
    {
        /// <summary>
        /// Also returned for any item that is not an ItemStaffDetail and for any kind without a
        /// case.
        /// </summary>
        public DataTemplate ChooseTemplate { get; set; }

        public DataTemplate StaffTemplate { get; set; }
        public DataTemplate CostTemplate { get; set; }
        public DataTemplate RemoveTemplate { get; set; }
        public DataTemplate NotesTemplate { get; set; }
        public DataTemplate CostWorkerTemplate { get; set; }

        /// <summary>
        /// Cost rows split two ways: CostTemplate only when the item is an ItemStaffDetailCost with
        /// ShowCost true; any other cost row, including one not of that subclass, gets
        /// CostWorkerTemplate.
        /// </summary>
        private DataTemplate WorkerCost(object item)
        {
            if (item is ItemStaffDetailCost d && d.ShowCost)
                return CostTemplate;
            return CostWorkerTemplate;
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Items that are not ItemStaffDetail fall back to the choose template rather than to
            // an empty one.
            if (!(item is ItemStaffDetail wo))
                return ChooseTemplate;

            switch (wo.ItemType)
            {
                case ItemStaffDetailType.Notes:
                    return NotesTemplate;
                case ItemStaffDetailType.Staff:
                    return StaffTemplate;
                case ItemStaffDetailType.Cost:
                    return WorkerCost(item);
                case ItemStaffDetailType.Remove:
                    return RemoveTemplate;
                default:
                    return ChooseTemplate;
            }
        }
    }

    /// <summary>
    /// Selector untuk detail page
    /// </summary>
    public class WODetailPageSelector : DataTemplateSelector
    {
        /// <summary>
        /// Returned for items that are not DetailPageItem and for any kind without a case below.
        /// </summary>
        public DataTemplate DefaultTemplate { get; set; }

        public DataTemplate OptionTemplate { get; set; }

        public DataTemplate IDTemplate { get; set; }

        public DataTemplate StatusTemplate { get; set; }
        public DataTemplate PermitTemplate { get; set; }

        public DataTemplate InputTemplate { get; set; }

        public DataTemplate ButtonTemplate { get; set; }

        public DataTemplate FileTemplate { get; set; }

        public DataTemplate CompletionTemplate { get; set; }

        public DataTemplate NotifTemplate { get; set; }
        public DataTemplate CostHeadTemplate { get; set; }
        public DataTemplate CostItemTemplate { get; set; }
        public DataTemplate CostTotalTemplate { get; set; }

        public DataTemplate InfoTemplate { get; set; }

        /// <summary>
        /// Template for WODetailPageItemType.CompletionRecurring rows; unlike its neighbours, the
        /// name has no Template suffix.
        /// </summary>
        public DataTemplate CompletionRecurring { get; set; }

        public DataTemplate HtmlNotesTemplate { get; set; }
        public DataTemplate PopupTemplate { get; set; }

        /// <summary>
        /// One case for each listed WODetailPageItemType member, each returning the property with
        /// the same name.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (!(item is DetailPageItem page))
                return DefaultTemplate;

            switch (page.ItemType)
            {
                case WODetailPageItemType.ID:
                    return IDTemplate;
                case WODetailPageItemType.Option:
                    return OptionTemplate;
                case WODetailPageItemType.Status:
                    return StatusTemplate;
                case WODetailPageItemType.Permit:
                    return PermitTemplate;
                case WODetailPageItemType.Input:
                    return InputTemplate;
                case WODetailPageItemType.Button:
                    return ButtonTemplate;
                case WODetailPageItemType.File:
                    return FileTemplate;
                case WODetailPageItemType.Notif:
                    return NotifTemplate;
                case WODetailPageItemType.Completion:
                    return CompletionTemplate;
                case WODetailPageItemType.CostHead:
                    return CostHeadTemplate;
                case WODetailPageItemType.CostItem:
                    return CostItemTemplate;
                case WODetailPageItemType.CostTotal:
                    return CostTotalTemplate;
                case WODetailPageItemType.Info:
                    return InfoTemplate;
                case WODetailPageItemType.CompletionRecurring:
                    return CompletionRecurring;
                case WODetailPageItemType.HtmlNotes:
                    return HtmlNotesTemplate;
                case WODetailPageItemType.Popup:
                    return PopupTemplate;
                default:
                    return DefaultTemplate;
            }
        }
    }

    /// <summary>
    /// Despite its name this is a selector, not a template: it picks among the templates for
    /// completion fields.
    /// </summary>
    public class CompletionTemplate : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }

        public DataTemplate TimeTemplate { get; set; }

        public DataTemplate DateTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (!(item is CompletionItemModel model))
                return DefaultTemplate;

            // Only Date and Time have cases; every other kind leaves the switch and reaches the
            // default return below.
            switch (model.ItemType)
            {
                case CompletionItemType.Date:
                    return DateTemplate;
                case CompletionItemType.Time:
                    return TimeTemplate;
            }

            return DefaultTemplate;
        }
    }

    public class AddNotesSelector : DataTemplateSelector
    { 
        /// <summary>
        /// Used for items that are not AddWoNotes, and for ItemType 0 or any number other than 1
        /// and 2.
        /// </summary>
        public DataTemplate NotesTemplate { get; set; }

        public DataTemplate CostTemplate { get; set; }

        public DataTemplate AttachmentTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (!(item is AddWoNotes wo))
                return NotesTemplate;

            // ItemType 1 selects the cost row and 2 the attachment row.
            switch (wo.ItemType)
            {
                case 1:
                    return CostTemplate;
                case 2:
                    return AttachmentTemplate;
                default:
                    return NotesTemplate;
            }
        }
    }

    public class AddWOSelector : DataTemplateSelector
    {
        /// <summary>
        /// Used for AddWoItem kind 0.
        /// </summary>
        public DataTemplate OptionTemplate { get; set; }
        public DataTemplate InputTemplate { get; set; }
        public DataTemplate ButtonTemplate { get; set; }
        public DataTemplate RecurringTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Items that are not AddWoItem use the input template, as do kind 1 and any unknown
            // kind.
            if (!(item is AddWoItem model))
                return InputTemplate;

            switch (model.ItemType)
            {
                // Kind 0 selects option, 2 button and 3 recurring; kind 1 has no case and falls to
                // input with any other number.
                case 0: return OptionTemplate;
                case 2: return ButtonTemplate;
                case 3: return RecurringTemplate;
                default: return InputTemplate;
            }
        }
    }
}
