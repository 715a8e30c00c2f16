using System;
using System.Windows.Input;
using jalneRo;
using Xamarin.Forms;

namespace WorkOrder.Model
{
    /// <summary>
    /// One group of rows on the work order detail page. The title is a key the view model looks
    /// groups up by; the group header shows it in the background colour, so it is not visible.
    /// </summary>
    public class DetailPageGroup : BindList<DetailPageItem>
    {
        public DetailPageGroup(string groupTitle, BindList<DetailPageItem> items) : base(items)
        {
            GroupTitle = groupTitle;
        }

        public string GroupTitle { get; }
    }

    /// <summary>
    /// One row on the work order detail page; WODetailPageSelector picks its template by ItemType.
    /// </summary>
    public class DetailPageItem : BaseModel
    {
        public DetailPageItem(WODetailPageItemType itemType = WODetailPageItemType.Default)
        {
            ItemType = itemType;
        }

        public WODetailPageItemType ItemType { get; }

        public string Title { get; set; }

        private string _text;
        /// <summary>
        /// Pickers hand their choice back through this, so a change is shown at once.
        /// </summary>
        public string Text
        {
            get => _text;
            set => SetValue(ref _text, value, nameof(Text));
        }

        /// <summary>
        /// Tapping the row does something only when this is true; the arrow shows the same.
        /// </summary>
        public bool Allow { get; set; }

        public Color CellColor { get; set; } = Color.White;

        public BindList<WONotesModel> HtmlNotes { get; set; }
    }

    /// <summary>
    /// A picker row: Callback opens the picker and gets an action that shows the chosen text.
    /// </summary>
    public class DetailPageItemOption : DetailPageItem
    {
        public DetailPageItemOption(WODetailPageItemType itemType) : base(itemType)
        {
        }

        public Action<Action<string>> Callback { get; set; }

        public void ItemAction() => Callback?.Invoke(text => Text = text);
    }

    /// <summary>
    /// A row that runs a command when tapped.
    /// </summary>
    public class DetailPageItemAction : DetailPageItem
    {
        public DetailPageItemAction(WODetailPageItemType itemType = WODetailPageItemType.Option) : base(itemType)
        {
        }

        public ICommand ItemCommand { get; set; }

        public virtual void ItemAction() => ItemCommand?.Execute(null);
    }

    public class DetailPageItemInfo : DetailPageItemAction
    {
        public DetailPageItemInfo(WODetailPageItemType itemType) : base(itemType)
        {
        }
    }

    /// <summary>
    /// A row bound to a value: tapping runs ItemCommand with it, deleting runs DeleteCommand with it.
    /// </summary>
    public class DeletableDetailPageItemAction : DetailPageItemAction
    {
        public DeletableDetailPageItemAction(WODetailPageItemType itemType) : base(itemType)
        {
        }

        public object Value { get; set; }

        public ICommand DeleteCommand { get; set; }

        public ICommand DownloadCommand { get; set; }

        public bool CanDeleteFile { get; set; }

        public override void ItemAction() => ItemCommand?.Execute(Value);
    }

    public class DetailPageItemButton : DetailPageItem
    {
        public DetailPageItemButton() : base(WODetailPageItemType.Button)
        {
        }

        public string NegativeTitle { get; set; }

        public string PositiveTitle { get; set; }

        public ICommand NegativeCommand { get; set; }

        public ICommand PositiveCommand { get; set; }

        public bool CanShowNegativeButton => !string.IsNullOrEmpty(NegativeTitle);

        public bool CanShowPositiveButton => !string.IsNullOrEmpty(PositiveTitle);

        public bool ShowSeparator => CanShowNegativeButton && CanShowPositiveButton;
    }

    /// <summary>
    /// Heading of a cost group (T is the kind of its rows); its add icon and a tap run ItemCommand.
    /// </summary>
    public class DetailPageCostHead<T> : DetailPageItemAction
    {
        public DetailPageCostHead() : base(WODetailPageItemType.CostHead)
        {
        }

        public bool ShowAmount { get; set; }
    }

    public class DetailPageCostItem<T> : DeletableDetailPageItemAction
    {
        public DetailPageCostItem() : base(WODetailPageItemType.CostItem)
        {
        }

        public bool ShowDelete { get; set; }
    }
}
