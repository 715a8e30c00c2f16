/*
 * View model for a searchable single-selection list. MData holds every loaded row; Selections is
 * what the list shows, either MData itself or a filtered or rebuilt copy, and Selected tracks the
 * chosen row. A SetData overload must be called before IsRefreshing is set true, because the
 * refresh calls the stored loader and passes its rows to the private SetData. Taps toggle
 * selection and consult the Callbacks event to pop or push pages; on Android, a long press starts
 * an action mode that greys rows for deletion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

using jalneRo.Delegates;
using jalneRo.Forms;
using jalneRo.Model;

namespace jalneRo.ViewModel
{
    public class SearchPageVM : rViewModel
    {
        private bool _enablePullRefresh, _useSearch, _useActionMode, _refreshing;
        private BindList<SelectionModel> _models;
        private bool _updateSource;
        private SelectionModel _selected;
        private bool _endActionMode;

        /// <summary>
        /// Full, sorted result of the last load; search filtering and deletion both work from this
        /// list.
        /// </summary>
        private BindList<SelectionModel> MData { get; }

        public bool SortByName { get; set; }

        public bool EnableSorting { get; set; }

        public SearchPageVM()
        {
            SortByName = true;
            EnableSorting = true;
            MData = new BindList<SelectionModel>();
            ActionSelected = new BindList<SelectionModel>();
            Selections = MData;
            IsInit = true;
        }

        private bool IsInit { get; set; }

        public bool EnablePullRefresh
        {
            get => _enablePullRefresh;
            set => SetValue(ref _enablePullRefresh, value);
        }

        public bool UseSearchBar
        {
            get => _useSearch;
            set => SetValue(ref _useSearch, value);
        }

        public bool UseContextAction
        {
            get => _useActionMode;
            set => SetValue(ref _useActionMode, value);
        }

        public bool IsRefreshing
        {
            get => _refreshing;
            // The action runs the load when refreshing turns on: Selections is cleared, then the
            // loader chosen by the last SetData overload is called with false on the first load
            // and true on later ones.
            set => SetValue(ref _refreshing, value,async () =>
            {
                if (_refreshing)
                {
                    Selections.Clear();
                    if (UseNew)
                    {
                        CollectData?.Invoke(!IsInit, SetData);
                    }
                    else
                    {
                        SetData(await GetData.Invoke(!IsInit));
                    }
                    IsInit = false;
                }
            });
        }

        /// <summary>
        /// Replaces MData with the loaded rows, ordered by Text when SortByName is set or by ID
        /// otherwise, unless EnableSorting is off; null data leaves MData empty. Resetting
        /// Selections drops any search filter, and IsRefreshing is turned off to end
        /// pull-to-refresh.
        /// </summary>
        private void SetData(BindList<SelectionModel> data)
        {
            MData.Clear();
            if (data != null)
            {
                IEnumerable<SelectionModel> items = EnableSorting ? data.OrderBy(p => SortByName ? p.Text : p.ID) : data.AsEnumerable();
                MData.AddRange(items, false);
            }
            Selections = MData;
            if (IsRefreshing)
                IsRefreshing = false;
        }

        private Func<bool,Task<BindList<SelectionModel>>> GetData { get; set; }

        public void SetData(Func<bool,Task<BindList<SelectionModel>>> getData)
        {
            GetData = getData;
            UseNew = false;
        }

        private bool UseNew { get; set; }

        private SearchPageDelegate CollectData { get; set; }

        public void SetData(SearchPageDelegate getData)
        {
            CollectData = getData;
            UseNew = true;
        }

        /// <summary>
        /// On iOS the command parameter is the row to delete; on other platforms it is the row held
        /// in action mode. Deleting the selected row is refused with a message. OnDelete runs
        /// before the row leaves MData, then Selections is rebuilt from MData, which also clears
        /// any search filter, and action mode ends.
        /// </summary>
        public ICommand OnDeleteCommand
        {
            get => new Command<SelectionModel>(model =>
            {
                var current = Device.RuntimePlatform == Device.iOS ? model : ActionSelected[0];
                if (current.IsSelected)
                {
                    ShowMessage("Cannot delete selected query");
                    return;
                }
                OnDelete?.Invoke(current);
                MData.Remove(current);
                Selections = new BindList<SelectionModel>(MData);
                ActionModeEnded = true;
            });
        }

        public event Action<SelectionModel> OnDelete;

        /// <summary>
        /// Invoked on each tap with the tapped row, or with null when the tap deselected it. With
        /// several handlers, only the last handler's result is used.
        /// </summary>
        public event Func<SelectionModel, KeyValuePair<SelectionItemAction, ISearchPageCallback>> Callbacks;

        #region Selection Handling

        public BindList<SelectionModel> Selections
        {
            get => _models;
            set
            {
                // Every assignment turns _updateSource off, so selection changes sync rows only
                // after a tap sets it again. If nothing is selected yet, the first row with
                // IsSelected becomes Selected; for rows A (off), B (on) and C (on), that is B.
                SetValue(ref _models, value);
                _updateSource = false;
                _models.ToList().ForEach(obj => {
                    if (Selected == null)
                        Selected = obj.IsSelected ? obj : null;
                });
            }
        }

        public SelectionModel Selected
        {
            get => _selected;
            // Only after a tap (_updateSource) does setting a row make it the single selected row
            // in MData, matched by ID, or clear every row when it is no longer selected. If
            // Selections is a shorter, filtered list, its rows get the same marks and it is
            // rebuilt from itself; otherwise it is rebuilt from MData.
            set
            {
                _selected = value;
                if (_updateSource && _selected != null)
                {
                    foreach (var item in MData)
                    {
                        item.IsSelected = item.ID == _selected.ID && _selected.IsSelected;
                    }
                    if((Selections?.Count ?? 0) < MData.Count)
                    {
                        if(Selections != null)
                            foreach (var item in Selections)
                            {
                                item.IsSelected = item.ID == _selected.ID && _selected.IsSelected;
                            }
                        Selections = new BindList<SelectionModel>(Selections ?? new BindList<SelectionModel>());
                    }
                    else
                    {
                        Selections = new BindList<SelectionModel>(MData);
                    }
                }
            }
        }
        #endregion

        #region ActionMode Handling
        private bool ActionModeStarted { get; set; }

        public ICommand StartActionModeCommand
        {
            // obj.Position indexes the displayed Selections list, not MData. Starting clears any
            // previously held row, holds and greys the pressed row, then raises
            // OnActionModeStarted; stopping turns every row white.
            get => new Command<ActionModeModel>(obj => {
                ActionModeStarted = obj.Started;
                ActionSelected.Clear();
                if (ActionModeStarted)
                {
                    var current = Selections[obj.Position];
                    ActionSelected.Add(current);
                    UpdateActionSelectedView(current);
                    // Holding the grey row again ended action mode above, so it is not restarted.
                    if (!ActionModeStarted)
                        return;
                    OnActionModeStarted?.Invoke();
                    ActionModeEnded = false;
                }
                else
                {
                    UpdateActionSelectedView(null);
                    ActionModeEnded = true;
                }
            });
        }

        public bool ActionModeEnded
        {
            get => _endActionMode;
            // The action keeps ActionModeStarted the opposite of this flag, so the tap and delete
            // commands see when action mode ends.
            set => SetValue(ref _endActionMode , value,() =>
            {
                ActionModeStarted = !value;
                
            });
        }

        private BindList<SelectionModel> ActionSelected { get; }

        /// <summary>
        /// Walks the displayed rows, comparing by ID: the matching row toggles between grey and
        /// white, and turning it white ends action mode. Every other row, or all rows when selected
        /// is null, turns white.
        /// </summary>
        private void UpdateActionSelectedView(SelectionModel selected)
        {
            foreach (var item in Selections)
            {
                if (selected != null && item.ID == selected.ID)
                {
                    if (item.BGColor == Color.Gray.GetHexString())
                    {
                        ActionModeEnded = true;
                        item.BGColor = Color.White.GetHexString();
                    }
                    else
                    {
                        item.BGColor = Color.Gray.GetHexString();
                    }
                }
                else
                {
                    item.BGColor = Color.White.GetHexString();
                }
            }
        }

        public event Action OnActionModeStarted;

        public ICommand EndActionMode
        {
            get => new Command(() =>
            {
                ActionSelected.Clear();
                UpdateActionSelectedView(null);
                ActionModeEnded = true;
            });
        }
        #endregion

        #region Cell Tap

        public ICommand SelectedItemCommand
        {
            get => new Command<SelectionModel>(async o =>
            {
                // During Android action mode with context actions enabled, a tap moves the grey
                // highlight to the tapped row instead of selecting it.
                if(UseContextAction && Device.RuntimePlatform == Device.Android && ActionModeStarted)
                {
                    ActionSelected.Clear();
                    ActionSelected.Add(o);
                    UpdateActionSelectedView(o);
                }
                else
                {
                    if (Selected?.ID == o.ID && o.IsSelected)
                    {
                        o.IsSelected = false;
                    }else
                    {
                        o.IsSelected = true;
                    }
                    var action = Callbacks?.Invoke(o.IsSelected ? o : null);
                    // Back pops this page only when the row was just selected. Push with
                    // PushedItem marks only this row as selected in MData, subscribes a pop to the
                    // pushed page's Callback, hands it the row and pushes the Value object as a
                    // Page. Push without PushedItem just pops.
                    if (action?.Key == SelectionItemAction.Back && o.IsSelected)
                    {
                        await PageService.PopAsync(false);
                    }else if(action?.Key == SelectionItemAction.Push)
                    {
                        var page = action?.Value;
                        if (page.PushedItem)
                        {
                            foreach (var item in MData)
                            {
                                if (item.ID == o.ID)
                                    item.IsSelected = true;
                                else
                                    item.IsSelected = false;
                            }
                            Selections = new BindList<SelectionModel>(MData);
                            page.Callback += async () => await PageService.PopAsync(false);
                            page.SelectedItem = o;
                            await PageService.PushAsync(page as Page, false, true);
                        }
                        else
                            await PageService.PopAsync(false);
                    }
                    // Set last so that the Selected setter syncs IsSelected across MData and
                    // Selections for this tap.
                    _updateSource = true;
                    Selected = o;
                }
            });
        }
        #endregion

        #region Search Handling

        public ICommand SearchTextChangedCommand
        {
            // Blank text restores the full MData. Otherwise the rows whose Text contains the text,
            // ignoring case, are shown; "ap" keeps "Apple" and "Grape". When nothing matches, a
            // single IsEmpty row is shown, which SearchPageSelector draws with EmptyTemplate.
            get => new Command<string>(s =>
            {
                if (string.IsNullOrWhiteSpace(s))
                {
                    Selections = MData;
                    return;
                }
                var data = MData.Where(obj => obj?.Text?.ToLower().Contains(s?.ToLower()) ?? false).ToBindList(new BindList<SelectionModel>());
                if (data.IsEmpty)
                {
                    data.Add(new SelectionModel() { IsEmpty = true });
                }
                Selections = data;
            });
        }

        #endregion
    }
}
