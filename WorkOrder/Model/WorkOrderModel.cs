/*
 * View models for work-order screens, grouped into header-bearing BindList collections that a list
 * can show as sections. Every settable property compares the new value with the stored one and
 * returns early when they match, so notifications and callbacks fire only on real changes. Owners
 * attach plain Action delegates such as DetailChanged, DateChanged, NotesChanged, ValueChanged and
 * ToggleChanged to hear about edits. The Callback properties on attachment and item rows let the
 * owner supply a value later through the Action<string> it is handed, and that value is then
 * written back into the row. Several subclasses fix their ItemType in their constructor so a row's
 * kind can be told apart at run time.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using jalneRo;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Plugin.FilePicker;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Acr.UserDialogs;
using Flex;
using Newtonsoft.Json;

namespace WorkOrder.Model
{
    /// <summary>
    /// A titled section of staff-detail rows; the rows come from the BindList passed to the base
    /// constructor.
    /// </summary>
    public class ItemStaffDetailGroup : BindList<ItemStaffDetail>
    {
        private string _header;
        public string Header
        {
            get => _header;
            set
            {
                // string.Equals on two strings is ordinal and case-sensitive, and two nulls count
                // as equal, so only a real text change notifies.
                if (string.Equals(_header,value))
                {
                    return;
                }

                _header = value; 
                OnPropertyChanged();
            } 
        }

        public ItemStaffDetailGroup(string header, BindList<ItemStaffDetail> data) : base(data)
        {
            Header = header;
        }
    }

    /// <summary>
    /// Staff-detail row of kind Notes that carries a list of WONotesModel entries.
    /// </summary>
    public class NotesStaffDetail : ItemStaffDetail
    {
        private BindList<WONotesModel> _list;

        public NotesStaffDetail()
        {
            ItemType = ItemStaffDetailType.Notes;
        }
        [Reactive]
        public BindList<WONotesModel> HtmlNotes
        {
            get => _list;
            set
            {
                // object.Equals tolerates null on either side, so assigning null over null returns
                // without a notification.
                if (Equals(HtmlNotes, value))
                {
                    return;
                }

                _list = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Base row for the staff-detail screen; subclasses add lists or totals, and the owner listens
    /// to Detail edits through DetailChanged.
    /// </summary>
    public class ItemStaffDetail : BaseModel
    {
        private ItemStaffDetailType _itemType;

        [Reactive]
        public ItemStaffDetailType ItemType
        {
            get=>_itemType;
            set
            {
                if (_itemType==value)
                {
                    return;
                }

                _itemType = value;
                OnPropertyChanged();
            }
        }

        private bool _isEnable;

        [Reactive]
        public bool IsEnable
        {
            get => _isEnable;
            set
            {
                if (_isEnable==value)
                {
                    return;
                }

                _isEnable = value;
                OnPropertyChanged();
                
            }
        }

        private string _title;

        [Reactive]
        public string Title
        {
            get => _title;
            set 
            {
                if (string.Equals(_title, value))
                {
                    return;
                }

                _title = value; 
                OnPropertyChanged();
            }
        }
        
        private Action<string> _detailChanged;

        public Action<string> DetailChanged
        {
            get => _detailChanged;
            set
            {
                if (Equals(DetailChanged,value))
                {
                    return;
                }

                _detailChanged = value; 
                OnPropertyChanged();
            }
        }

        private string _detail;

        [Reactive]
        public string Detail
        {
            get => _detail;
            set 
            {
                if (string.Equals(_detail,value))
                {
                    return;
                }

                // DetailChanged runs before the property notification, so the owner's callback
                // sees the new Detail before bound views are told.
                _detail = value; 
                OnDetailChanged();
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Does nothing when no DetailChanged delegate is assigned.
        /// </summary>
        private void OnDetailChanged()
        {
          DetailChanged?.Invoke(Detail);
        }

        private ICommand _itemCommand;

        public ICommand ItemCommand
        {
            get => _itemCommand;
            set 
            {
                if (Equals(_itemCommand, value))
                {
                    return;
                }

                _itemCommand = value;
                OnPropertyChanged();
            }


        }
    }

    /// <summary>
    /// Row that lists WorkDateModel entries; it has no constructor of its own, so ItemType is left
    /// to whoever builds it.
    /// </summary>
    public class ItemStaffDetailWorkTimes : ItemStaffDetail
    {
        private BindList<WorkDateModel> _times;

        [Reactive]
        public BindList<WorkDateModel> WorkTimes
        {
            get=>_times;
            set
            {
                if (Equals(WorkTimes,value))
                {
                    return;
                }

                _times = value;
                OnPropertyChanged();
            }
        }
        
    }

    /// <summary>
    /// Totals row: hours and cost are held as strings, so any rounding or formatting is done by
    /// whoever sets them.
    /// </summary>
    public class ItemStaffDetailCost : ItemStaffDetail
    {

        private ICommand _addOtherDate;

        public ICommand AddOtherDateCommand
        {
            get => _addOtherDate;
            set
            {
                if (Equals(AddOtherDateCommand,value))
                {
                    return;
                }

                _addOtherDate = value;
                OnPropertyChanged();
            }
        }

        private bool _showCost;
        public bool ShowCost
        {
            get => _showCost;
            set
            {
                if (_showCost==value)
                {
                    return;
                }
                _showCost = value;
                OnPropertyChanged();
            }
        }

        private string _totalHours;

        [Reactive]
        public string TotalHours
        {
            get => _totalHours;
            set
            {
                if (string.Equals(_totalHours,value))
                {
                    return;
                }

                _totalHours = value;
                OnPropertyChanged();
            }
        }

        private string _totalCost;

        [Reactive]
        public string TotalCost
        {
            get => _totalCost;
            set
            {
                if (string.Equals(_totalCost, value))
                {
                    return;
                }

                _totalCost = value;
                OnPropertyChanged();
            }
        }
    }

    #region -- Update Work Order Completion Models --
    /// <summary>
    /// Header is read-only and fixed at construction; the items come from the BindList given to the
    /// base.
    /// </summary>
    public class CompletionGroupModel : BindList<CompletionItemModel>
    {
        public string Header { get;  }


        public CompletionGroupModel(string header, BindList<CompletionItemModel> data) : base(data)
        {
            Header = header;
        }
        
    }

    /// <summary>
    /// Completion rows share only their kind; the date and time subclasses set ItemType in their
    /// constructors.
    /// </summary>
    public abstract class CompletionItemModel : BaseModel
    {
        
        private CompletionItemType _itemType;

        public CompletionItemType ItemType
        {
            get => _itemType;
            set
            {
                if (_itemType==value)
                {
                    return;
                }

                _itemType = value;
                OnPropertyChanged();
            }
        }
    }

    public class DateCompletionModel : CompletionItemModel
    {
        private DateTime _date;

        private Action<DateTime> _dateAction;

        private string _title;

        public DateCompletionModel()
        {
            ItemType = CompletionItemType.Date;
        }

        public DateTime Date
        {
            get => _date;
            set
            {
                // DateTime.Equals compares ticks only, so a value that differs just in Kind counts
                // as unchanged and raises nothing.
                if (DateTime.Equals(_date, value))
                {
                    return;
                }

                SetValue(ref _date, value, nameof(Date), ()=>
                {
                    // Passes the setter's value rather than the field, so the callback gets the
                    // date just assigned.
                    DateChanged?.Invoke(value);
                });
                OnPropertyChanged();
            }
        }

        public Action<DateTime> DateChanged
        {
            get => _dateAction;
            set
            {
                if (Equals(DateChanged,value))
                {
                    return;
                }

                _dateAction = value;
                OnPropertyChanged();
            }
        }

        public string Title 
        {
            get => _title;
            set 
            {
                if (string.Equals(_title, value))
                {
                    return;
                }

                _title = value;
                OnPropertyChanged();
            }
        }
    }

    public class TimeCompletionModel : CompletionItemModel
    {
        private TimeSpan _time;

        private Action<TimeSpan> _timeAction;

        private string _title;
        public TimeCompletionModel()
        {
            ItemType = CompletionItemType.Time;
        }

        public TimeSpan Time
        {
            get => _time;
            set
            {
                // TimeSpan equality is by ticks; assigning the same duration returns before any
                // notification.
                if (TimeSpan.Equals(_time, value))
                {
                    return;
                }

                SetValue(ref _time, value, nameof(Time), () => 
                {
                    // As with Date, the assigned value goes straight to TimeChanged.
                    TimeChanged?.Invoke(value);
                });
                OnPropertyChanged();
            }
        }

        public Action<TimeSpan> TimeChanged
        {
            get => _timeAction;
            set
            {
                if (Equals(TimeChanged, value))
                {
                    return;
                }

                _timeAction = value;
                OnPropertyChanged();
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value))
                {
                    return;
                }

                _title = value;
                OnPropertyChanged();
            }
        }
    }

    #endregion


    #region -- Add Notes final models --
    /// <summary>
    /// Titled section of note-form rows; GroupName is fixed at construction.
    /// </summary>
    public class AddWoNotesGrouping : BindList<AddWoNotes>
    {

        public string GroupName { get; }


        public AddWoNotesGrouping(string name, BindList<AddWoNotes> items) : base(items)
        {
            GroupName = name;
        }
    }

    /// <summary>
    /// ItemType is fixed per subclass: 0 for AddWoNotesValue, 1 for AddWoNotesCost and 2 for
    /// AddWoNotesAttachment.
    /// </summary>
    public abstract class AddWoNotes : BaseModel
    {
        public abstract int ItemType { get; }

        /// <summary>
        /// Always false at this level, and not virtual.
        /// </summary>
        public bool Allow 
        {
            get => false;
        }
        protected AddWoNotes()
        {
        }
    }

    /// <summary>
    /// Row pairing a title with a cost string; Cost has no change callback of its own.
    /// </summary>
    public class AddWoNotesCost : AddWoNotes
    {
        private string _title;
        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value))
                {
                    return;
                }

                _title = value;
                OnPropertyChanged();
            }
        }

        public override int ItemType 
        {
            get => 1;
        }

        private string _cost;
        public string Cost
        {
            get => _cost;
            set
            {
                if (string.Equals(_cost, value))
                {
                    return;
                }

                // This SetValue call is given no name and no callback, so nothing beyond the
                // notifications runs when Cost changes.
                SetValue( ref _cost, value );
                OnPropertyChanged();
            }
        }


    }

    public class AddWoNotesAttachment : AddWoNotes
    {
        private string _file;

        public override int ItemType 
        {
            get =>  2;
        }


        /// <summary>
        /// Hands the owner's Callback a continuation; whenever the owner calls it with a path, that
        /// path becomes FilePath. With no Callback assigned nothing happens.
        /// </summary>
        public void ItemAction()
        {
            Callback?.Invoke(path =>
            {
                FilePath = path;
            });
        }

        /// <summary>
        /// This Allow hides AddWoNotes.Allow instead of overriding it, so code holding the row as
        /// AddWoNotes reads false and code holding it as AddWoNotesAttachment reads true.
        /// </summary>
        public bool Allow
        {
            get => true;
        }

        public string FilePath
        {
            get => _file;
            set
            {
                if (string.Equals(_file, value))
                {
                    return;
                }

                SetValue(ref _file, value);
                OnPropertyChanged();
            }
        }

        private Action<Action<string>> _actionCallback;

        public Action<Action<string>> Callback
        {
            get => _actionCallback;
            set 
            {
                if (Equals(Callback, value))
                {
                    return;
                }

                _actionCallback = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Free-text notes row whose edits are reported through NotesChanged.
    /// </summary>
    public class AddWoNotesValue : AddWoNotes
    {
        private Action<string> _actionChanged;

        public override int ItemType
        {
            get => 0;
        }

        public Action<string> NotesChanged
        {
            get => _actionChanged;
            set
            {
                if (Equals(NotesChanged, value))
                {
                    return;
                }

                _actionChanged = value;
                OnPropertyChanged();
            }
        }

        private string _notes;

        public string Notes
        {
            get => _notes;
            set
            {
                if (string.Equals(_notes, value))
                {
                    return;
                }

                SetValue(ref _notes, value, nameof(Notes), () => 
                {
                    // Sends the field _notes, so the callback gets whatever SetValue has stored by
                    // the time it runs.
                    NotesChanged?.Invoke(_notes);
                });
                OnPropertyChanged();
            }
        }
    }
    #endregion


    #region -- Add Notes Item Models --
    /// <summary>
    /// Titled section of add-item form rows; GroupName is fixed at construction.
    /// </summary>
    public class AddWoItemGrouping : BindList<AddWoItem>
    {

        public string GroupName { get; }


        public AddWoItemGrouping(string name , BindList<AddWoItem> items ) : base(items)
        {
            GroupName = name;
        }
    }

    /// <summary>
    /// Base row of the add-item form. ItemType stays 0 here and is set to 1, 2 or 3 by the input,
    /// button and option subclasses, each of which also turns Allow off; only a plain AddWoItem
    /// keeps Allow's starting value of true.
    /// </summary>
    public class AddWoItem : BaseModel
    {
        private int _itemType;

        public int ItemType
        {
            get => _itemType;
            set
            {
                if (_itemType==value)
                {
                    return;
                }

                _itemType = value;
                OnPropertyChanged();
            }
        }

        private string _title;

        public string Title
        {
            get=>_title;
            set
            {
                if (string.Equals(_title,value))
                {
                    return;
                }

                _title = value;
                OnPropertyChanged();
            }
        }
        private bool _allow=true;

        /// <summary>
        /// Asks the owner through Callback for text; the continuation writes whatever string comes
        /// back into TextValue, which then raises TextChanged. With no Callback assigned nothing
        /// happens.
        /// </summary>
        public void ItemAction()
        {
            Callback?.Invoke(txt =>
            {
                TextValue = txt;
            });
        }

        public bool Allow
        {
            get=>_allow;
            set
            {
                if (_allow==value)
                {
                    return;
                }

                _allow = value;
                OnPropertyChanged();
            }
        }

        private Action<Action<string>> _actionCallback;

        public Action<Action<string>> Callback
        {
            get => _actionCallback;
            set 
            {
                if (Equals(Callback, value))
                {
                    return;
                }

                _actionCallback = value;
                OnPropertyChanged();
            }
        }

        private string _text;

        public string TextValue 
        {
            get => _text;
            set 
            {
                if (string.Equals(_text,value))
                {
                    return;
                }

                SetValue(ref _text, value, nameof(TextValue), ()=>
                {
                    // Raised with the field value and null-checked, so a row with no subscribers
                    // just stores the text.
                    TextChanged?.Invoke(_text);
                });
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Protected, so only subclasses can subscribe; AddWoItemInput exposes it to owners through
        /// ValueChanged.
        /// </summary>
        protected event Action<string> TextChanged;

        public AddWoItem()
        {

        }
    }

    /// <summary>
    /// Text-entry row (ItemType 1) whose ValueChanged delegate is kept subscribed to TextChanged.
    /// </summary>
    public class AddWoItemInput : AddWoItem
    {

        private Action<string> _changed;

        public AddWoItemInput()
        {
            ItemType = 1;
            Allow = false;
            
        }
        public Action<string> ValueChanged
        {
            get => _changed;
            set
            {
                if (Equals(ValueChanged,value))
                {
                    return;
                }

                // The previous delegate is detached first, so only the one assigned last receives
                // edits.
                TextChanged -= _changed;
                // Removing or adding a null delegate on an event does nothing, so the first
                // assignment and clearing to null need no special case.
                _changed = value;
                TextChanged += _changed;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Navigation row (ItemType 2) holding Back and Next commands supplied by the owner.
    /// </summary>
    public class AddWoItemButton : AddWoItem
    {
        public AddWoItemButton()
        {
            ItemType = 2;
            Allow = false;
        }

        private ICommand _backButton;

        public ICommand BackButton
        {
            get => _backButton;
            set 
            {
                if (Equals(_backButton, value))
                {
                    return;
                }

                _backButton = value;
                OnPropertyChanged();
            }
        }

        private ICommand _nextButton;

        public ICommand NextButton
        {
            get => _nextButton;
            set 
            {
                if (Equals(_nextButton, value))
                {
                    return;
                }

                _nextButton = value;
                OnPropertyChanged();
            }
        }


    }

    /// <summary>
    /// Toggle row (ItemType 3); ToggleChanged receives the stored flag when the toggle really
    /// changes.
    /// </summary>
    public class AddWoItemOption : AddWoItem
    {
        public AddWoItemOption()
        {
            ItemType = 3;
            Allow = false;
        }

        private bool _toggled;

        public bool IsToggled
        {
            get => _toggled;
            set 
            {
                if (_toggled == value)
                {
                    return;
                }

                SetValue(ref _toggled , value , nameof(IsToggled), ()=> 
                {
                    ToggleChanged?.Invoke(_toggled);
                });
                OnPropertyChanged();
            }
        }

        private Action<bool> _toggleChanged;

        public Action<bool> ToggleChanged
        {
            get => _toggleChanged;
            set 
            {
                if (Equals(ToggleChanged, value))
                {
                    return;
                }

                _toggleChanged = value;
                OnPropertyChanged();
            }
        }


    }
    #endregion
}
