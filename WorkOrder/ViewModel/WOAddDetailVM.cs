/*
 * Edits the desired work dates and requested time window of a work order's completion. SetData
 * copies a CompletionModel into the reactive properties and rebuilds CompletionItems as grouped
 * rows. Each row's change callback writes straight back into one of those properties. DoneCommand
 * then reads the properties, sets any date whose form field is hidden to its default, passes the
 * result to Callback subscribers and pops the page. SetData must run before the page is shown, or
 * the list stays empty.
 */
using System;
using System.Windows.Input;
using ReactiveUI.Fody.Helpers;
using jalneRo;
using WorkOrder.Model;
using Xamarin.Forms;

namespace WorkOrder.ViewModel
{
    public class WOAddDetailVM : WOViewModel
    {
        public BindList<CompletionGroupModel> CompletionItems { get; }

        public WOAddDetailVM()
        {
            CompletionItems = new BindList<CompletionGroupModel>();
            // Registers the list with Xamarin.Forms so it may be changed off the UI thread;
            // CollectionSync ignores the lock object passed here and simply runs each access.
            BindingBase.EnableCollectionSynchronization(CompletionItems, new object(), CollectionSync);
        }
            
        public void SetData(CompletionModel completion)
        {
            Title = "Completion";

            // A null completion gives both dates the current time and both times TimeSpan.Zero.
            StartDate = completion?.StartDate ?? DateTime.Now;
            FinishDate = completion?.EndDate ?? DateTime.Now;
            RequestedStartOn = completion?.RequestedStartOn ?? TimeSpan.Zero;
            RequestedCompleteBy = completion?.RequestedCompleteBy ?? TimeSpan.Zero;

            // Clearing first means a repeated SetData call does not duplicate the groups.
            CompletionItems.Clear();
            // Session form options decide which date rows appear; if both are hidden, the "Desired
            // Work Date" group is still added, but with no rows.
            var start = Session.OptsFieldShown(FormOption.OptsDesiredStartDate);
            var finish = Session.OptsFieldShown(FormOption.OptsDesiredCompletionDate);

            var dateList = new BindList<CompletionItemModel>();
            if (start)
            {
                dateList.Add(new DateCompletionModel
                {
                    Date = StartDate,
                    Title = "Start Date",
                    DateChanged = date =>
                    {
                        StartDate = date;
                    }
                });
            }

            if (finish)
            {
                dateList.Add(new DateCompletionModel
                {
                    Date = FinishDate,
                    Title = "End Date",
                    DateChanged = date =>
                    {
                        FinishDate = date;
                    }
                });
            }

            CompletionItems.Add(new CompletionGroupModel("Desired Work Date", dateList));

            // The two time rows are added whatever the form options say.
            var timeList = new BindList<CompletionItemModel>
            {
                new TimeCompletionModel
                {
                    Title = "Start On",
                    Time = RequestedStartOn,
                    TimeChanged = time =>
                    {
                        RequestedStartOn = time;
                    }
                },

                new TimeCompletionModel
                {
                    Title = "Complete By",
                    Time = RequestedCompleteBy,
                    TimeChanged = time =>
                    {
                        RequestedCompleteBy = time;
                    }
                }
            };

            CompletionItems.Add(new CompletionGroupModel("Requested Timeframe", timeList));

            // On iOS an extra untitled, empty group is appended after the others.
            if (Device.RuntimePlatform == Device.iOS)
                CompletionItems.Add(new CompletionGroupModel("", new BindList<CompletionItemModel>()));
        }

        public event Action<CompletionModel> Callback;

        public ICommand DoneCommand
        {
            get
            {
                // Each read of DoneCommand builds a new Command.
                return new Command(async () =>
                            {
                                var start = Session.OptsFieldShown(FormOption.OptsDesiredStartDate);
                                var finish = Session.OptsFieldShown(FormOption.OptsDesiredCompletionDate);

                                // Copying the event to a local before the null check means the
                                // invoked delegate cannot become null between the check and the
                                // call.
                                var cb = Callback;
                                if (cb != null)
                                {
                                    // A hidden date field is returned as default(DateTime), i.e.
                                    // DateTime.MinValue, not the value held in the property.
                                    var completion = new CompletionModel
                                    {
                                        StartDate = start ? StartDate : default(DateTime),
                                        EndDate = finish ? FinishDate : default(DateTime),
                                        RequestedStartOn = RequestedStartOn,
                                        RequestedCompleteBy = RequestedCompleteBy
                                    };

                                    cb(completion);
                                }

                                // The page is popped without animation, whether or not any
                                // subscriber was called.
                                await PageService.PopAsync(false);
                            });
            }
        }

        /// <summary>
        /// The ReactiveUI.Fody attribute adds change notification to these auto-properties, so
        /// updates from row callbacks reach bindings.
        /// </summary>
        [Reactive]
        public DateTime StartDate { get; set; }

        [Reactive]
        public DateTime FinishDate { get; set; }

        [Reactive]
        public TimeSpan RequestedStartOn { get; set; }

        [Reactive]
        public TimeSpan RequestedCompleteBy { get; set; }
    }
}
