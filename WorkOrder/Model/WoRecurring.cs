/*
 * Models for the rows of a recurring work order form, grouped under headed lists, where each row
 * kind carries a fixed ItemType number that the view can switch on. Every property setter returns
 * early when the new value equals the stored one, so a repeated value raises no change
 * notification. Rows do not produce their own values or results: the owner wires in delegates,
 * supplying values through Func providers and receiving choices through Action callbacks.
 * SegmentedTemplate is the most involved, turning its selected end mode into which end fields are
 * enabled and filled.
 */
using System;
using System.Collections.Generic;
using jalneRo;
using WorkOrder.Components;

namespace WorkOrder.Model
{
    /// <summary>
    /// A headed group of recurring rows; the given list is passed to the base BindList constructor,
    /// and the header cannot change once the group is built.
    /// </summary>
    public class WoRecurringItem : BindList<WoRecurringModel>
    {
        public string Header { get; }

        public WoRecurringItem(string header, BindList<WoRecurringModel> items) : base(items)
        {
            Header = header;
        }
    }

    public abstract class WoRecurringModel : BaseModel
    {
        private string _title, _text;
        /// <summary>
        /// Set by the row's owner; ItemAction hands it a setter for Text, so the owner can pick a
        /// value and write it back whenever it is ready.
        /// </summary>
        private Action<Action<string>> _callback;
        /// <summary>
        /// Row kind number fixed by each subclass: 0 for repeat, 1 for date, 2 for segmented, 3 by
        /// default for repeat-every, and 4 for day-of.
        /// </summary>
        public int ItemType { get; }
        /// <summary>
        /// Of the subclasses here, only RepeatTemplateModel passes true; the others pass false, so
        /// ItemAction does nothing for them.
        /// </summary>
        public bool SelectAllowed { get; }

        protected WoRecurringModel(int type, bool allowItemSelect = true)
        {
            ItemType = type;
            SelectAllowed = allowItemSelect;
        }

        public string Title
        {
            get => _title;
            set
            {
                // Ordinal comparison, so a change of letter case alone counts as a new title and
                // is stored and notified.
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;
                SetValue(ref _title, value);
                OnPropertyChanged();
            }
        }

