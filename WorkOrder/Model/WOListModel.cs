/*
 * Groups list rows under a heading. WOListModel is a BindList of WOListItem rows that carries a
 * Grouping title. Each row fixes its text at construction and works out once whether detail, icon
 * and notes are present, so bindings can read booleans instead of testing strings.
 */
using jalneRo;

namespace WorkOrder.Model
{
    public class WOListModel : BindList<WOListItem>
    {
        public string Grouping { get; }

        public WOListModel(string title, BindList<WOListItem> items) : base(items)
        {
            Grouping = title;
        }
    }

    public class WOListItem
    {
        public string Title { get; }

        public string Detail { get; }

        public string Icon { get; }

        public string Notes { get; }

        public int Sequence { get; set; }

        public string IconColor { get; set; } = "#000000";

        public WOListItem(string title, string detail = null, string icon = null, string notes = null)
        {
            Title = title;
            Detail = detail;
            Icon = icon;
            Notes = notes;

            // Detail, Icon and Notes are get-only, so these flags, computed once here, always
            // match them.
            HasDetail = !detail.IsEmpty();
            ShowIcon = !icon.IsEmpty();
            HasNotes = notes.IsNotEmpty();
        }

        public bool HasNotes { get; }

        public bool HasDetail { get; }

        public bool ShowIcon { get; }
    }
}
