using System;
using System.Globalization;
using System.Windows.Input;
using ReactiveUI.Fody.Helpers;
using jalneRo;
using jalneRo.Forms;
using jalneRo.Model;
using WorkOrder.Model;
using Xamarin.Forms;

namespace WorkOrder.ViewModel
{
    /// <summary>
    /// View-by page of the advanced search: a single work order ID or an ID range (type 2), or a
    /// preset ("contextual") or custom date range (types 3 and 4). Done hands the choice to
    /// OnResponse and then raises Callback, which closes the page.
    /// </summary>
    public class WOViewByVM : WOViewModel
    {
        const string DateFormat = "MM/dd/yyyy";

        public event Action Callback;
        public event Action<WOViewByModel> OnResponse;
        /// <summary>
        /// Asks the page for the current view-by choice, whose model fills the fields on load.
        /// </summary>
        public event Func<ViewedBy> GetSelected;

        int ViewType { get; set; }
        [Reactive] public bool ShowByID { get; set; }
        [Reactive] public bool ShowOther { get; set; }
        [Reactive] public string WoID { get; set; }
        [Reactive] public string WoIDFrom { get; set; }
        [Reactive] public string WoIDTo { get; set; }
        [Reactive] public bool UseContextRange { get; set; }
        [Reactive] public string ContextRange { get; set; }
        [Reactive] public DateTime DateFrom { get; set; } = DateTime.Today;
        [Reactive] public DateTime DateTo { get; set; } = DateTime.Today;
        SelectionModel ContextRangeObj { get; set; }
        /// <summary>
        /// Set once a preset is picked, so coming back from the preset list does not reload the
        /// fields over it.
        /// </summary>
        public bool ContextRangeChoosen { get; private set; }
        /// <summary>
        /// The contextual range row always opens a list.
        /// </summary>
        public bool IsData => true;

        public void SetViewType(int type)
        {
            ViewType = type;
            ShowByID = type == 2;
            ShowOther = type == 3 || type == 4;
            Title = type == 2 ? "#ID Range" : type == 3 ? "Occurrence Date Range" : type == 4 ? "Status Date Range" : "View by";
        }

        public ICommand LoadCommand => new Command(() =>
        {
            var model = GetSelected?.Invoke()?.Model;
            WoID = model?.WoID;
            WoIDFrom = model?.WoIDFrom;
            WoIDTo = model?.WoIDTo;
            UseContextRange = model?.UseContextRange ?? false;
            ContextRangeObj = model?.ContextRangeObj;
            ContextRange = ContextRangeObj?.Text;
            DateFrom = ParseDate(model?.ContextFrom);
            DateTo = ParseDate(model?.ContextTo);
        });

        static DateTime ParseDate(string date) =>
            DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : DateTime.Today;

        public ICommand ContextCommand => new Command(async () =>
        {
            var page = new SearchPage(false, false);
            page.SetData("Contextual Range", selected =>
            {
                if (selected == null)
                    return;
                ContextRangeChoosen = true;
                ContextRangeObj = selected;
                ContextRange = selected.Text;
                // A preset is sent as the dates it stands for, counted from today.
                var today = DateTime.Today;
                var week = today.AddDays(-(int)today.DayOfWeek);
                var month = new DateTime(today.Year, today.Month, 1);
                (DateFrom, DateTo) = selected.ID switch
                {
                    "1" => (week, week.AddDays(6)),
                    "2" => (week.AddDays(7), week.AddDays(13)),
                    "3" => (week.AddDays(-7), week.AddDays(-1)),
                    "4" => (month, month.AddMonths(1).AddDays(-1)),
                    "5" => (month.AddMonths(1), month.AddMonths(2).AddDays(-1)),
                    "6" => (month.AddMonths(-1), month.AddDays(-1)),
                    "7" => (month.AddMonths(-2), month.AddDays(-1)),
                    _ => (month.AddMonths(-3), month.AddDays(-1))
                };
            }, reload => new BindList<SelectionModel>
            {
                new SelectionModel {ID = "1", Text = "This week", IsSelected = ContextRangeObj?.ID == "1"},
                new SelectionModel {ID = "2", Text = "Next week", IsSelected = ContextRangeObj?.ID == "2"},
                new SelectionModel {ID = "3", Text = "Last week", IsSelected = ContextRangeObj?.ID == "3"},
                new SelectionModel {ID = "4", Text = "This month", IsSelected = ContextRangeObj?.ID == "4"},
                new SelectionModel {ID = "5", Text = "Next month", IsSelected = ContextRangeObj?.ID == "5"},
                new SelectionModel {ID = "6", Text = "Last month", IsSelected = ContextRangeObj?.ID == "6"},
                new SelectionModel {ID = "7", Text = "Last 2 month", IsSelected = ContextRangeObj?.ID == "7"},
                new SelectionModel {ID = "8", Text = "Last 3 month", IsSelected = ContextRangeObj?.ID == "8"}
            });
            await PageService.PushAsync(page);
        });

        /// <summary>
        /// An ID range is sent only while UseContextRange is on (the page turns it on when a range
        /// bound is typed and off for a single ID); a date range is always sent.
        /// </summary>
        public ICommand DoneCommand => new Command(() =>
        {
            OnResponse?.Invoke(new WOViewByModel
            {
                ID = $"{ViewType}",
                WoID = ShowByID ? WoID : null,
                WoIDFrom = ShowByID ? WoIDFrom : null,
                WoIDTo = ShowByID ? WoIDTo : null,
                UseContextRange = ShowOther || UseContextRange,
                ContextRange = ShowOther ? ContextRangeObj?.ID : null,
                ContextRangeObj = ShowOther ? ContextRangeObj : null,
                ContextFrom = ShowOther ? DateFrom.ToString(DateFormat, CultureInfo.InvariantCulture) : null,
                ContextTo = ShowOther ? DateTo.ToString(DateFormat, CultureInfo.InvariantCulture) : null
            });
            Callback?.Invoke();
        });
    }
}
