/*
 * Backs a page where a work order's recurrence is edited either as a regular rule (repeat type,
 * interval, weekdays or day-of, start and end) or as a set of hand-picked irregular dates on a
 * calendar. SetCurrentWO loads the work order's strings into private fields. UpdateItemBindings
 * then rebuilds two grouped template lists on the main thread, and their editors write changes
 * back into those same fields through callbacks. In irregular mode, month navigation fetches
 * blackout dates per month into a cache that IsBlackout consults for each day. SaveCommand checks
 * the fields, hands them to RegularCallback or IrregularCallback, and pops the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using Newtonsoft.Json;
using ReactiveUI.Fody.Helpers;
using jalneRo;
using jalneRo.Forms;
using jalneRo.Model;
using WorkOrder.Model;
using WorkOrder.Utils;
using Xamarin.Forms;
using XamForms.Controls;

namespace WorkOrder.ViewModel
{
    /// <summary>
    /// One instance serves both modes: RegularOccurring decides which state SaveCommand reads, and
    /// SelectedRecurringTypeIndex is the setter that switches it when the view's recurrence kind
    /// changes.
    /// </summary>
    public class WORecurringPageVM:WOViewModel
    {
        public WORecurringPageVM()
        {
            Title = "Recurrence";

            #region Init Irregular View
            IrregularSelected = new Dictionary<string, DateTime>();
            SpecialDates = new BindList<SpecialDate>();
            // Registers a lock object and the CollectionSync callback with Xamarin.Forms, so bound
            // views can read SpecialDates while it is changed off the UI thread.
            BindingBase.EnableCollectionSynchronization(SpecialDates, new object(), CollectionSync);
            #endregion

            // Weekday flags keyed 0 to 6. SetCurrentWO maps Monday to 0 through Saturday to 5, and
            // any other name to 6.
            RepeatOn = new Dictionary<int, bool>
            {
                {0, false},
                {1, false},
                {2, false},
                {3, false},
                {4, false},
                {5, false},
                {6, false}
            };
            // Starts on the first entry, Daily, so the head group has a type before any work order
            // is loaded.
            SelectedRepeat = Repeats[0];
            SelectedRepeat = Repeats[0];

            HeadItems = new BindList<WoRecurringModel>();
            EndItems = new BindList<WoRecurringModel>();
            Recurrings = new BindList<WoRecurringItem>();

            BindingBase.EnableCollectionSynchronization(Recurrings, new object(), CollectionSync);

            // Blackout cache keyed by month text "MMyyyy". Once a month's list is stored, it is
            // not fetched again for this instance.
            BlackoutDates = new Dictionary<string, BindList<BlackoutDate>>();
        }

        /// <summary>
        /// Fills the editor state from a work order in the mode RegularOccurring already holds, so
        /// that flag must be set before this call. Picks from an earlier call are cleared first.
        /// </summary>
        public void SetCurrentWO(WorkOrder.Model.WorkOrder wo)
        {
            SpecialDates.Clear();
            IrregularSelected.Clear();

            if (RegularOccurring)
            {
                // Repeats builds a new list on each access, so the match is by ID. An unknown
                // RepeatType leaves SelectedRepeat null, and the null-conditional checks below
                // then match neither branch.
                SelectedRepeat = Repeats.Find(item => item.ID == wo.RepeatType);

                if (SelectedRepeat?.ID == $"{(int) WORecurringType.Weekly}")
                {
                    if (wo.RepeatWeeklyOn.IsNotEmpty())
                    {
                        // A comma list such as "Monday,Friday" sets flags 0 and 4. The parts are
                        // compared untrimmed, so " Friday" with a leading space goes to index 6.
                        foreach (var day in wo.RepeatWeeklyOn.Split(','))
                        {
                            int dayIndex;
                            switch (day.ToLower())
                            {
                                case "monday":
                                    dayIndex = 0;
                                    break;
                                case "tuesday":
                                    dayIndex = 1;
                                    break;
                                case "wednesday":
                                    dayIndex = 2;
                                    break;
                                case "thursday":
                                    dayIndex = 3;
                                    break;
                                case "friday":
                                    dayIndex = 4;
                                    break;
                                case "saturday":
                                    dayIndex = 5;
                                    break;
                                default:
                                    dayIndex = 6;
                                    break;
                            }
                            RepeatOn[dayIndex] = true;
                        }
                    }
                }
                else if (SelectedRepeat?.ID == $"{(int) WORecurringType.Monthly}")
                {
                    // Empty, or "month" in any case, gives index 0; every other value gives 1.
                    DayOfIndex = wo.RepeatMonthlyOn.IsEmpty() ? 0 : (wo.RepeatMonthlyOn.ToLower() == "month" ? 0 : 1);
                }

                // A missing interval defaults to 1; a non-numeric value makes int.Parse throw.
                RepeatEvery = wo.RepeatEvery.IsEmpty() ? 1 : int.Parse(wo.RepeatEvery);
                // Dates are read with the shared WOUtils format. A missing start falls back to
                // now, and text in another format throws.
                StartOn = wo.RepeatStartOn.IsEmpty() ? DateTime.Now : DateTime.ParseExact(wo.RepeatStartOn, WOUtils.DefaultDateFormat, WOUtils.CultureName);

                int endType;
                if (wo.RepeatEndType.IsEmpty())
                {
                    endType = (int) WORecurringEnd.Never;
                }
                else
                {
                    // Maps the stored word to the Ends segment index that SaveCommand tests:
                    // "after" is 1 (end after a count), "on" is 2 (end on a date), and anything
                    // else is Never.
                    switch (wo.RepeatEndType.ToLower())
                    {
                        case "after":
                            endType = 1;
                            break;
                        case "on":
                            endType = 2;
                            break;
                        default:
                            endType = (int) WORecurringEnd.Never;
                            break;
                    }
                }
                EndTypeIndex = endType;

                EndAfterOccurrence = wo.RepeatAfter;
                EndsOn = wo.RepeatEndOn.IsEmpty() ? DateTime.Now : DateTime.ParseExact(wo.RepeatEndOn, WOUtils.DefaultDateFormat, WOUtils.CultureName);
                CurrentDate = DateTime.Now;
            }
            else
            {
                DateTime? latest = null;
                // Unparseable entries are skipped. Each remaining date is stored twice: in
                // IrregularSelected under its DefaultIrregularDateFormat text for saving, and in
                // SpecialDates for the calendar highlight. The latest date found picks the month
                // the calendar opens on.
                foreach (var value in wo.IrregularDates)
                {
                    var parsed = WOUtils.ParseDateTime(value);
                    if (!parsed.HasValue)
                        continue;

                    var date = parsed.Value;
                    if (!latest.HasValue || date.CompareTo(latest.Value) > 0)
                        latest = date;

                    // Dictionary.Add throws if two entries format to the same key, so the dates
                    // must be distinct at that format's precision.
                    IrregularSelected.Add(date.ToString(WOUtils.DefaultIrregularDateFormat), date);
                    SpecialDates.Add(new SpecialDate(date)
                    {
                        BackgroundColor = Color.FromHex("#037aff"),
                        TextColor = Color.White,
                        BorderColor = Color.Transparent,
                        Selectable = true
                    });
                }

                // With no valid entry, the calendar opens on the current month.
                CurrentDate = latest ?? DateTime.Now;
                // The calendar opens on this month, so its blackout dates are needed now.
                CurrentDateCanged.Execute(null);
            }

            // Rebuilt in both modes so the template lists match the loaded fields.
            UpdateItemBindings();
        }

        [Reactive] public DateTime? SelectedMonthDay { get; set; }

        private int? _indexType;

        /// <summary>
        /// Index of the chosen recurrence kind in the view: null or 0 is regular, any other value
        /// is irregular, and 2 is irregular yearly.
        /// </summary>
        public int? SelectedRecurringTypeIndex
        {
            get => _indexType;
            set
            {
                if (SelectedRecurringTypeIndex == value)
                    return;
                // Changing the kind drops every picked date from both collections and tells
                // listeners through OnSpecialDatesCleared.
                SetValue(ref _indexType, value, nameof(SelectedRecurringTypeIndex), () => {

                    if (!SelectedRecurringTypeIndex.HasValue)
                    {
                        RegularOccurring = true;
                    }
                    else
                    {
                        if (SelectedRecurringTypeIndex == 0)
                        {
                            RegularOccurring = true;
                        }
                        else
                        {
                            // Passing through true makes the setter run even when the mode is
                            // already irregular, so ShowRegular and ShowIregular are raised again.
                            if (!RegularOccurring)
                            {
                                RegularOccurring = true;
                            }
                            RegularOccurring = false;
                        }
                    }

                    IrregularYearly = (SelectedRecurringTypeIndex ?? -1) == 2;

                    SpecialDates?.Clear();
                    IrregularSelected.Clear();
                    OnSpecialDatesCleared?.Invoke();

                    // Yearly mode skips blackout lookups, so only non-yearly irregular mode loads
                    // the shown month's list.
                    if (!IrregularYearly && ShowIregular)
                        CurrentDateCanged.Execute(null);
                });
            }
        }

        /// <summary>
        /// Raised after both pick collections are emptied, both here and in
        /// SelectedRecurringTypeIndex.
        /// </summary>
        public event Action OnSpecialDatesCleared;

        /// <summary>
        /// Drops every picked date, so the calendar's picks can be set again as a whole.
        /// </summary>
        public void ClearSpecialDates()
        {
            SpecialDates.Clear();
            IrregularSelected.Clear();
            OnSpecialDatesCleared?.Invoke();
        }

        /// <summary>
        /// Puts the picked dates in date order.
        /// </summary>
        public void ReorderList()
        {
            // The sorted list is materialised with ToList before Clear; otherwise a lazy OrderBy
            // over SpecialDates would read the emptied list.
            var sorted = SpecialDates.OrderBy(item => item.Date).ToList();
            SpecialDates.Clear();
            SpecialDates.AddRange(sorted, false);
        }

        private bool _isRegular;

        /// <summary>
        /// Keeps ShowRegular equal to this flag and ShowIregular equal to its opposite.
        /// </summary>
        public bool RegularOccurring
        {
            get => _isRegular;
            set
            {
                if (_isRegular == value) return;
                _isRegular = value;
                OnPropertyChanged();

                ShowRegular = _isRegular;
                ShowIregular = !_isRegular;
            }
        }

        [Reactive] public bool ShowRegular { get; set; }

        [Reactive] public bool ShowIregular { get; set; }

        [Reactive]
        public DateTime CurrentDate { get; set; }

        /// <summary>
        /// Each access builds a fresh Command. AddMonths clamps the day when needed, so stepping
        /// back from the 31st of March lands on the last day of February.
        /// </summary>
        public ICommand LeftCommand => 
            new Command(() => { 
                CurrentDate = CurrentDate.AddMonths(-1);
                if (!IrregularYearly)
                    CurrentDateCanged.Execute(null);
            });

        /// <summary>
        /// Same as LeftCommand but one month forward; blackout loading is skipped in yearly mode.
        /// </summary>
        public ICommand RightCommand => 
            new Command(() => { 
                CurrentDate = CurrentDate.AddMonths(1);
                if (!IrregularYearly)
                    CurrentDateCanged.Execute(null);
            });

        private Dictionary<string, BindList<BlackoutDate>> BlackoutDates { get; set; }

        /// <summary>
        /// Execute returns at the first await, so callers carry on while the fetch runs, and
        /// IsBlackout sees the month only after it is stored. The key is month then year, so month
        /// 7 of year yyyy gives "07yyyy", taken from CurrentDate at the time of the call.
        /// </summary>
        private ICommand CurrentDateCanged => 
            new Command(async () =>
            {
                if (IrregularYearly)
                    return;
                var date = CurrentDate;
                if (!BlackoutDates.ContainsKey(date.ToString("MMyyyy")))
                {
                    IsLoading = true;
                    var data = await DataService.GetBlackoutDates(date, Session);
                    BlackoutDates[date.ToString("MMyyyy")] = data;
                    IsLoading = false;
                }
            });

        /// <summary>
        /// Looks the day up in its month's cached list and returns a BlackoutStruct: first, whether
        /// a blackout entry matched; second, whether booking is still allowed; third, the event
        /// name. Yearly mode and months not yet loaded report no blackout and bookable, with a null
        /// name for yearly and an empty name otherwise.
        /// </summary>
        public BlackoutStruct IsBlackout(DateTime date)
        {
            if (IrregularYearly)
                return new BlackoutStruct(false, true, null);
            var key = date.ToString("MMyyyy");

            if (!BlackoutDates.ContainsKey(key))
                return new BlackoutStruct(false, true, "");

            var source = BlackoutDates[key].Where(item => {
                // On 25 December only day and month are compared, so an entry for that day in the
                // month's list matches whatever its year. Every other day needs day, month and
                // year to be equal.
                if (date.ToString("MM") == "12" && date.ToString("dd") == "25")
                {
                    return item.Date.ToString("ddMM") == date.ToString("ddMM");
                }
                return item.Date.ToString("ddMMyyyy") == date.ToString("ddMMyyyy");
            });

            if (source.IsEmpty())
                return new BlackoutStruct(false, true, "");

            // If every match allows bookings, the first match's name comes back as a bookable
            // blackout. Otherwise the first disallowing entry's name is shown in a message and
            // returned with booking refused, so each such check raises the message again.
            var disallows = source.Where(item => !item.IsAllowBookings);

            if (disallows.IsEmpty())
            {
                return new BlackoutStruct(true, true, source.ToArray()[0].EventName);
            }
            else
            {
                var resonString = disallows.ToArray()[0].EventName;
                ShowMessage($"BOD \"{resonString}\" disallow booking.");
                return new BlackoutStruct(true, false, resonString);
            }
        }

        private DateTime? StartOn { get; set; }

        private DateTime? EndsOn { get; set; }

        /// <summary>
        /// 1 means the rule ends after EndAfterOccurrence runs and 2 means it ends on EndsOn.
        /// SaveCommand reads the matching control only for those two values.
        /// </summary>
        private int? EndTypeIndex { get; set; }

        /// <summary>
        /// Monthly day-of choice: 0 when the stored word is "month", otherwise 1. Building
        /// Quarterly or Semi-Annually resets it to null.
        /// </summary>
        private int? DayOfIndex { get; set; }

        private int? RepeatEvery { get; set; }

        /// <summary>
        /// Null after Quarterly or Semi-Annually is built. Weekly then starts a default
        /// RepeatOnTemplate, and a Weekly save is refused while this is still null.
        /// </summary>
        private Dictionary<int, bool> RepeatOn { get; set; }

        /// <summary>
        /// Occurrence count kept as text, as it comes from the work order. Readers parse it and use
        /// 1 when it is empty.
        /// </summary>
        private string EndAfterOccurrence { get; set; }

        /// <summary>
        /// Picked irregular dates keyed by their DefaultIrregularDateFormat text. IrregularCallback
        /// receives this dictionary.
        /// </summary>
        public Dictionary<string, DateTime> IrregularSelected { get; }

        public BindList<SpecialDate> SpecialDates { get; }

        [Reactive]
        public DateTime? IrregularDate { get; set; }

        private SelectionModel SelectedRepeat { get; set; }

        bool _isIrregularYearly;

        /// <summary>
        /// Raising LeftCommand and RightCommand lets bindings fetch new Command instances whenever
        /// yearly mode flips.
        /// </summary>
        public bool IrregularYearly
        {
            get => _isIrregularYearly;
            set
            {
                if (_isIrregularYearly == value)
                    return;
                _isIrregularYearly = value;
                OnPropertyChanged(nameof(LeftCommand));
                OnPropertyChanged(nameof(RightCommand));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns a new list with new items on each access, so SelectedRepeat is compared by ID
        /// rather than by reference.
        /// </summary>
        private BindList<SelectionModel> Repeats => 
            new BindList<SelectionModel>
            {
                new SelectionModel { ID = $"{(int) WORecurringType.Daily}", Text = "Daily" },
                new SelectionModel { ID = $"{(int) WORecurringType.Monday_Friday}", Text = "Every Weekday" },
                new SelectionModel { ID = $"{(int) WORecurringType.Mon_Wed_Fri}", Text = "Every Mon, Wed and Fri" },
                new SelectionModel { ID = $"{(int) WORecurringType.Tue_Thu}", Text = "Every Tue and Thu" },
                new SelectionModel { ID = $"{(int) WORecurringType.Weekly}", Text = "Weekly" },
                new SelectionModel { ID = $"{(int) WORecurringType.Monthly}", Text = "Monthly" },
                new SelectionModel { ID = $"{(int) WORecurringType.Yearly}", Text = "Yearly" },
                new SelectionModel { ID = $"{(int) WORecurringType.Quaterly}", Text = "Quarterly" },
                new SelectionModel { ID = $"{(int) WORecurringType.Semi_Annually}", Text = "Semi-Annually" }
            };

        /// <summary>
        /// Two groups read by position: index 0 is "HEADS" and index 1 is "ENDS". SaveCommand casts
        /// Recurrings[0][2] and Recurrings[1][1], so the order in which UpdateBindingItems adds
        /// items must stay as it is.
        /// </summary>
        public BindList<WoRecurringItem> Recurrings { get; }

        private BindList<WoRecurringModel> HeadItems { get; }

        private BindList<WoRecurringModel> EndItems { get; }

        /// <summary>
        /// Posts the rebuild to the main thread so the bound lists change on the UI thread.
        /// </summary>
        private void UpdateItemBindings()
        {
            Device.BeginInvokeOnMainThread(UpdateBindingItems);
        }

        /// <summary>
        /// Builds HEADS as the repeat-type row followed by editors for the chosen type, and ENDS as
        /// the start date followed by the end segment. Each editor gets the current field value
        /// plus a callback that writes changes back to the private fields. The monthly day-of
        /// choice and the end values are the exception: SaveCommand reads those from the templates.
        /// </summary>
        private void UpdateBindingItems()
        {
            Recurrings.Clear();
            HeadItems.Clear();
            // The row's callback runs RepeatCommand, which passes the picked type's text back
            // through the given action.
            HeadItems.Add(new RepeatTemplateModel
            {
                Callback = (action) => { RepeatCommand.Execute(action); },
                Text = SelectedRepeat?.Text,
            });

            // The weekday-set types, such as Every Weekday, add no editors after the repeat row.
            if (SelectedRepeat != null)
                switch (int.Parse(SelectedRepeat.ID))
                {
                    case (int) WORecurringType.Daily:
                        HeadItems.Add(new RepeatEveryTemplate(3)
                        {
                            EveryType = "Day",
                            Every = RepeatEvery ?? 1,
                            EveryChanged = every => { RepeatEvery = every; },
                            EveryValue = () => RepeatEvery ?? 1
                        });
                        break;
                    case (int) WORecurringType.Monthly:
                        HeadItems.Add(new RepeatEveryTemplate(3)
                        {
                            EveryType = "Month",
                            Every = RepeatEvery ?? 1,
                            EveryChanged = every => { RepeatEvery = every; },
                            EveryValue = () => RepeatEvery ?? 1
                        });
                        // Sits at index 2 of HEADS for Monthly. No change callback is set, so
                        // SaveCommand reads its SelectedIndex when saving.
                        HeadItems.Add(new DayOfTemplate()
                        {
                            SelectedIndex = DayOfIndex ?? 0
                        });
                        break;
                    case (int) WORecurringType.Weekly:
                        HeadItems.Add(new RepeatEveryTemplate(3)
                        {
                            EveryType = "Week",
                            Every = RepeatEvery ?? 1,
                            EveryChanged = every => { RepeatEvery = every; },
                            EveryValue = () => RepeatEvery ?? 1
                        });
                        // Rebuilds from the stored flags when they exist, so switching type and
                        // back keeps the chosen weekdays unless Quarterly or Semi-Annually nulled
                        // them.
                        var repeatOnItem = RepeatOn == null ? new RepeatOnTemplate() : new RepeatOnTemplate(RepeatOn);
                        repeatOnItem.RepeatOnChanged = (repeatOn) => { RepeatOn = repeatOn; };
                        HeadItems.Add(repeatOnItem);
                        break;
                    case (int) WORecurringType.Yearly:
                        HeadItems.Add(new RepeatEveryTemplate(3)
                        {
                            EveryType = "Year",
                            Every = RepeatEvery ?? 1,
                            EveryChanged = every => { RepeatEvery = every; },
                            EveryValue = () => RepeatEvery ?? 1
                        });
                        break;
                    case (int) WORecurringType.Quaterly:
                        HeadItems.Add(new RepeatEveryQuaterlyTemplate()
                        {
                            EveryType = "Month",
                            Every = RepeatEvery ?? 1,
                            EveryChanged = every => { RepeatEvery = every; },
                            EveryValue = () => RepeatEvery ?? 1
                        });
                        HeadItems.Add(new RepeatOnLabelTemplate());
                        // After this reset, a later switch to Weekly starts with a blank day
                        // picker, and a switch to Monthly starts with day-of 0.
                        RepeatOn = null;
                        DayOfIndex = null;
                        break;
                    case (int) WORecurringType.Semi_Annually:
                        HeadItems.Add(new RepeatEverySemiAnnuallyTemplate()
                        {
                            EveryType = "Month",
                            Every = RepeatEvery ?? 1,
                            EveryChanged = every => { RepeatEvery = every; },
                            EveryValue = () => RepeatEvery ?? 1
                        });
                        HeadItems.Add(new RepeatOnLabelTemplate());
                        RepeatOn = null;
                        DayOfIndex = null;
                        break;
                }

            EndItems.Clear();

            // Index 0 of ENDS. A missing start shows now, but StartOn stays null until a date is
            // picked, and SaveCommand refuses the save until then.
            EndItems.Add(new DateTemplateModel
            {
                Title = "Starts On",
                DateSelected = StartOn ?? DateTime.Now,
                IsEnable = true,
                OnDateSelected = (date) => { StartOn = date; }
            });

            EndItems.Add(
                new SegmentedTemplate
                {
                    Title = "Ends",
                    EndAfter = EndAfterOccurrence.IsEmpty() ? 1 : int.Parse(EndAfterOccurrence),
                    EndAfterValue = () => EndAfterOccurrence.IsEmpty() ? 1 : int.Parse(EndAfterOccurrence),
                    EndOn = EndsOn ?? DateTime.Now,
                    EndOnValue = () => EndsOn ?? DateTime.Now,
                    EndOnChanged = (endOn) => { EndsOn = endOn == default(DateTime) ? (!EndsOn.HasValue ? DateTime.Now : EndsOn) : endOn; },
                    EndAfterChanged = (endAfter) =>
                    {
                        EndAfterOccurrence = $"{endAfter}";
                    },
                    EndIndexChanged = (index) => { EndTypeIndex = index; }
                });

            Recurrings.Add(new WoRecurringItem("HEADS", new BindList<WoRecurringModel>(HeadItems)));
            Recurrings.Add(new WoRecurringItem("ENDS", new BindList<WoRecurringModel>(EndItems)));

            // Queued as a separate main-thread step that sets the segment index on the template
            // already placed in ENDS. With no end type it opens on 0.
            Device.BeginInvokeOnMainThread(() => {
                ((Recurrings[1])[1] as SegmentedTemplate).SelectedIndex = EndTypeIndex ?? 0;
            });
        }

        /// <summary>
        /// Receives the saved fields keyed by WOSaveFields values cast to int.
        /// </summary>
        public event Action<Dictionary<int, object>> RegularCallback;

        /// <summary>
        /// Receives the picked dates and whether they repeat yearly.
        /// </summary>
        public event Action<Dictionary<string, DateTime>, bool> IrregularCallback;

        /// <summary>
        /// Each failed check shows a message and returns before the page is popped, so the user
        /// stays on the page to correct it.
        /// </summary>
        public ICommand SaveCommand => 
            new Command(async () => {
                if (RegularOccurring)
                {
                    var parameters = new Dictionary<int, object>();

                    // A missing or non-numeric ID is treated as None.
                    var intType = int.TryParse(SelectedRepeat?.ID ?? $"{(int) WORecurringType.None}", out var outType) ? outType : (int) WORecurringType.None;
                    switch (intType)
                    {
                        // The interval types need RepeatEvery. The weekday-set types fall through
                        // the switch without an interval being saved.
                        case (int) WORecurringType.Daily:
                        case (int) WORecurringType.Weekly:
                        case (int) WORecurringType.Monthly:
                        case (int) WORecurringType.Yearly:
                        case (int) WORecurringType.Quaterly:
                        case (int) WORecurringType.Semi_Annually:
                            if (!RepeatEvery.HasValue)
                            {
                                ShowMessage("Please specify repeat value");
                                return;
                            }

                            if (RepeatEvery.HasValue)
                                parameters.Add((int) WOSaveFields.RepeatEvery, $"{RepeatEvery ?? 1}");
                            break;
                        case (int) WORecurringType.None:
                            ShowMessage("Please specify repeat type");
                            return;
                    }

                    parameters.Add((int) WOSaveFields.RepeatType, SelectedRepeat.ID);

                    if (SelectedRepeat?.ID == $"{(int) WORecurringType.Monthly}")
                    {
                        // Read from the DayOfTemplate at index 2 of HEADS, replacing the loaded
                        // DayOfIndex.
                        DayOfIndex = ((Recurrings[0])[2] as DayOfTemplate).SelectedIndex;
                        if (DayOfIndex.HasValue)
                            parameters.Add((int) WOSaveFields.RepeatOn, DayOfIndex.GetValueOrDefault());
                        else
                        {
                            ShowMessage("Please select Day Of type");
                            return;
                        }
                    }

                    if (SelectedRepeat.ID == $"{(int) WORecurringType.Weekly}")
                    {
                        // The whole day-flag dictionary is saved, not a list of names. For
                        // example, picking Monday and Friday gives keys 0 and 4 set to true.
                        if (RepeatOn != null)
                            parameters.Add((int) WOSaveFields.RepeatWeeklyOn, RepeatOn);
                        else
                        {
                            ShowMessage("Please specify the Repeat On day");
                            return;
                        }
                    }

                    if (StartOn.HasValue)
                        parameters.Add((int) WOSaveFields.RepeatStart, StartOn ?? DateTime.Now);
                    else
                    {
                        ShowMessage("Please specify the Start On date");
                        return;
                    }

                    // End values are read from the SegmentedTemplate at index 1 of ENDS only for
                    // the chosen end type, so the other type's value is not saved.
                    if (EndTypeIndex == 2)
                    {
                        EndsOn = (Recurrings[1][1] as SegmentedTemplate).EndOn;
                        if (EndsOn.HasValue)
                            parameters.Add((int) WOSaveFields.RepeatPeriodEnd, EndsOn ?? DateTime.Now);
                        else
                        {
                            ShowMessage("Please specify the Ends On date");
                            return;
                        }
                    }

                    if (EndTypeIndex == 1)
                    {
                        EndAfterOccurrence = $"{(Recurrings[1][1] as SegmentedTemplate).EndAfter}";
                        if (EndAfterOccurrence != null)
                            parameters.Add((int) WOSaveFields.RepeatPeriodOccrence, EndAfterOccurrence);
                        else
                        {
                            ShowMessage("Please specify occurrence value");
                            return;
                        }
                    }

                    // Added whichever end type is chosen, falling back to Never when none was.
                    parameters.Add((int) WOSaveFields.RepeatEnd, EndTypeIndex ?? (int) WORecurringEnd.Never);

                    RegularCallback?.Invoke(parameters);
                }
                else
                {
                    // Irregular mode needs at least one pick. The dictionary reference itself is
                    // passed on, so later changes to IrregularSelected are visible through it.
                    if (IrregularSelected.Count <= 0)
                    {
                        ShowMessage("Please select the date");
                        return;
                    }

                    IrregularCallback?.Invoke(IrregularSelected, IrregularYearly);
                }

                // Reached only after the callback for the active mode has been invoked.
                await PageService.PopAsync(false);
            });

        /// <summary>
        /// Opens a search page over a fresh Repeats list. The pick replaces SelectedRepeat, sends
        /// its text back through the row's callback, and rebuilds the templates for the new type.
        /// </summary>
        public ICommand RepeatCommand =>
            new Command<Action<string>>(async (callback) =>
            {
                var search = new SearchPage(true, true, false, false, true);
                search.SetData((reload, get) => {
                    get?.Invoke(new BindList<SelectionModel>(Repeats));
                })
                .SetCallback((selected) => {
                    SelectedRepeat = selected;
                    callback?.Invoke(SelectedRepeat?.Text);
                    UpdateItemBindings();
                });
                await PageService.PushAsync(search, false, true);
            });
    }
}