        public string Text
        {
            get => _text;
            set
            {
                if (string.Equals(_text, value, StringComparison.Ordinal))
                    return;
                SetValue(ref _text, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Does nothing when selection is off or no Callback is set; otherwise the callback
        /// receives a lambda that, when called with a string, assigns it to Text and so notifies
        /// through Text's setter.
        /// </summary>
        public void ItemAction()
        {
            if (SelectAllowed)
                Callback?.Invoke(text => Text = text);
        }

        public Action<Action<string>> Callback
        {
            get => _callback;
            set
            {
                // Delegate equality: the same method on the same target counts as unchanged and is
                // not reassigned.
                if (Equals(Callback, value))
                    return;
                _callback = value;
                OnPropertyChanged();
            }
        }
    }

    public class RepeatTemplateModel : WoRecurringModel
    {
        public RepeatTemplateModel() : base(0, true)
        { }
    }

    /// <summary>
    /// A date row; its constructor turns selection off, so a picked date is reported through
    /// OnDateSelected rather than through Callback.
    /// </summary>
    public class DateTemplateModel : WoRecurringModel
    {
        private bool _enable;
        private Action<DateTime> _onDateSelected;
        private DateTime _dateTime;

        public DateTemplateModel() : base(1, false)
        { }

        public bool IsEnable
        {
            get => _enable;
            set
            {
                if (_enable == value)
                    return;
                SetValue(ref _enable, value);
                OnPropertyChanged();
            }
        }

        public Action<DateTime> OnDateSelected
        {
            get => _onDateSelected;
            set
            {
                if (Equals(OnDateSelected, value))
                    return;
                _onDateSelected = value;
                OnPropertyChanged();
            }
        }


        public DateTime DateSelected
        {
            get => _dateTime;
            set
            {
                if (DateTime.Equals(_dateTime, value))
                    return;
                // The lambda given to SetValue forwards the new date to OnDateSelected when a
                // handler is set.
                SetValue(ref _dateTime, value, nameof(DateSelected), () => OnDateSelected?.Invoke(value));
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// End-condition row with three options at indices 0, 1 and 2, in the order Never, After, On.
    /// </summary>
    public class SegmentedTemplate : WoRecurringModel
    {
        public SegmentedTemplate() : base(2, false)
        {
            Options = new BindList<SegmentOption>()
            {
                new SegmentOption{ Text = "Never"},
                new SegmentOption{Text = "After"},
                new SegmentOption{Text = "On"}
            };
        }

        public BindList<SegmentOption> Options { get; }

        private Action<int> _segmentChanged;

        public Action<int> EndIndexChanged
        {
            get => _segmentChanged;
            set
            {
                if (Equals(EndIndexChanged, value))
                    return;
                _segmentChanged = value;
                OnPropertyChanged();
            }
        }


        private int _index;

        /// <summary>
        /// Starts at 0, the first option, and setting 0 again returns early, so nothing is
        /// recomputed until another index is chosen.
        /// </summary>
        public int SelectedIndex
        {
            get => _index;
            set
            {
                if (_index == value)
                    return;
                // Example: index 1 enables only the count field, clears EndOn and fills EndAfter
                // from EndAfterValue, or null when no provider is set. Index 2 mirrors this with
                // the date. Any other index disables and clears both.
                SetValue(ref _index, value, nameof(SelectedIndex), () =>
                {
                    if (_index == 2)
                    {
                        EnableEndAfter = false;
                        EnableEndOn = true;
                        EndAfter = null;
                        EndOn = EndOnValue?.Invoke() ;
                    }
                    else if (_index == 1)
                    {
                        EnableEndAfter = true;
                        EnableEndOn = false;
                        EndOn = null;
                        EndAfter = EndAfterValue?.Invoke();
                    }
                    else
                    {
                        EnableEndAfter = false;
                        EnableEndOn = false;
                        EndAfter = null;
                        EndOn = null;
                    }

                    // Runs after the end fields above have been set, so a handler that reads them
                    // sees the new mode's values.
                    EndIndexChanged?.Invoke(_index);
                });
                OnPropertyChanged();
            }
        }

        private bool _enEndAfter;
        private bool _enEndOn;

        /// <summary>
        /// Private setter: only SelectedIndex switches this flag and EnableEndOn.
        /// </summary>
        public bool EnableEndAfter
        {
            get => _enEndAfter;
            private set
            {
                if (_enEndAfter == value)
                    return;
                SetValue(ref _enEndAfter, value);
                OnPropertyChanged();
            }
        }

        public bool EnableEndOn
        {
            get => _enEndOn;
            private set
            {
                if (_enEndOn == value)
                    return;
                SetValue(ref _enEndOn, value);
                OnPropertyChanged();
            }
        }

        private Func<int> _endAfValue;

        /// <summary>
        /// Supplies the count placed in EndAfter when the After option is chosen.
        /// </summary>
        public Func<int> EndAfterValue
        {
            get => _endAfValue;
            set
            {
                if (Equals(EndAfterValue, value))
                    return;
                _endAfValue = value;
                OnPropertyChanged();
            }
        }

        private int? _endAfter;

        public int? EndAfter
        {
            get => _endAfter;
            set
            {
                if (Equals(EndAfter, value))
                    return;
                SetValue(ref _endAfter, value, nameof(EndAfter), () =>
                {
                    // A null count is reported as 1, so clearing EndAfter (as the Never and On
                    // options do) sends 1 to EndAfterChanged.
                    EndAfterChanged?.Invoke(_endAfter ?? 1);
                });
                OnPropertyChanged();
            }
        }

        private Action<int> _endAfterChanged;

        public Action<int> EndAfterChanged
        {
            get => _endAfterChanged;
            set
            {
                if (Equals(EndAfterChanged, value))
                    return;
                _endAfterChanged = value;
                OnPropertyChanged();
            }
        }

        private Func<DateTime> _endOnValue;

        /// <summary>
        /// Supplies the date placed in EndOn when the On option is chosen.
        /// </summary>
        public Func<DateTime> EndOnValue
        {
            get => _endOnValue;
            set
            {
                if (Equals(EndOnValue, value))
                    return;
                _endOnValue = value;
                OnPropertyChanged();
            }
        }


        private DateTime? _endOn;

        public DateTime? EndOn
        {
            get => _endOn;
            set
            {
                if (Equals(EndOn, value))
                    return;
                // A null end date is reported as the default DateTime value, which is what
                // EndOnChanged receives when another option clears EndOn.
                SetValue(ref _endOn, value, nameof(_endOn),
                    () => EndOnChanged?.Invoke(_endOn.GetValueOrDefault()));
                OnPropertyChanged();
            }
        }

        private Action<DateTime> _endOnChanged;

        public Action<DateTime> EndOnChanged
        {
            get => _endOnChanged;
            set
            {
                if (Equals(EndOnChanged, value))
                    return;
                _endOnChanged = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Repeat-interval row; subclasses may pass their own type number, which defaults to 3.
    /// </summary>
    public class RepeatEveryTemplate : WoRecurringModel
    {
        private int? _every;

        public RepeatEveryTemplate(int type = 3) : base(type, false)
        {
            Every = EveryValue?.Invoke();
        }

        private Func<int> _everyValue;

        /// <summary>
        /// Raised alongside EveryChanged whenever Every changes, so subclasses can react without
        /// taking over the public callback.
        /// </summary>
        protected event Action<int?> EveryValueCanged;

        public int? Every
        {
            get => _every;
            set
            {
                if (Equals(Every, value))
                    return;
                // Both the public callback and the protected event receive the new value, which
                // may be null.
                SetValue(ref _every, value, nameof(Every), () =>
                {
                    EveryChanged?.Invoke(value);
                    EveryValueCanged?.Invoke(value);
                });
                OnPropertyChanged();
            }
        }

        public Func<int> EveryValue
        {
            get => _everyValue;
            set
            {
                if (Equals(EveryValue, value))
                    return;
                _everyValue = value;
                OnPropertyChanged();
            }
        }

        private Action<int?> _everyChanged;

        public Action<int?> EveryChanged
        {
            get => _everyChanged;
            set
            {
                if (Equals(EveryChanged, value))
                    return;
                _everyChanged = value;
                OnPropertyChanged();
            }
        }

        private string _type;

        /// <summary>
        /// Ordinal comparison, as in Title and Text.
        /// </summary>
        public string EveryType
        {
            get => _type;
            set
            {
                if (string.Equals(_type, value, StringComparison.Ordinal))
                    return;
                SetValue(ref _type, value);
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Row with two options, index 0 for day of the month and 1 for day of the week; unlike
    /// SegmentedTemplate, changing SelectedIndex only stores and notifies, with no callback.
    /// </summary>
    public class DayOfTemplate : WoRecurringModel
    {
        public DayOfTemplate() : base(4, false)
        {
            Options = new BindList<SegmentOption>()
            {
                new SegmentOption{ Text = "Day of the Month"},
                new SegmentOption{ Text = "Day of the Week"},
            };
        }

        public BindList<SegmentOption> Options { get; }

        private int _index;

        public int SelectedIndex
        {
            get => _index;
            set
            {
                if (_index == value)
                    return;
                SetValue(ref _index, value);
                OnPropertyChanged();
            }
        }
    }
}
