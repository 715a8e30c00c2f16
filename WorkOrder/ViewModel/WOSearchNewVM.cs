/*
 * Drives the work-order search screen. The constructor builds a list of menu sections whose layout
 * depends on the role, and each row carries a command. A row's command either opens a filter,
 * advanced-edit or saved-query page, or hands a WoSearchModel back through OnBack and pops to the
 * root page. The page callbacks write shared state: SavedFilterParam, SearchAdvanced,
 * SearchKeyword, _selectedQuery and LastSearchType. GoCommand later reads that state to build the
 * returned search. SetData restores that state from an earlier search, and LoadCommand fills the
 * recently viewed section. Choosing a saved query loads its stored filter and converts it through
 * AssignSearchKeyword.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI.Fody.Helpers;
using jalneRo;
using jalneRo.Delegates;
using jalneRo.Forms;
using jalneRo.Model;
using WorkOrder.Delegates;
using WorkOrder.Model;
using WorkOrder.Services;
using WorkOrder.Views.SearchWorkOrder;
using Xamarin.Forms;

namespace WorkOrder.ViewModel
{
    /// <summary>
    /// View model behind the search page; the page binds Menus, EnableScroll, LoadCommand and
    /// SelectedItemCommand, and the caller listens to OnBack for the chosen search.
    /// </summary>
    public class WOSearchNewVM : WOViewModel
    {
        /// <summary>
        /// Sections of the menu in a fixed positional order; commands and SetData address rows as
        /// Menus[section][row], so reordering sections changes which rows they touch.
        /// </summary>
        private BindList<SearchWo> _menus;

        /// <summary>
        /// Cache of recently viewed searches; it is loaded from DBService on the first LoadCommand
        /// run and reused afterwards unless a new list is passed in.
        /// </summary>
        private BindList<WoSearchModel> _viewedQuery;

        public BindList<SearchWo> Menus
        {
            get { return _menus; }
            set
            {
                if (Equals(Menus, value))
                    return;
                SetValue(ref _menus, value);
                OnPropertyChanged(nameof(Menus));
            }
        }

        private bool _enableScroll = false;

        [Reactive]
        public bool EnableScroll
        {
            get { return _enableScroll; }
            set
            {
                if(_enableScroll == value)
                    return;
                _enableScroll = value;
                OnPropertyChanged(nameof(EnableScroll));
            }
        }

        /// <summary>
        /// Getter-only, so it is fixed in the constructor: true only for the Supervisor and Admin
        /// layout, and it selects which section indexes SetData and LoadCommand use.
        /// </summary>
        private bool ShowRecentlyQuery { get; }

        /// <summary>
        /// Expression-bodied, so each read of LoadCommand builds a new Command; the shared state
        /// lives in _viewedQuery, not in the command. A non-null argument replaces the cache. A
        /// null argument reuses the cache, or reads DBService only when nothing is cached yet.
        /// </summary>
        public ICommand LoadCommand => new Command<BindList<WoSearchModel>>(async obj =>
        {
            if (_viewedQuery == null || obj != null)
            {
                _viewedQuery = obj ?? await DBService.GetSavedQuery();
            }

            // With an empty list or the shorter layouts nothing is rebuilt, and section 3 keeps
            // whatever rows it had, initially just the header row from the constructor.
            if (ShowRecentlyQuery && _viewedQuery.Count > 0)
            {
                var query = new BindList<SearchWoMenu>
                {
                    new SearchWoMenu(3, "Recently Viewed Query :", false)
                };
                foreach (var model in _viewedQuery)
                {
                    // The title defaults to the saved query name, or an empty string when the
                    // model has no saved query; keyword searches show their keyword instead when
                    // it is non-null.
                    var title = $"{model.SearchSavedQuery?.QueryName ?? ""}";
                    if (model.SearchType == WOSearchType.BySearchKeyword)
                    {
                        title = model.SearchKeyword?.Keyword ?? title;
                    }
                    // Param carries the query ID as text, "-1" when no saved query is attached;
                    // e.g. QueryID 12 gives "12".
                    var param = $"{model.SearchSavedQuery?.QueryID ?? -1}";
                    // These rows have no ItemCommand and carry the model in ObjectParam, so
                    // SelectedItemCommand takes its type-3 branch and returns that model as the
                    // search.
                    query.Add(new SearchWoMenu(3, title, true)
                    {
                        Param = param,
                        ObjectParam = model
                    });
                }

                // Slot 3 is the recently viewed section; only the Supervisor and Admin menu layout
                // has five sections, and ShowRecentlyQuery is true only for that layout, so the
                // index exists whenever this line runs.
                Menus[3] = new SearchWo("", query);
            }
        });

        /// <summary>
        /// Restores the screen from an earlier search model. A null query skips the restore, but
        /// the role-based date default below still runs and may create a fresh filter.
        /// </summary>
        public void SetData(WoSearchModel query)
        {
            if (query != null)
            {
                SavedFilterParam = query.SearchFilterParam;
                SearchAdvanced = query.SearchAdvancedAction;
                SearchKeyword = query.SearchKeyword;
                TmpSearchSavedQuery = query.SearchSavedQuery;
                // The timer fires once after 800 ms because AutoReset is false, and Enabled = true
                // already starts it. System.Timers.Timer raises Elapsed on a thread-pool thread
                // unless a synchronizing object is set, so the menu writes below run off that
                // thread.
                var timer = new System.Timers.Timer(800) { AutoReset = false, Enabled = true };
                timer.Elapsed += (s, e) =>
                {
                    // In the five-section layout (Supervisor and Admin, the one that shows recently
                    // viewed queries), section 1 is Viewing Options and row 0 is Saved Query, so the
                    // selected query name shows as its detail.
                    if (Menus.Count > 1 && ShowRecentlyQuery)
                    {
                        Menus[1][0].RowDetail = query.SearchSavedQuery?.QueryName;
                    }
                    // The keyword row sits in section 2 of that layout and in section 1 of the
                    // shorter role layouts.
                    if (ShowRecentlyQuery)
                    {
                        // Fills the keyword row's Param so the restored keyword appears in the
                        // entry; a null SearchKeyword clears it.
                        Menus[2][0].Param = SearchKeyword?.Keyword;
                    }
                    else
                    {
                        Menus[1][0].Param = SearchKeyword?.Keyword;
                    }
                };
                timer.Start();
            }
            // For Supervisor and Admin, a stored date default above zero overrides the date range
            // restored from the query. A missing filter also gets one created with that default.
            if (Role == WORole.WORoleSupervisor || Role == WORole.WORoleAdmin)
            {
                // The stored default is a date-range ID as text, read with "0" as the fallback
                // when no preference exists.
                var defDateOpt = Utils.Utils.GetPreferences("FilterParamDefault", "0");
                int intVal;
                // Example: preference "2" parses to 2, so an existing filter gets DateRange.ID
                // "2". Preference "0" with an existing filter leaves it untouched. Preference "0"
                // with no filter creates one whose range is "All" with ID "0".
                if ((int.TryParse(defDateOpt, out intVal) && intVal > 0) || SavedFilterParam == null)
                {
                    if (SavedFilterParam == null)
                        SavedFilterParam = new SearchFilterParam();
                    if (SavedFilterParam.DateRange == null)
                    {
                        SavedFilterParam.DateRange = new SelectionModel() { Text = "All", IsSelected = true };
                    }
                    SavedFilterParam.DateRange.ID = defDateOpt.Coalesce("0");

                }
            }
        }

        private SearchSavedQuery _tmpSearchSavedQuery;

        /// <summary>
        /// Saved query restored by SetData; FillResult marks its ID as selected in the saved-query
        /// list alongside the current selection.
        /// </summary>
        private SearchSavedQuery TmpSearchSavedQuery
        {
            get { return _tmpSearchSavedQuery; }
            set
            {
                if(Equals(_tmpSearchSavedQuery, value))
                    return;
                _tmpSearchSavedQuery = value;
                OnPropertyChanged(nameof(TmpSearchSavedQuery));
            }
        }

        /// <summary>
        /// Raised with the chosen search model; the flag is true when a recently viewed row is
        /// picked and false from Go and Reset. The filter pages receive it too through
        /// SetActionCallback.
        /// </summary>
        public event Action<WoSearchModel, bool> OnBack;

        /// <summary>
        /// A row with an ItemCommand runs it with the row itself as parameter. Otherwise only a
        /// type-3 row carrying a WoSearchModel does anything, so the recently viewed header row is
        /// inert.
        /// </summary>
        public ICommand SelectedItemCommand => new Command<SearchWoMenu>(async obj =>
        {
            if (obj.ItemCommand != null)
            {
                obj.ItemCommand.Execute(obj);
            }
            else
            {
                if (obj.Type == 3)
                {
                    if (obj.ObjectParam is WoSearchModel model)
                    {
                        // Kept in woSearchSavedQuery so a later GoCommand reuses this model and
                        // its saved query instead of starting from an empty one.
                        woSearchSavedQuery = model;
                        woSearchSavedQuery.Role = Role;
                        OnBack?.Invoke(woSearchSavedQuery, true);
                        await PageService.PopToRootAsync(false);
                    }
                }
            }
        });

        /// <summary>
        /// Opens the filter page on the current SavedFilterParam, creating an empty one first so
        /// the page always gets an object to edit.
        /// </summary>
        private ICommand FilterParameterCommand => new Command<SearchWoMenu>(async obj =>
        {
            var searchFilter = new WOSearchFilterPage();
            searchFilter.SetActionCallback(OnBack);
            if (SavedFilterParam == null)
                SavedFilterParam = new SearchFilterParam();
            var defDateOpt = Utils.Utils.GetPreferences("FilterParamDefault", "0").Coalesce("0");
            if (defDateOpt != "0")
            {
                // Any non-zero preference overwrites the date range each time the page opens: "1",
                // "2" and "3" map to their ranges, and any other value, e.g. "5", falls back to
                // "All" with ID "0".
                SavedFilterParam.DateRange = defDateOpt switch
                {
                    "1" => new SelectionModel { ID = "1", Text = "This month", IsSelected = true },
                    "2" => new SelectionModel { ID = "2", Text = "Next 30 days", IsSelected = true },
                    "3" => new SelectionModel { ID = "3", Text = "Next 60 days", IsSelected = true },
                    _ => new SelectionModel { ID = "0", Text = "All", IsSelected = true }
                };
            }
            // When the page returns a filter, SearchAdvanced is rebuilt from only its approver and
            // statuses, so building, location or sort choices from an earlier advanced edit are
            // dropped.
            searchFilter.SetFilterParam(SavedFilterParam, (filterParam, updateDB) => {
                SavedFilterParam = filterParam;
                SearchAdvanced = new SearchAdvancedAction()
                {
                    Approver = SavedFilterParam?.Approver
                };
                SearchAdvanced.Status.AddRange(SavedFilterParam.Status, false);
            });
            await PageService.PushAsync(searchFilter);
            // Recorded so GoCommand stamps the keyword search with filter parameters as the last
            // page used.
            LastSearchType = WOSearchType.ByFilterParameter;
        });

        /// <summary>
        /// Opens the same page in advanced-edit mode on the current SearchAdvanced; the callback's
        /// flag asks for the result to be stored through DBService.
        /// </summary>
        private ICommand EditOptionCommand => new Command<SearchWoMenu>(async obj =>
        {
            var searchFilter = new WOSearchFilterPage();
            searchFilter.SetActionCallback(OnBack);
            searchFilter.SetEditParam(SearchAdvanced, async (editParam, updateDB) => {
                SearchAdvanced = editParam;
                if (updateDB && SearchAdvanced != null)
                {
                    await DBService.SaveAdvanceFilter(SearchAdvanced);
                }
                // The new filter keeps worker, date range and saved query from the previous filter
                // and takes approver, sort and statuses from the edited advanced options, so both
                // models stay in step.
                SavedFilterParam = new SearchFilterParam()
                {
                    Approver = SearchAdvanced?.Approver,
                    Worker = SavedFilterParam?.Worker,
                    DateRange = SavedFilterParam?.DateRange,
                    SavedQuery = SavedFilterParam?.SavedQuery,
                    SortBy = SearchAdvanced?.SortBy
                };
                SavedFilterParam.Status.AddRange(SearchAdvanced.Status, false);
            });
            await PageService.PushAsync(searchFilter);
            LastSearchType = WOSearchType.ByAdvanceSearch;
        });

        private SearchAdvancedAction _searchAdvanced;

        private SearchAdvancedAction SearchAdvanced
        {
            get { return _searchAdvanced; }
            set
            {
                if (Equals(_searchAdvanced, value))
                    return;
                _searchAdvanced = value;
                OnPropertyChanged(nameof(SearchAdvanced));
            }
        }

        /// <summary>
        /// Cache of the user's saved queries. SearchPage's data callback fills it, and it serves
        /// the ID lookups for selection and deletion.
        /// </summary>
        private BindList<QueryModel> _savedQuery;

        /// <summary>
        /// Currently chosen saved query; it is reset to null when the saved-query page exits
        /// without a choice.
        /// </summary>
        private QueryModel _selectedQuery;

        private WOSearchSavedQueryResults woSelectedQuery;

        /// <summary>
        /// Model handed back through OnBack by GoCommand and recently viewed selection; it is
        /// created lazily by GoCommand.
        /// </summary>
        private WoSearchModel woSearchSavedQuery;

        /// <summary>
        /// Pushes a SearchPage wired with three callbacks: one for the chosen item, or null on
        /// exit, one that supplies the list, and one that deletes an entry.
        /// </summary>
        private ICommand SavedQueryCommand => new Command<SearchWoMenu>(async obj =>
        {
            if (_savedQuery == null)
                _savedQuery = new BindList<QueryModel>();
            var searchQueryPage = new SearchPage(true, true, true, true, true);
            searchQueryPage.SetTitle("Saved Query").SetCallback(async result =>
            {
                //exit
                if (result == null)
                {
                    // On exit without a choice, the selection and the advanced and filter models
                    // are cleared. The Saved Query row is then replaced by a copy that keeps type,
                    // title, selectability, filters flag, command and param but drops its detail
                    // text.
                    _selectedQuery = null;
                    await AssignSearchKeyword(null);
                    var menu = Menus[1];
                    if (menu != null)
                    {
                        var selected = menu[0];
                        Menus[1][0] = new SearchWoMenu(selected.Type, selected.RowTitle, selected.CanSelectItem)
                        {
                            UseCurrentFilters = selected.UseCurrentFilters,
                            ItemCommand = selected.ItemCommand,
                            Param = selected.Param,
                            RowDetail = null
                        };
                    }
                    return;
                }
                // Result IDs are strings, so each cached ID is formatted for comparison and the
                // first match wins; with no match _selectedQuery keeps its previous value.
                foreach (var model in _savedQuery)
                {
                    if (result.ID.Equals(
                        $"{model.ID}"))
                    {
                        _selectedQuery = model;
                        break;
                    }
                }

                //call for top filter save query
                IsLoading = true;
                // Loads the stored filter of the chosen query. On failure only the loading flag is
                // cleared, leaving the previous filters in place.
                await DataService.GetFilterParamByQuery($"{_selectedQuery.ID}", Session, async (s, d, m) =>
                {
                    if(!s)
                    {
                        IsLoading = false;
                        return;
                    }
                    woSelectedQuery = d;
                    // A loaded result shows its query name as the Saved Query row's detail.
                    // AssignSearchKeyword runs either way, and a null result clears the advanced
                    // and filter models.
                    if (woSelectedQuery != null)
                    {
                        var menu = Menus[1];
                        if (menu != null)
                        {
                            var selected = menu[0];
                            Menus[1][0] = new SearchWoMenu(selected.Type, selected.RowTitle, selected.CanSelectItem)
                            {
                                UseCurrentFilters = selected.UseCurrentFilters,
                                ItemCommand = selected.ItemCommand,
                                Param = selected.Param,
                                RowDetail = woSelectedQuery.QueryName
                            };
                        }

                    }
                    await AssignSearchKeyword(woSelectedQuery);
                    IsLoading = false;
                });
            }).SetData(async (reload, result) => {
                // Builds the selectable list from the cache. A row is selected when its ID matches
                // the advanced query ID, falling back to _selectedQuery and then -1. It is also
                // selected when it matches TmpSearchSavedQuery. Example: no advanced options,
                // _selectedQuery ID 7 and restored query 4 mark rows 7 and 4.
                void FillResult()
                {
                    var list = new BindList<SelectionModel>();
                    foreach (var model in _savedQuery)
                    {
                        list.Add(new SelectionModel
                        {
                            ID = $"{model.ID}",
                            Text = model.QueryName,
                            IsSelected = model.ID == (SearchAdvanced?.QueryID ?? _selectedQuery?.ID ?? -1) || model.ID == (TmpSearchSavedQuery?.QueryID ?? -1)
                        });
                        if (model.ID == (SearchAdvanced?.QueryID ?? _selectedQuery?.ID ?? -1))
                        {
                            "exist".DebugPrint("SavedQuery");
                        }
                    }
                    result?.Invoke(list);
                }

                // The non-short-circuit | evaluates both sides; either an empty cache or an
                // explicit reload refetches. The cache is cleared before the fetch, and a failed
                // fetch hands null to the page.
                if (_savedQuery.IsEmpty | reload)
                {
                    _savedQuery.Clear();
                    await DataService.GetSavedQuery((s, d, m) => {
                        if (s)
                        {
                            _savedQuery.AddRange(d, false);
                            FillResult();
                        }
                        else
                            result?.Invoke(null);
                    }, Session);
                }else
                    FillResult();
            }).SetOnDelete(async (itemToDelete) =>
            {
                // Finds the cached position of the item to delete by comparing its string ID with
                // each formatted cached ID; -1 means it is not cached and nothing is sent.
                var index = -1;
                for (int i = 0; i < _savedQuery.Count; i++)
                {
                    var item = _savedQuery[i];
                    if (itemToDelete.ID.Equals($"{item.ID}"))
                    {
                        index = i;
                        break;
                    }
                }
                if (index > -1)
                {
                    IsLoading = true;
                    var itemToDel = _savedQuery[index];
                    // The index found before the call is used to remove the entry once the server
                    // reports success; the response body is deserialized only to be printed.
                    await DataService.DeleteSavedQuery(
                        itemToDel.ID, 
                        Session,
                        (s, json, m) => 
                        {
                            IsLoading = false;
                            if (s)
                            {
                                var rs = Newtonsoft.Json.JsonConvert.DeserializeObject<DeleteQueryResult>(json);
                                rs.DebugPrint(null);
                                _savedQuery.RemoveAt(index);
                            }
                            else
                            {
                                ShowMessage("Error occurred while deleting saved query.", "Error");
                            }
                    });
                }
            });
            await PageService.PushAsync(searchQueryPage);
            // Marks saved query as the last page used, for GoCommand's keyword search type.
            LastSearchType = WOSearchType.BySavedQuery;
        });

        private ICommand ResetCommand => new Command<SearchWoMenu>(async obj =>
        {
            // Admin and Supervisor reset to the same defaults; the Admin branch below, which also
            // resets the approver, is not reached. Any other role only pops back to root without
            // a callback.
            if (Role == WORole.WORoleAdmin || Role == WORole.WORoleSupervisor)
            {
                // Hands back a default advanced search: every filter ID "0", sort type and sort by
                // "1", IsDefault set and a saved query named "reset", with the flag false.
                OnBack?.Invoke(new WoSearchModel
                {
                    IsResetToDefaultView = true,
                    SearchType = WOSearchType.ByAdvanceSearch,
                    SearchAdvancedAction = new SearchAdvancedAction
                    {
                        Building = new BuildingModel { ID = "0" },
                        Location = new LocationModel { ID = "0" },
                        RequestedBy = new RequesterModel { ID = "0" },
                        AssignedTo = new WorkerModel { ID = 0 },
                        Category = new CategoryRequesterModel { ID = "0" },
                        ViewBy = new SelectionModel { ID = "0" },
                        SortType = new SelectionModel { ID = "1" }, // new to old
                        SortBy = new SelectionModel { ID = "1" },
                        IsDefault = true,
                        SavedQuery = new SearchSavedQuery { QueryName = "reset" }
                    }
                }, false);
            }else if (Role == WORole.WORoleAdmin)
            {
                OnBack?.Invoke(new WoSearchModel
                {
                    IsResetToDefaultView = true,
                    SearchType = WOSearchType.ByAdvanceSearch,
                    SearchAdvancedAction = new SearchAdvancedAction
                    {
                        Building = new BuildingModel { ID = "0" },
                        Location = new LocationModel { ID = "0" },
                        RequestedBy = new RequesterModel { ID = "0" },
                        AssignedTo = new WorkerModel { ID = 0 },
                        Category = new CategoryRequesterModel { ID = "0" },
                        ViewBy = new SelectionModel { ID = "0" },
                        SortType = new SelectionModel { ID = "1" }, // new to old
                        SortBy = new SelectionModel { ID = "1" },
                        IsDefault = true,
                        SavedQuery = new SearchSavedQuery { QueryName = "reset" },
                        Approver = new ApproverModel { ID = "0" }
                    }
                }, false);
            }
            // Every role pops to the root here, whether or not a reset model was sent.
            await PageService.PopToRootAsync(false);
        });

        /// <summary>
        /// Records which filter page was opened last; GoCommand copies it into the keyword's
        /// SearchType. Its backing field starts as BySearchKeyword.
        /// </summary>
        private WOSearchType LastSearchType
        {
            get { return _lastSearchType; }
            set
            {
                if(_lastSearchType == value)
                    return;
                _lastSearchType = value;
                OnPropertyChanged(nameof(LastSearchType));
            }
        }

        /// <summary>
        /// Runs from the keyword row; obj.Param holds the typed keyword, and the constructor sets
        /// UseCurrentFilters true on every keyword row.
        /// </summary>
        private ICommand GoCommand => new Command<SearchWoMenu>(async obj =>
        {
            if (woSearchSavedQuery == null)
                woSearchSavedQuery = new WoSearchModel();

            SearchSavedQuery sqr = null;
            if (woSearchSavedQuery != null && woSearchSavedQuery.SearchSavedQuery != null)
            {
                sqr = woSearchSavedQuery.SearchSavedQuery;
            }

            // Only a row without current filters forces a plain keyword search; otherwise the last
            // opened page stays as the search type.
            if (!obj.UseCurrentFilters)
            {
                LastSearchType = WOSearchType.BySearchKeyword;
            }

            // The outer search type is always keyword; the inner SearchKeyword.SearchType carries
            // which filter page the search builds on.
            woSearchSavedQuery.SearchType = WOSearchType.BySearchKeyword;
            
            // An existing SearchKeyword, such as one built by AssignSearchKeyword, is updated in
            // place and keeps its own advanced, saved query and filter links. Only a missing one
            // is built from the current state.
            if (SearchKeyword != null)
            {
                SearchKeyword.SearchWithinSelected = obj.UseCurrentFilters;
                SearchKeyword.Keyword = obj.Param;
                SearchKeyword.SearchType = LastSearchType;
            }
            woSearchSavedQuery.SearchKeyword = SearchKeyword ?? new SearchKeyword()
            {
                SearchWithinSelected = obj.UseCurrentFilters,
                Keyword = obj.Param,
                SearchAdvance = SearchAdvanced,
                SavedQuery = sqr,
                FilterParam = SavedFilterParam,
                SearchType = LastSearchType
            };
            woSearchSavedQuery.Role = Role;
            OnBack?.Invoke(woSearchSavedQuery, false);
            await PageService.PopToRootAsync(false);
        });

        private SearchFilterParam _filterParam;

        private SearchFilterParam SavedFilterParam
        {
            get { return _filterParam; }
            set
            {
                if(Equals(_filterParam, value))
                    return;
                _filterParam = value;
                OnPropertyChanged(nameof(SavedFilterParam));
            }
        }

        private SearchKeyword _searchKeyword;

        /// <summary>
        /// Public so callers can preset the keyword context; SetData, AssignSearchKeyword and
        /// GoCommand also write it.
        /// </summary>
        public SearchKeyword SearchKeyword
        {
            get { return _searchKeyword; }
            set
            {
                if(Equals(_searchKeyword, value))
                    return;
                _searchKeyword = value;
                OnPropertyChanged(nameof(SearchKeyword));
            }
        }

        /// <summary>
        /// Converts a saved query loaded from the server into SearchAdvanced, SavedFilterParam and
        /// SearchKeyword. A null result clears only the advanced and filter models and leaves
        /// SearchKeyword as it is.
        /// </summary>
        private async Task AssignSearchKeyword(WOSearchSavedQueryResults queryResult)
        {
            if (queryResult == null)
            {
                SearchAdvanced = null;
                SavedFilterParam = null;
                return;
            }

            var advance = new SearchAdvancedAction();

            if (!queryResult.Status.IsEmpty())
            {
                // Status arrives as an integer bit mask in text; a non-numeric value becomes -1
                // and yields no statuses. Each status whose code bit is set is added, in the order
                // checked here.
                var total = int.TryParse(queryResult.Status, out var intRes) ? intRes : -1; 
                var result = new BindList<WOStatus>();
                if (total > 0)
                {
                    if ((total & WOStatus.WOStatusCompleted.GetCode()) > 0)
                    {
                        result.Add(WOStatus.WOStatusCompleted);
                    }
                    if ((total & WOStatus.WOStatusCancelled.GetCode()) > 0)
                    {
                        result.Add(WOStatus.WOStatusCancelled);
                    }
                    if ((total & WOStatus.WOStatusOnHold.GetCode()) > 0)
                    {
                        result.Add(WOStatus.WOStatusOnHold);
                    }
                    if ((total & WOStatus.WOStatusApproved.GetCode()) > 0)
                    {
                        result.Add(WOStatus.WOStatusApproved);
                    }
                    if ((total & WOStatus.WOStatusInProgress.GetCode()) > 0)
                    {
                        result.Add(WOStatus.WOStatusInProgress);
                    }
                    if ((total & WOStatus.WOStatusAssigned.GetCode()) > 0)
                    {
                        result.Add(WOStatus.WOStatusAssigned);
                    }
                    if ((total & WOStatus.WOStatusNew.GetCode()) > 0)
                    {
                        result.Add(WOStatus.WOStatusNew);
                    }
                    if ((total & WOStatus.WOStatusFollowUpNeeded.GetCode()) > 0)
                    {
                        result.Add(WOStatus.WOStatusFollowUpNeeded);
                    }
                }
                // Statuses are copied only when fewer than the full status list are set, so a mask
                // with every status leaves advance.Status as constructed.
                if (result.Count < WOEnumUtils.WOStatusAsList().Count)
                {
                    advance.Status.AddRange(result, false);
                }
            }
            if (!queryResult.BuildingID.IsEmpty())
            {
                // The building is matched by ID from the full building list; locations are looked
                // up only inside the matched building, so no building means no location.
                var list = await DataService.GetBuildings(Session);
                foreach (var building in list)
                {
                    if (building.ID == queryResult.BuildingID)
                    {
                        advance.Building = building;
                        break;
                    }
                }
            }
            if (!queryResult.LocationID.IsEmpty() && advance.Building != null)
            {
                foreach (var location in advance.Building.Locations)
                {
                    if (location.ID == queryResult.LocationID)
                    {
                        advance.Location = location;
                        break;
                    }
                }
            }
            if(!queryResult.RequestedBy.IsEmpty())
            {
                var requesters = await DataService.GetRequester(Session);
                foreach (var requestor in requesters)
                {
                    if (requestor.ID == queryResult.RequestedBy)
                    {
                        advance.RequestedBy = requestor;
                        break;
                    }
                }
            }
            // Workers are fetched for the query's building; AssignedTo is text, so each worker ID
            // is formatted before comparison.
            async Task GetAssignee()
            {
                if(!queryResult.AssignedTo.IsEmpty())
                    await DataService.GetWorkers((s, assigned, m) => {
                        if (!s) return;
                        {
                            foreach (var assignedTo in assigned)
                            {
                                if (queryResult.AssignedTo == string.Format("{0}", assignedTo.ID))
                                {
                                    advance.AssignedTo = assignedTo;
                                    break;
                                }
                            }
                        }
                    }, Session, queryResult.BuildingID);
            }
            async Task GetCategory()
            {
                if(!queryResult.CategoryRequest.IsEmpty())
                    await DataService.GetCategoryRequest((s, category, m) => {
                        if (!s) return;
                        {
                            foreach (var categoryRequest in category)
                            {
                                if (categoryRequest.ID == queryResult.CategoryRequest)
                                {
                                    advance.Category = categoryRequest;
                                    break;
                                }
                            }
                        }
                    }, Session);
            }
            // The two lookups run one after the other. With ConfigureAwait(false) the rest of this
            // method, including the property setters that raise change notifications, may continue
            // on a thread-pool thread.
            await Task.Run(GetAssignee).ConfigureAwait(false);
            await Task.Run(GetCategory).ConfigureAwait(false);

            // ViewBy codes "1" to "4" map to their display options; any other value leaves ViewBy
            // unset.
            if (!queryResult.ViewBy.IsEmpty()) // filter by
            {
                if (queryResult.ViewBy == "1")
                {
                    advance.ViewBy = new SelectionModel { ID = "1", Text = "None", IsSelected = true };
                }
                else if (queryResult.ViewBy == "2")
                {
                    advance.ViewBy = new SelectionModel { ID = "2", Text = "#ID Range", IsSelected = true };
                }
                else if (queryResult.ViewBy == "3")
                {
                    advance.ViewBy = new SelectionModel { ID = "3", Text = "Status Date Range", IsSelected = true };
                }
                else if (queryResult.ViewBy == "4")
                {
                    advance.ViewBy = new SelectionModel { ID = "4", Text = "Occurrence Date Range", IsSelected = true };
                }
            }

            // Copies the ID range and date-range fields when present. A non-empty range ID turns
            // on UseContextRange, and codes "1" to "8" get a display object, e.g. "4" becomes
            // "This month". Other codes keep the ID without an object.
            var viewByModel = new WOViewByModel();
            if (!queryResult.WO_ID.IsEmpty())
            {
                viewByModel.WoID = queryResult.WO_ID;
            }
            if (!queryResult.WO_ID_From.IsEmpty())
            {
                viewByModel.WoIDFrom = queryResult.WO_ID_From;
            }
            if (!queryResult.WO_ID_TO.IsEmpty())
            {
                viewByModel.WoIDTo = queryResult.WO_ID_TO;
            }
            if (!queryResult.DateRangeID.IsEmpty())
            {
                viewByModel.ContextRange = queryResult.DateRangeID;
            }
            if (!queryResult.DateRangeStart.IsEmpty())
            {
                viewByModel.ContextFrom = queryResult.DateRangeStart;
            }
            if (!queryResult.DateRangeEnd.IsEmpty())
            {
                viewByModel.ContextTo = queryResult.DateRangeEnd;
            }
            if (!viewByModel.ContextRange.IsEmpty())
            {
                viewByModel.UseContextRange = true;
            }
            if(viewByModel.UseContextRange)
            {
                switch (viewByModel.ContextRange)
                {
                    case "1":
                        viewByModel.ContextRangeObj = new SelectionModel { ID = "1", Text = "This week", IsSelected = true };
                        break;
                    case "2":
                        viewByModel.ContextRangeObj = new SelectionModel { ID = "2", Text = "Next week", IsSelected = true };
                        break;
                    case "3":
                        viewByModel.ContextRangeObj = new SelectionModel { ID = "3", Text = "Last week", IsSelected = true };
                        break;
                    case "4":
                        viewByModel.ContextRangeObj = new SelectionModel { ID = "4", Text = "This month", IsSelected = true };
                        break;
                    case "5":
                        viewByModel.ContextRangeObj = new SelectionModel { ID = "5", Text = "Next month", IsSelected = true };
                        break;
                    case "6":
                        viewByModel.ContextRangeObj = new SelectionModel { ID = "6", Text = "Last month", IsSelected = true };
                        break;
                    case "7":
                        viewByModel.ContextRangeObj = new SelectionModel { ID = "7", Text = "Last 2 month", IsSelected = true };
                        break;
                    case "8":
                        viewByModel.ContextRangeObj = new SelectionModel { ID = "8", Text = "Last 3 month", IsSelected = true };
                        break;
                }
            }
            advance.ViewByModel = viewByModel;
            if (!queryResult.SortBy.IsEmpty())
            {
                // Sort "2" is Status and "3" is Requester/Date/Time; any other non-empty value
                // falls back to ID. Sort type "2" is oldest first, and everything else is newest
                // first.
                advance.SortBy = queryResult.SortBy switch
                {
                    "2" => new SelectionModel { ID = "2", Text = "Status", IsSelected = true },
                    "3" => new SelectionModel { ID = "3", Text = "Requester/Date/Time", IsSelected = true },
                    _ => new SelectionModel { ID = "1", Text = "ID", IsSelected = true }
                };
            }
            if (!queryResult.SortType.IsEmpty())
            {
                if (queryResult.SortType == "2")
                {
                    advance.SortType = new SelectionModel { ID = "2", Text = "Oldest to Newest", IsSelected = true };
                }else
                    advance.SortType = new SelectionModel { ID = "1", Text = "Newest to Oldest", IsSelected = true };
            }
            advance.IsDefault = queryResult.IsDefault;
            // A QueryID that does not parse becomes -1, the same marker the selection checks use
            // for no query.
            advance.SavedQuery = new SearchSavedQuery
            {
                QueryID = int.TryParse(queryResult.QueryID, out var q) ? q : -1,
                QueryName = queryResult.QueryName
            };

            SearchAdvanced = advance;
            // revert back to edit filter param model
            var filterParam = new SearchFilterParam
            {
                Approver = new ApproverModel{ ID = "0" },
                Worker = new StaffModel { ID = "0" },
                SavedQuery = advance.SavedQuery,
                SortBy = advance.SortBy
            };
            // The rebuilt filter sets approver and worker to ID "0" and has no date range; only
            // saved query, sort and statuses carry over from the advanced options.
            filterParam.Status.AddRange(advance.Status, false);
            SavedFilterParam = filterParam;
            // The keyword's saved query comes from _selectedQuery rather than from the loaded
            // result, with -1 and a null name when nothing is selected.
            SearchKeyword = new SearchKeyword
            {
                SavedQuery = new SearchSavedQuery
                {
                    QueryID = _selectedQuery?.ID ?? -1,
                    QueryName = _selectedQuery?.QueryName
                },
                SearchAdvance = advance,
                FilterParam = SavedFilterParam
            };
        }

        /// <summary>
        /// Role is read from the base view model during construction, so the layout and
        /// ShowRecentlyQuery are fixed for this instance's lifetime.
        /// </summary>
        public WOSearchNewVM()
        {
            Title = "Search Work Order";
            var menus = new BindList<SearchWo>();
            ShowRecentlyQuery = false;
            // The menu layout depends on the role. Other code indexes Menus by position, so the
            // order here must match: Supervisor and Admin use five sections, Worker two, and others
            // three.
            switch (Role)
            {
                case WORole.WORoleSupervisor:
                case WORole.WORoleAdmin:
                    menus.Add(new SearchWo("Filter by Parameters", new BindList<SearchWoMenu> {
                        new SearchWoMenu(1, "Filter parameters", true)
                        {
                            ItemCommand = FilterParameterCommand
                        }
                    }));
                    menus.Add(new SearchWo("Viewing Options", new BindList<SearchWoMenu>
                    {
                        new SearchWoMenu(1, "Saved Query", true)
                        {
                            ItemCommand = SavedQueryCommand
                        },
                        new SearchWoMenu(1, "Edit viewing options", true)
                        {
                            ItemCommand = EditOptionCommand
                        }
                    }));
                    menus.Add(new SearchWo("Search by Keyword", new BindList<SearchWoMenu>
                    {
                        new SearchWoMenu(2, "",false)
                        {
                            ItemCommand = GoCommand,
                            UseCurrentFilters = true
                        }
                    }));
                    // Placeholder header for the recently viewed section; LoadCommand replaces
                    // this whole section when there are entries.
                    menus.Add(new SearchWo("", new BindList<SearchWoMenu>{new SearchWoMenu(3, "Recently Viewed Query :", false)}));
                    // Type-4 row whose command sends the default-view reset; in this layout it is
                    // section 4.
                    menus.Add(new SearchWo("", new BindList<SearchWoMenu>{new SearchWoMenu(4, "", true) { ItemCommand = ResetCommand} }));

                    // Only this five-section layout turns scrolling on, and the other layouts turn
                    // it off.
                    EnableScroll = true;
                    ShowRecentlyQuery = true;
                    break;
                case WORole.WORoleWorker:
                    menus.Add(new SearchWo("Filter by Parameters", new BindList<SearchWoMenu> {
                        new SearchWoMenu(1, "Filter parameters", true)
                        {
                            ItemCommand = FilterParameterCommand
                        }
                    }));
                    menus.Add(new SearchWo("Search by Keyword", new BindList<SearchWoMenu>
                    {
                        new SearchWoMenu(2, "",false)
                        {
                            ItemCommand = GoCommand,
                            UseCurrentFilters = true
                        }
                    }));
                    EnableScroll = false;
                    break;
                default:
                    menus.Add(new SearchWo("Filter by Parameters", new BindList<SearchWoMenu> {
                        new SearchWoMenu(1, "Filter parameters", true)
                        {
                            ItemCommand = FilterParameterCommand
                        }
                    }));
                    menus.Add(new SearchWo("Search by Keyword", new BindList<SearchWoMenu>
                    {
                        new SearchWoMenu(2, "",false)
                        {
                            ItemCommand = GoCommand,
                            UseCurrentFilters = true
                        }
                    }));
                    // In the three-section layout the reset row is section 2, and no recently
                    // viewed section exists.
                    menus.Add(new SearchWo("", new BindList<SearchWoMenu>{new SearchWoMenu(4, "", true) { ItemCommand = ResetCommand} }));
                    EnableScroll = false;
                    break;
            }

            // Assigned once after the switch, so a single change notification carries the finished
            // layout.
            Menus = menus;
        }

        /// <summary>
        /// Starting value: until a filter page is opened, GoCommand records a plain keyword search.
        /// </summary>
        private WOSearchType _lastSearchType = WOSearchType.BySearchKeyword;
    }
}
