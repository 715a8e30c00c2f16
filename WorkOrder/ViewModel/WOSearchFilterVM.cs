/*
 * Holds the state behind a work-order search screen that runs in one of two modes, a
 * role-dependent parameter filter or an advanced search. A caller sets the mode with
 * SetSearchType, then loads saved values and registers an update callback with SetFilterParam or
 * SetEditParam. Each row of ViewingParams opens a picker page whose callbacks write one private
 * selection and call UpdateItemsBinding, which fills missing defaults and rebuilds every row from
 * scratch. GoCommand turns the selections into a query through UpdateQuery, hands it to the
 * registered callback, returns to the root page and raises Callback. Role decides which selections
 * are shown, restored and sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using WorkOrder.Delegates;
using WorkOrder.Model;
using jalneRo;
using jalneRo.Forms;
using jalneRo.Model;
using WorkOrder.Utils;
using WorkOrder.Views.SearchWorkOrder;
using Preferences = WorkOrder.Utils.Utils;
using Xamarin.Forms;

namespace WorkOrder.ViewModel
{
    /// <summary>
    /// Every selection lives in a private property, so the view sees only the ViewingParams rows,
    /// the two commands, SearchType and the Callback event.
    /// </summary>
    public class WOSearchFilterVM : WOViewModel
    {
        /// <summary>
        /// ViewingParams is created once here and never replaced, because the collection
        /// synchronization below is registered on this one instance.
        /// </summary>
        public WOSearchFilterVM()
        {
            ViewingParams = new BindList<ViewingModel>();
            // Registers the list with Xamarin.Forms together with a new lock object and the
            // CollectionSync callback, so the binding engine goes through that callback when it
            // touches the rows from another thread.
            BindingBase.EnableCollectionSynchronization(ViewingParams, new object(), CollectionSync);
        }

        #region set Search Type

        /// <summary>
        /// Call this before SetFilterParam or SetEditParam, because both read SearchType to pick
        /// the IsDefault source and UpdateItemsBinding chooses its rows by it. A value other than
        /// the two listed leaves Title as it was.
        /// </summary>
        public void SetSearchType(WOSearchType searchType)
        {
            SearchType = searchType;
            switch (searchType)
            {
                case WOSearchType.ByFilterParameter:
                    Title = "Filter by Parameters";
                    break;
                case WOSearchType.ByAdvanceSearch:
                    Title = "Viewing Parameters";
                    break;
            }
        }

        private WOSearchType _searchType;

        /// <summary>
        /// Raises a change only when the value really differs.
        /// </summary>
        public WOSearchType SearchType
        {
            get => _searchType;
            set
            {
                if (_searchType == value) return;
                _searchType = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Result Callback

        /// <summary>
        /// Raised by GoCommand after the navigation back to the root page has finished; the second
        /// argument is always false there.
        /// </summary>
        public event Action<WoSearchModel, bool> Callback;
        
        /// <summary>
        /// Loads a saved parameter filter into the selections and keeps the callback that
        /// UpdateQuery will use for this mode. Each saved field that is null leaves the current
        /// selection in place, because of the ?? fallbacks.
        /// </summary>
        public void SetFilterParam(SearchFilterParam filterParam, Action<SearchFilterParam, bool> onFilterParamUpdate)
        {
            OnFilterParamUpdate = onFilterParamUpdate;

            // A null argument becomes an empty filter, so the field reads below cannot fail on
            // null.
            FilterParam = filterParam ?? new SearchFilterParam();
            // Supervisors and every role other than Requester or Admin restore approver and worker.
            // Requesters restore approver and sort order. Requesters and Admins both restore the
            // date range.
            if (Role == WORole.WORoleSupervisor)
            {
                SelectedApprover = FilterParam.Approver ?? SelectedApprover;
                SelectedWorker = FilterParam.Worker ?? SelectedWorker;
            }
            else if (Role == WORole.WORoleRequester || Role == WORole.WORoleAdmin)
            {
                if (Role == WORole.WORoleRequester)
                {
                    SelectedApprover = FilterParam.Approver ?? SelectedApprover;
                    SortedBy = FilterParam.SortBy ?? SortedBy;
                }
                DateRange = FilterParam.DateRange ?? DateRange;
                // A date range other than "0" ("All") marks the filter as the default view; none
                // chosen yet (a requester's first filter) counts as "All".
                if ((DateRange?.ID ?? "0") != "0")
                    IsDefault = true;
            }
            else
            {
                SelectedApprover = FilterParam.Approver ?? SelectedApprover;
                SelectedWorker = FilterParam.Worker ?? SelectedWorker;
            }
            
            // The saved statuses are copied into WOStatuses for every role, including supervisors,
            // who get no Status row and whose query does not take this list.
            UpdateStatus(FilterParam.Status);
            
            // This branch can only raise IsDefault, never lower it. Example: an admin whose saved
            // DateRange has ID "1" already has IsDefault true, so the saved IsDefault flag is not
            // consulted.
            if (!IsDefault)
            {
                IsDefault = SearchType switch
                {
                    WOSearchType.ByFilterParameter => FilterParam?.IsDefault ?? false,
                    WOSearchType.ByAdvanceSearch => FilterAdvance?.IsDefault ?? false,
                    _ => false
                };
            }

            // Runs last so that SetDefaultValue fills any sort, status or view-by still missing
            // and the rows show the restored values.
            UpdateItemsBinding();
        }

        /// <summary>
        /// Backing field for the parameter-filter callback; it stays null until SetFilterParam
        /// runs, and UpdateQuery then skips the call.
        /// </summary>
        private Action<SearchFilterParam, bool> _onFilterParamUpdate;

        private Action<SearchFilterParam, bool> OnFilterParamUpdate
        {
            get => _onFilterParamUpdate;
            set
            {
                // Delegate equality compares target and method, so registering the same handler
                // again raises no change.
                if (Equals(OnFilterParamUpdate, value)) return;
                _onFilterParamUpdate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Backing field for the advanced-search callback set by SetEditParam; a null value means
        /// UpdateQuery builds the query without reporting it.
        /// </summary>
        private Action<SearchAdvancedAction, bool> _onEditParamUpdate;

        private Action<SearchAdvancedAction, bool> OnEditParamUpdate
        {
            get => _onEditParamUpdate;
            set
            {
                if (Equals(OnEditParamUpdate, value)) return;
                _onEditParamUpdate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Loads a saved advanced search into the selections and keeps its callback; as in
        /// SetFilterParam, null saved fields keep the current selection.
        /// </summary>
        public void SetEditParam(SearchAdvancedAction searchAdvanced, Action<SearchAdvancedAction, bool> onEditParamUpdate)
        {
            OnEditParamUpdate = onEditParamUpdate;

            FilterAdvance = searchAdvanced ?? new SearchAdvancedAction();

            SelectedBuilding = FilterAdvance.Building ?? SelectedBuilding;
            SelectedLocation = FilterAdvance.Location ?? SelectedLocation;
            SelectedRequester = FilterAdvance.RequestedBy ?? SelectedRequester;
            SelectedAssigned = FilterAdvance.AssignedTo ?? SelectedAssigned;
            SelectedCategoryRequester = FilterAdvance.Category ?? SelectedCategoryRequester;

            // View-by is replaced only when both its choice and its detail model were saved;
            // otherwise the current ViewedBy stays, or SetDefaultValue later sets "None".
            if (FilterAdvance.ViewBy != null && FilterAdvance.ViewByModel != null)
            {
                ViewedBy = new ViewedBy
                {
                    By = searchAdvanced.ViewBy,
                    Model = searchAdvanced.ViewByModel
                };
            }
            SortedBy = FilterAdvance.SortBy ?? SortedBy;
            SortType = FilterAdvance.SortType ?? SortType;
            
            // Unlike SetFilterParam, the flag is assigned without a guard, so a saved false clears
            // an earlier true.
            IsDefault = SearchType switch
            {
                WOSearchType.ByFilterParameter => FilterParam?.IsDefault ?? false,
                WOSearchType.ByAdvanceSearch => FilterAdvance?.IsDefault ?? false,
                _ => false
            };

            // Taken as saved, even null, so a name typed for an earlier query does not carry over.
            QueryName = FilterAdvance.QueryName;

            // Status copy first, then the rebuild, so the Status row reads the restored list.
            UpdateStatus(FilterAdvance.Status);
            UpdateItemsBinding();
        }

        /// <summary>
        /// The query UpdateQuery built most recently; GoCommand reads it right after calling
        /// UpdateQuery.
        /// </summary>
        private SelectedFilter _selectedQuery;

        private SelectedFilter SelectedQuery
        {
            get => _selectedQuery;
            set
            {
                if (Equals(_selectedQuery, value)) return;
                _selectedQuery = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Pairs a search type with the query object of that type; UpdateQuery fills only one of
        /// the two, so the other stays null.
        /// </summary>
        internal class SelectedFilter
        {
            public WOSearchType SearchType { get; set; }
            public SearchAdvancedAction SearchAdvance { get; set; }
            public SearchFilterParam FilterParam { get; set; }
        }
        
        /// <summary>
        /// Builds a fresh query object from the current selections, stores it in SelectedQuery and
        /// passes it to the callback for the active search type. If SearchType is neither
        /// ByFilterParameter nor ByAdvanceSearch, nothing is built and SelectedQuery keeps its previous
        /// value.
        /// </summary>
        public void UpdateQuery(bool updateDB)
        {
            if (SearchType == WOSearchType.ByFilterParameter)
            {
                #region ParamSearch

                // Approver is sent for every role, matching the Approver row that every role sees
                // in this mode.
                var searchFilterParam = new SearchFilterParam
                {
                    Approver = SelectedApprover
                };

                // Requesters have no Worker row, so no worker is sent for them.
                if (Role != WORole.WORoleRequester)
                {
                    searchFilterParam.Worker = SelectedWorker;
                }

                // Supervisors have no Status row, so their query keeps whatever status list a new
                // SearchFilterParam starts with.
                if (Role != WORole.WORoleSupervisor)
                {
                    searchFilterParam.Status.Clear();
                    searchFilterParam.Status.AddRange(WOStatuses);
                }

                // Date range, sort and the default flag go out only for the roles that have those
                // rows; for any other role IsDefault is left at the new object's value.
                if (Role == WORole.WORoleRequester || Role == WORole.WORoleAdmin)
                {
                    searchFilterParam.DateRange = DateRange;
                    if (Role == WORole.WORoleRequester)
                        searchFilterParam.SortBy = SortedBy;
                    searchFilterParam.IsDefault = IsDefault;
                }

                SelectedQuery = new SelectedFilter
                {
                    SearchType = SearchType,
                    FilterParam = searchFilterParam,
                };
                
                // updateDB is handed straight to the caller's callback; GoCommand passes true.
                OnFilterParamUpdate?.Invoke(searchFilterParam, updateDB);
                
                #endregion
            }
            else if (SearchType == WOSearchType.ByAdvanceSearch)
            {
                #region AdvanceSearch
                
                // ViewedBy is dereferenced here, which relies on it being non-null;
                // SetDefaultValue guarantees that once UpdateItemsBinding has run, as it does at
                // the end of SetEditParam.
                var searchAdvanced = new SearchAdvancedAction
                {
                    Building = SelectedBuilding,
                    Location = SelectedLocation,
                    RequestedBy = SelectedRequester,
                    AssignedTo = SelectedAssigned,
                    Category = SelectedCategoryRequester,
                    SortBy = SortedBy,
                    SortType = SortType,
                    IsDefault = IsDefault,
                    ViewBy = ViewedBy.By,
                    ViewByModel = ViewedBy.Model,
                    Approver = SelectedApprover
                };
                // The status list is replaced by a copy of the current selection rather than
                // sharing WOStatuses itself.
                searchAdvanced.Status.Clear();
                searchAdvanced.Status.AddRange(WOStatuses);
                // A new saved-query wrapper is built on every call, carrying only the current
                // name.
                searchAdvanced.SavedQuery = new SearchSavedQuery {QueryName = QueryName};

                SelectedQuery = new SelectedFilter
                {
                    SearchType = SearchType,
                    SearchAdvance = searchAdvanced
                };
                
                // Same pass-through of updateDB as in the parameter branch.
                OnEditParamUpdate?.Invoke(searchAdvanced, updateDB);
                #endregion
            }
        }

        #endregion
        
        #region Command

        /// <summary>
        /// The getter creates a new Command on every read; all of them act on this same view model.
        /// </summary>
        public ICommand GoCommand => new Command(async () =>
        {
            // Runs first so SelectedQuery reflects the current selections before it is read below.
            UpdateQuery(true);
            if (SearchType == WOSearchType.ByFilterParameter)
            {
                var filter = new WoSearchModel
                {
                    SearchFilterParam = SelectedQuery.FilterParam,
                    SearchType = SelectedQuery.SearchType,
                    Role = Role
                };
                // Stores the filter's DateRangeID under this key only when the filter is marked
                // default, and otherwise "0", the same ID the date-range list uses for "All".
                Preferences.SetPreferences("FilterParamDefault", filter.SearchFilterParam.IsDefault ? filter.SearchFilterParam.DateRangeID : "0");
                // Navigation back to the root is awaited before Callback is raised, so listeners
                // run after the page stack has been unwound.
                await PageService.PopToRootAsync();
                Callback?.Invoke(filter, false);
            }
            else if (SearchType == WOSearchType.ByAdvanceSearch)
            {
                // An advanced query set as default must carry a name; without one the page stays
                // open with a message and Callback is not raised.
                if (SelectedQuery.SearchAdvance.IsDefault && SelectedQuery.SearchAdvance.QueryName.IsEmpty())
                {
                    ShowMessage("Query name is required if you set it as default.");
                    return;
                }
                await PageService.PopToRootAsync();
                Callback?.Invoke(
                    new WoSearchModel
                    {
                        Role = Role,
                        SearchAdvancedAction = SelectedQuery.SearchAdvance,
                        SearchType = SelectedQuery.SearchType,
                    }, false);
            }
        });
        #endregion

        #region Viewing Params

        /// <summary>
        /// Rows shown on the screen; UpdateItemsBinding replaces their contents, never the list
        /// itself.
        /// </summary>
        public BindList<ViewingModel> ViewingParams { get; }

        /// <summary>
        /// Opens the picker that matches a tapped row's ID; the IDs are assigned in
        /// UpdateItemsBinding and must stay in step with the cases below.
        /// </summary>
        public ICommand ViewingItemSelectedCommand => new Command<ViewingModel>(async (ViewingModel o) =>
        {
            // Rows not marked as data are ignored here; rows 10 and 11 have no case and change
            // state through their own SelectedChanged and ValueChanged handlers instead.
            if (o.IsData)
            {
                switch (o.ID)
                {
                    case 1:
                        await ChooseStatus();
                        break;
                    case 2:
                        await ChooseBuildings();
                        break;
                    case 3:
                        await ChooseLocations();
                        break;
                    case 4:
                        await ChooseRequestedBy();
                        break;
                    case 5:
                        await ChooseAssignedTo();
                        break;
                    case 6:
                        await ChooseCategory();
                        break;
                    case 7:
                        await ChooseViewBy();
                        break;
                    // Rows 8 and 14 open the same picker; the row's ByRange flag chooses the list.
                    // Row 14 is built with ByRange true and shows date ranges, while row 8 is not
                    // and shows sort orders.
                    case 8:
                        await ChooseSortBy(o.ByRange);
                        break;
                    case 9:
                        await ChooseSortType();
                        break;
                    // Rows 12 and 13 reuse the requester and assigned-to pickers in their approver
                    // and worker modes.
                    case 12:
                        await ChooseRequestedBy(true);
                        break;
                    case 13:
                        await ChooseAssignedTo(true);
                        break;
                    case 14:
                        await ChooseSortBy(o.ByRange);
                        break;
                }
            }
        });

        /// <summary>
        /// Copies the given statuses into WOStatuses, creating the list on first use, so WOStatuses
        /// keeps its own instance instead of holding the caller's list.
        /// </summary>
        private void UpdateStatus(BindList<WOStatus> statuses)
        {
            if (WOStatuses == null) WOStatuses = new BindList<WOStatus>();
            WOStatuses.Clear();
            WOStatuses.AddRange(statuses);
        }

        #endregion

        
        #region Choose Status

        private BindList<WOStatus> _woStatuses;

        /// <summary>
        /// The setter raises StrStatus only when the list instance changes; the in-place Clear and
        /// AddRange in UpdateStatus do not pass through it, which is why callers rebuild the rows
        /// afterwards.
        /// </summary>
        private BindList<WOStatus> WOStatuses
        {
            get => _woStatuses;
            set
            {
                if (Equals(WOStatuses, value)) return;
                _woStatuses = value;
                OnPropertyChanged(nameof(StrStatus));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Opens a multi-select list of every work-order status, pre-ticked from WOStatuses.
        /// </summary>
        private async Task ChooseStatus()
        {
            if (WOStatuses == null)
                WOStatuses = new BindList<WOStatus>();

            var selectionPage = new SelectionPage();
            selectionPage.SetData("Choose Status", u =>
            {
                // Each selected row ID, built from a status code, is parsed back with int.Parse
                // and mapped to its status before replacing WOStatuses.
                UpdateStatus(new BindList<WOStatus>(u.Select(arg => WOEnumUtils.GetWOStatus(int.Parse(arg.ID)))));
                UpdateItemsBinding();
            },
                () =>
                {
                    var data = new BindList<SelectionModel>();
                    foreach (var item in WOEnumUtils.WOStatusAsList())
                    {
                        var selection = new SelectionModel
                        {
                            ID = item.GetCode().ToString() ?? "",
                            Text = item.GetString(),
                            IsSelected = false
                        };
                        // A full list and an empty list both display as "All" in StrStatus, so
                        // neither case pre-ticks anything. Example: if every status is selected,
                        // the page opens with none ticked.
                        if (WOStatuses.Count == WOEnumUtils.WOStatusCount || WOStatuses.IsEmpty)
                        {
                            selection.IsSelected = false;
                        }
                        else
                        {
                            // Otherwise a row is ticked when its ID equals the string form of a
                            // selected status code.
                            WOStatuses.ToList().ForEach(s =>
                            {
                                if (selection.ID == (s.GetCode().ToString() ?? ""))
                                    selection.IsSelected = true;
                            });
                        }

                        data.Add(selection);
                    }

                    return data;
                });

            await PageService.PushAsync(selectionPage, false);
        }

        #endregion
        
        
        #region Choose Buildings

        /// <summary>
        /// Opens the building picker, fed from the cached Buildings list.
        /// </summary>
        private async Task ChooseBuildings()
        {
            var searchPage = new SearchPage(true, true, false, true);
            searchPage.SetData("Choose Building",
                obj =>
                {
                    // A row that comes back unselected, or a null result, clears the building.
                    if (obj?.IsSelected == true)
                    {
                        foreach (var item in Buildings)
                        {
                            if (item.ID.Equals(obj.ID))
                            {
                                SelectedBuilding = item;
                                break;
                            }
                        }
                    }
                    else
                    {
                        SelectedBuilding = null;
                    }

                    // The location is always cleared, because locations are picked from
                    // SelectedBuilding.Locations and one from the previous building would not
                    // belong to the new choice.
                    SelectedLocation = null;
                    UpdateItemsBinding();
                },
                async reload =>
                {
                    try
                    {
                        // When reload is true, the fetched buildings replace the cached ones.
                        if (Buildings.IsEmpty || reload)
                        {
                            var buildings = await DataService.GetBuildings(Session);
                            if (reload) Buildings.Clear();
                            Buildings.AddRange(buildings);
                        }

                        var data = new BindList<SelectionModel>();
                        foreach (var item in Buildings)
                        {
                            data.Add(new SelectionModel
                            {
                                ID = item.ID,
                                Text = item.Name,
                                IsSelected = item.ID == SelectedBuilding?.ID
                            });
                        }

                        return data;
                    }
                    catch (Exception e)
                    {
                        e.PrintStackTrace();
                    }

                    return new BindList<SelectionModel>();
                });

            await PageService.PushAsync(searchPage, false);
        }
        
        private BuildingModel _building;
        /// <summary>
        /// Raises StrBuilding too, so a bound building label follows the selection.
        /// </summary>
        private BuildingModel SelectedBuilding
        {
            get => _building;
            set
            {
                if (Equals(_building, value)) return;
                _building = value;
                OnPropertyChanged(nameof(StrBuilding));
                OnPropertyChanged();
            }
        }
        #endregion

        #region Choose Locations

        private LocationModel _location;
        /// <summary>
        /// Raises StrLocation along with itself.
        /// </summary>
        private LocationModel SelectedLocation
        {
            get => _location;
            set
            {
                if (Equals(_location, value)) return;
                _location = value;
                OnPropertyChanged(nameof(StrLocation));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Location choices come only from the selected building, so the picker refuses to open
        /// without a building or when that building has no locations.
        /// </summary>
        private async Task ChooseLocations()
        {
            if (SelectedBuilding == null)
            {
                ShowMessage("Please choose building", "Info");
                return;
            }

            if (SelectedBuilding.Locations.IsEmpty)
            {
                ShowMessage("Location is empty", "Info");
                return;
            }

            var searchPage = new SearchPage(true, true, false, true);
            searchPage.SetData("Choose Location",
                obj =>
                {
                    if (obj?.IsSelected == true)
                    {
                        foreach (var item in SelectedBuilding.Locations)
                        {
                            if (item.ID.Equals(obj.ID))
                            {
                                SelectedLocation = item;
                                break;
                            }
                        }
                    }
                    else
                    {
                        SelectedLocation = null;
                    }

                    UpdateItemsBinding();
                },
                reload =>
                {
                    try
                    {
                        var data = new BindList<SelectionModel>();
                        foreach (var item in SelectedBuilding.Locations)
                        {
                            data.Add(new SelectionModel
                            {
                                ID = item.ID,
                                Text = item.Name,
                                IsSelected = item.ID == SelectedLocation?.ID
                            });
                        }

                        return data;
                    }
                    catch (Exception e)
                    {
                        e.PrintStackTrace();
                    }

                    return new BindList<SelectionModel>();
                });

            await PageService.PushAsync(searchPage, false);
        }

        #endregion
        
        #region Requested By
        private ApproverModel _selectedApprover;
        /// <summary>
        /// Approver used in parameter-filter mode (row 12) and also sent with the advanced query.
        /// </summary>
        private ApproverModel SelectedApprover
        {
            get => _selectedApprover;
            set
            {
                if (Equals(_selectedApprover, value)) return;
                _selectedApprover = value;
                OnPropertyChanged(nameof(StrApprover));
                OnPropertyChanged();
            }
        }

        private RequesterModel _selectedRequester;
        /// <summary>
        /// Requester used only in advanced mode (row 4).
        /// </summary>
        private RequesterModel SelectedRequester
        {
            get => _selectedRequester;
            set
            {
                if (Equals(_selectedRequester, value)) return;
                _selectedRequester = value;
                OnPropertyChanged(nameof(StrRequester));
                OnPropertyChanged();
            }
        }

        private BindList<ApproverModel> _approvers;
        private BindList<ApproverModel> Approvers
        {
            get => _approvers;
            set
            {
                if (Equals(Approvers, value)) return;
                _approvers = value;
                OnPropertyChanged();
            }
        }

        private BindList<RequesterModel> _requesters;
        private BindList<RequesterModel> Requesters
        {
            get => _requesters;
            set
            {
                if (Equals(Requesters, value)) return;
                _requesters = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Serves two rows: with chooseApprover it picks an approver from Approvers, otherwise a
        /// requester from Requesters. Both caches are created on first use.
        /// </summary>
        private async Task ChooseRequestedBy(bool chooseApprover = false)
        {
            if (Approvers == null)
                Approvers = new BindList<ApproverModel>();
            
            if (Requesters == null)
                Requesters = new BindList<RequesterModel>();
            
            var searchPage = new SearchPage(true, true, false, true);
            searchPage.SetData(chooseApprover? "Choose Approver" : "Requested By",
                obj =>
                {
                    // Approver mode writes only SelectedApprover, and requester mode only
                    // SelectedRequester; an unselected result clears whichever one is active.
                    if (chooseApprover)
                    {
                        if (obj?.IsSelected == true)
                        {
                            foreach (var item in Approvers)
                            {
                                if (item.ID.Equals(obj.ID))
                                {
                                    SelectedApprover = item;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            SelectedApprover = null;
                        }
                    }
                    else if (obj?.IsSelected == true)
                    {
                        foreach (var item in Requesters)
                        {
                            if (item.ID.Equals(obj.ID))
                            {
                                SelectedRequester = item;
                                break;
                            }
                        }
                    }
                    else
                    {
                        SelectedRequester = null;
                    }

                    UpdateItemsBinding();
                },
                async reload =>
                {
                    // The | operator binds tighter than &&, so this reads chooseApprover &&
                    // (Approvers.IsEmpty | reload). Example: in approver mode with a filled cache
                    // and no reload, nothing is fetched.
                    if (chooseApprover && Approvers.IsEmpty | reload)
                    {
                        var apps = await DataService.GetApprovers(Session);
                        if (reload) Approvers.Clear();
                        Approvers.AddRange(apps);
                    }
                    else if (!chooseApprover && Requesters.IsEmpty | reload)
                    {
                        var rqs = await DataService.GetRequester(Session);
                        if (reload) Requesters.Clear();
                        Requesters.AddRange(rqs);
                    }

                    // The rows come from whichever cache matches the mode, ticking the entry whose
                    // ID equals the current selection.
                    var data = new BindList<SelectionModel>();

                    if (chooseApprover)
                    {
                        foreach (var item in Approvers)
                        {
                            data.Add(new SelectionModel
                            {
                                ID = item.ID,
                                Text = item.FullName,
                                IsSelected = item.ID == SelectedApprover?.ID
                            });
                        }
                    }
                    else
                    {
                        foreach (var item in Requesters)
                        {
                            data.Add(new SelectionModel
                            {
                                ID = item.ID,
                                Text = item.FullName,
                                IsSelected = item.ID == SelectedRequester?.ID
                            });
                        }
                    }

                    return data;
                });

            await PageService.PushAsync(searchPage, false);
        }

        #endregion

        #region Assigned To
        private StaffModel _selectedWorker;

        /// <summary>
        /// Worker for parameter-filter mode (row 13); it holds a StaffModel, unlike
        /// SelectedAssigned.
        /// </summary>
        private StaffModel SelectedWorker
        {
            get => _selectedWorker;
            set
            {
                if (Equals(_selectedWorker, value)) return;
                _selectedWorker = value;
                OnPropertyChanged(nameof(StrWorker));
                OnPropertyChanged();
            }
        }

        private WorkerModel _selectedWoWorker;
        /// <summary>
        /// Assigned worker for advanced mode (row 5); it holds a WorkerModel, whose ID is compared
        /// in string form.
        /// </summary>
        private WorkerModel SelectedAssigned
        {
            get => _selectedWoWorker;
            set
            {
                if (Equals(_selectedWoWorker, value)) return;
                _selectedWoWorker = value;
                OnPropertyChanged(nameof(StrAssigned));
                OnPropertyChanged();
            }
        }
        

        private BindList<StaffModel> _workerChoises;
        private BindList<StaffModel> WorkerChoises
        {
            get => _workerChoises;
            set
            {
                if (Equals(_workerChoises, value)) return;
                _workerChoises = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Serves two rows: workerChoiseFilter picks from WorkerChoises into SelectedWorker, and
        /// otherwise picks from Workers into SelectedAssigned. This page's loader takes a result
        /// callback, so the list can be delivered after an asynchronous fetch.
        /// </summary>
        private async Task ChooseAssignedTo(bool workerChoiseFilter = false)
        {

            if (WorkerChoises == null)
                WorkerChoises = new BindList<StaffModel>();
            
            var searchPage = new SearchPage(true, true, false, true);
            searchPage.SetData(workerChoiseFilter? "Choose Worker": "Assigned To",
                obj =>
                {
                    if (workerChoiseFilter)
                    {
                        if (obj?.IsSelected == true)
                        {
                            foreach (var item in WorkerChoises)
                            {
                                if (obj.ID == item.ID)
                                {
                                    SelectedWorker = item;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            SelectedWorker = null;
                        }
                    }
                    else if (obj?.IsSelected == true)
                    {
                        foreach (var item in Workers)
                        {
                            // Row IDs for Workers are written with string interpolation, so the
                            // match compares the string form of the worker ID.
                            if (obj.ID == $"{item.ID}")
                            {
                                SelectedAssigned = item;
                                break;
                            }
                        }
                    }
                    else
                    {
                        SelectedAssigned = null;
                    }
            
                    UpdateItemsBinding();
                },
                async (reload, result) =>
                {
                    // Same precedence as in ChooseRequestedBy: workerChoiseFilter &&
                    // (WorkerChoises.IsEmpty | reload).
                    if (workerChoiseFilter && WorkerChoises.IsEmpty | reload)
                    {
                        var workerApiResponse = await DataService.GetWoWorkers(Session);
                        if (reload) WorkerChoises.Clear();
                        WorkerChoises.AddRange(workerApiResponse);
                        FillResult();
                    }
                    else if (!workerChoiseFilter && Workers.IsEmpty | reload)
                    {
                        // Workers is emptied before the fetch. If the fetch fails the page
                        // receives null and the cache stays empty, so the next open fetches again.
                        Workers.Clear();
                        await DataService.GetWorkers((s, data, m) =>
                            {
                                if (s)
                                {
                                    Workers.AddRange(data);
                                    FillResult();

                                    return;
                                }
                                
                                result?.Invoke(null);
                            }, Session,
                            SelectedBuilding?.ID);
                    }
                    else FillResult();
            
                    // Builds rows from the cache that matches the mode and hands them to the page;
                    // it runs after a successful fetch or at once when the cache is reused.
                    void FillResult()
                    {
                        var data = new BindList<SelectionModel>();

                        if (workerChoiseFilter)
                        {
                            foreach (var item in WorkerChoises)
                            {
                                data.Add(new SelectionModel
                                {
                                    ID = item.ID,
                                    Text = $"{item.LastName}, {item.FirstName}",
                                    IsSelected = item.ID == SelectedWorker?.ID
                                });
                            }
                        }
                        else
                        {
                            foreach (var item in Workers)
                            {
                                data.Add(new SelectionModel
                                {
                                    ID = $"{item.ID}",
                                    Text = item.FullName,
                                    IsSelected = item.ID == SelectedAssigned?.ID
                                });
                            }
                        }

                        result?.Invoke(data);
                    }
                 },
                null
            );

            await PageService.PushAsync(searchPage, false);
        }

        #endregion
        
        #region Category Of Request
        private CategoryRequesterModel _selectedCategoryRequester;

        /// <summary>
        /// Category used only in advanced mode (row 6); raises StrCategory along with itself.
        /// </summary>
        private CategoryRequesterModel SelectedCategoryRequester
        {
            get => _selectedCategoryRequester;
            set
            {
                if (Equals(_selectedCategoryRequester, value)) return;
                _selectedCategoryRequester = value;
                OnPropertyChanged(nameof(StrCategory));
                OnPropertyChanged();
            }
        }

        private BindList<CategoryRequesterModel> _categoryRequesters;

        private BindList<CategoryRequesterModel> CategoryRequesters
        {
            get => _categoryRequesters;
            set
            {
                if (Equals(CategoryRequesters, value)) return;
                _categoryRequesters = value;
                OnPropertyChanged();
            }
        }
 
        /// <summary>
        /// Opens the category picker; its loader delivers rows through the result callback, since
        /// the fetch reports back asynchronously.
        /// </summary>
        private async Task ChooseCategory()
        {
            if (CategoryRequesters == null)
                CategoryRequesters = new BindList<CategoryRequesterModel>();

            var searchPage = new SearchPage(true, true, false, true);
            searchPage.SetData("Category of Request",
                obj =>
                {
                    if (obj?.IsSelected == true)
                    {
                        foreach (var item in CategoryRequesters)
                        {
                            if (item.ID.Equals(obj.ID))
                            {
                                SelectedCategoryRequester = item;
                                break;
                            }
                        }
                    }
                    else
                    {
                        SelectedCategoryRequester = null;
                    }

                    UpdateItemsBinding();
                },
                async (reload, result) =>
                {
                    // A full cache without reload is handed back as it is, with no fetch.
                    if (CategoryRequesters.IsEmpty | reload)
                    {
                        // The cache is emptied before the fetch, so a failed fetch, which sends
                        // null to the page, leaves it empty and the next open tries again.
                        CategoryRequesters.Clear();
                        await DataService.GetCategoryRequest((s, data, m) =>
                        {
                            if (s)
                            {
                                CategoryRequesters.AddRange(data);
                                
                                var selections = new BindList<SelectionModel>();
                                foreach (var item in CategoryRequesters)
                                {
                                    selections.Add(new SelectionModel
                                    {
                                        ID = item.ID,
                                        Text = item.RC_Name,
                                        IsSelected = item.ID == SelectedCategoryRequester?.ID
                                    });
                                }

                                result?.Invoke(selections);
                                return;
                            }

                            result?.Invoke(null);
                        }, Session);
                    }
                    else
                        result?.Invoke(new BindList<SelectionModel>(CategoryRequesters.Select(item => new SelectionModel
                        {
                            ID = item.ID,
                            Text = item.RC_Name,
                            IsSelected = item.ID == SelectedCategoryRequester?.ID
                        })));
                });

            await PageService.PushAsync(searchPage, false);
        }
        #endregion

        #region View By

        private ViewedBy _viewedBy;
        /// <summary>
        /// Holds the chosen view-by option in By and the detail picked on the follow-up page in
        /// Model.
        /// </summary>
        private ViewedBy ViewedBy
        {
            get => _viewedBy;
            set
            {
                if (Equals(_viewedBy, value)) return;
                _viewedBy = value;
                OnPropertyChanged(nameof(StrViewBy));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Opens the view-by list; picking an option builds and returns a follow-up WOViewBy page
        /// for that option.
        /// </summary>
        private async Task ChooseViewBy()
        {
            var select = new SearchPage(false, false, false, true);
            select.SetData("View by",
                arg =>
                {
                    // A null result leaves ViewedBy as it was.
                    if (arg != null)
                    {
                        if (ViewedBy == null)
                        {
                            ViewedBy = new ViewedBy {By = arg};
                        }
                        else
                        {
                            // An existing ViewedBy is changed in place, so its setter and the
                            // StrViewBy notification do not fire; the row rebuild below shows the
                            // new text. The Model from an earlier choice stays until OnResponse
                            // replaces it.
                            ViewedBy.By = arg;
                        }
                    }

                    // Option "1" ("None") turns off PushedItem and keeps view type 0, while
                    // options "2" to "4" pass their own number as the view type. Example: "Status
                    // Date Range" (ID "4") creates WOViewBy(4) with PushedItem true.
                    var searchWoSummary = true;
                    var woViewBy = 0;
                    switch (arg.ID)
                    {
                        case "1":
                            searchWoSummary = false;
                            break;
                        case "2":
                            woViewBy = 2;
                            break;
                        case "3":
                            woViewBy = 3;
                            break;
                        case "4":
                            woViewBy = 4;
                            break;
                    }

                    // Rebuilding here also runs SetDefaultValue, which ensures ViewedBy is
                    // non-null before it is handed to the new page and used in the response
                    // handler.
                    UpdateItemsBinding();
                    var viewByPage = new WOViewBy(woViewBy)
                    {
                        PushedItem = searchWoSummary,
                        Viewed = ViewedBy
                    };
                    // The follow-up page's answer becomes the detail model, and the rows are
                    // rebuilt again.
                    viewByPage.OnResponse += obj =>
                    {
                        ViewedBy.Model = obj;
                        UpdateItemsBinding();
                    };
                    return viewByPage;
                },
                (reload) =>
                {
                    // These IDs are the ones the switch above checks; only "None" is flagged None,
                    // and the others are flagged IsNext.
                    return new BindList<SelectionModel>
                    {
                        new SelectionModel {ID = "1", Text = "None", None = true},
                        new SelectionModel {ID = "2", Text = "#ID Range", IsNext = true},
                        new SelectionModel {ID = "3", Text = "Occurrence Date Range", IsNext = true},
                        new SelectionModel {ID = "4", Text = "Status Date Range", IsNext = true}
                    };
                });
            await PageService.PushAsync(select);
        }


        #endregion
        
        #region Sort By

        private SelectionModel _sortedBy;

        /// <summary>
        /// Sort choice; the list it comes from depends on SearchType, so the same ID has a
        /// different meaning in each mode.
        /// </summary>
        private SelectionModel SortedBy
        {
            get => _sortedBy;
            set
            {
                if (Equals(_sortedBy, value)) return;
                _sortedBy = value;
                OnPropertyChanged(nameof(StrSortBy));
                OnPropertyChanged();
            }
        }

        private SelectionModel _dateRange;

        /// <summary>
        /// Date-range choice, used only by admins and requesters in parameter-filter mode.
        /// </summary>
        private SelectionModel DateRange
        {
            get => _dateRange;
            set
            {
                if (Equals(_dateRange, value)) return;
                _dateRange = value;
                OnPropertyChanged(nameof(StrDateRange));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// One picker for both sort order and date range; byDateRange decides which list is shown
        /// and which property receives the pick.
        /// </summary>
        private async Task ChooseSortBy(bool byDateRange = false)
        {
            var select = new SearchPage(false, false, false, true);
            
            select.SetData(byDateRange? "Find date Range" : "Sort by",
                arg =>
                {
                    if (byDateRange)
                    {
                        DateRange = arg;
                    }
                    else SortedBy = arg;

                    UpdateItemsBinding();
                },
                reload =>
                {
                    // Advanced mode sorts by field (ID, Status, Requester/Date/Time); parameter
                    // mode sorts by age (Newest or Oldest first). Each list ticks the entry whose
                    // ID matches the current SortedBy.
                    if (!byDateRange)
                    {
                        if (SearchType == WOSearchType.ByAdvanceSearch)
                        {
                            return new BindList<SelectionModel>
                            {
                                new SelectionModel {ID = "1", Text = "ID", IsSelected = SortedBy?.ID == "1"},
                                new SelectionModel {ID = "2", Text = "Status", IsSelected = SortedBy?.ID == "2"},
                                new SelectionModel
                                {
                                    ID = "3",
                                    Text = "Requester/Date/Time",
                                    IsSelected = SortedBy?.ID == "3"
                                }
                            };
                        }

                        return new BindList<SelectionModel>
                        {
                            new SelectionModel
                                {ID = "1", Text = "Newest to Oldest", IsSelected = SortedBy?.ID == "1"},
                            new SelectionModel
                                {ID = "2", Text = "Oldest to Newest", IsSelected = SortedBy?.ID == "2"}
                        };
                    }
                    // ID "0" is "All", the value SetFilterParam treats as not default and
                    // GoCommand stores when the filter is not default.
                    return new BindList<SelectionModel>
                    {
                        new SelectionModel {ID = "0", Text = "All", IsSelected = DateRange?.ID == "0"},
                        new SelectionModel
                            {ID = "1", Text = "This month", IsSelected = DateRange?.ID == "1"},
                        new SelectionModel
                            {ID = "2", Text = "Next 30 days", IsSelected = DateRange?.ID == "2"},
                        new SelectionModel
                            {ID = "3", Text = "Next 60 days", IsSelected = DateRange?.ID == "3"}
                    };
                });

            await PageService.PushAsync(select);
        }


        #endregion

        #region Sort Type

        private SelectionModel _sortType;

        /// <summary>
        /// Sort direction, shown only in advanced mode (row 9).
        /// </summary>
        private SelectionModel SortType
        {
            get => _sortType;
            set
            {
                if (Equals(_sortType, value)) return;
                _sortType = value;
                OnPropertyChanged(nameof(StrSortType));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Opens the fixed two-entry sort direction list.
        /// </summary>
        private async Task ChooseSortType()
        {
            var select = new SearchPage(true, false, false, true);
            select.SetData("Sort Type",
                arg =>
                {
                    SortType = arg;
                    UpdateItemsBinding();
                },
                reload =>
                {
                    return new BindList<SelectionModel>
                    {
                        new SelectionModel {ID = "1", Text = "Newest to Oldest", IsSelected = SortType?.ID == "1"},
                        new SelectionModel {ID = "2", Text = "Oldest to Newest", IsSelected = SortType?.ID == "2"}
                    };
                });
            await PageService.PushAsync(select);
        }


        #endregion
        
        
        /// <summary>
        /// Fills only values that are still missing and never overwrites a choice; DateRange gets
        /// no default, so the date-range row stays blank until one is picked.
        /// </summary>
        private void SetDefaultValue(bool byDateRange = false)
        {
            if (WOStatuses == null || WOStatuses.IsEmpty)
            {
                // An empty status list becomes the full list, which StrStatus still shows as
                // "All".
                UpdateStatus(WOEnumUtils.WOStatusAsList());
            }

            if (SortedBy == null)
            {
                // The default sort depends on SearchType at the time it is first filled: ID "1"
                // means "ID" in the advanced list, and ID "2" means "Oldest to Newest" in the
                // parameter list.
                if (SearchType == WOSearchType.ByAdvanceSearch)
                {
                    SortedBy = new SelectionModel
                    {
                        ID = "1",
                        Text = "ID"
                    };
                }
                else
                {
                    SortedBy = new SelectionModel {ID = "2", Text = "Oldest to Newest"};
                }
            }

            if (SortType == null)
            {
                SortType = new SelectionModel {ID = "1", Text = "Newest to Oldest"};
            }

            if (ViewedBy == null)
            {
                // "None" with ID "1" matches the first option of the view-by list, and leaves
                // Model unset.
                ViewedBy = new ViewedBy {By = new SelectionModel {ID = "1", Text = "None"}};
            }
        }

        /// <summary>
        /// Rebuilds every visible row from the current state. Row IDs must match the cases in
        /// ViewingItemSelectedCommand. If SearchType is unset, or if an advanced search is opened
        /// by a role other than Admin or Supervisor, no rows are shown.
        /// </summary>
        private void UpdateItemsBinding()
        {
            // The list is cleared first and refilled in one AddRange at the end, so rows never
            // accumulate across rebuilds.
            ViewingParams.Clear();

            var rows = new BindList<ViewingModel>();

            // Defaults run before any row reads its value string, so Status, Sort by, Sort type
            // and View by rows are never built from null selections.
            SetDefaultValue(SearchType == WOSearchType.ByFilterParameter && Role == WORole.WORoleRequester);
            
            if (SearchType == WOSearchType.ByAdvanceSearch) // AdvanceSearch
            {
                #region AdvanceSearch
                // Only admins and supervisors get advanced-search rows; any other role sees an
                // empty screen in this mode.
                if (Role == WORole.WORoleAdmin || Role == WORole.WORoleSupervisor)
                {
                    rows.Add(new ViewingModel(true){ID = 1, Title = "Status", Value = StrStatus});
                    rows.Add(new ViewingModel(true){ID = 2, Title = "Building", Value = StrBuilding});
                    rows.Add(new ViewingModel(true){ID = 3, Title = "Location", Value = StrLocation});
                    rows.Add(new ViewingModel(true){ID = 4, Title = "Requested by", Value = StrRequester});
                    rows.Add(new ViewingModel(true){ID = 5, Title = "Assigned to", Value = StrAssigned});
                    rows.Add(new ViewingModel(true){ID = 6, Title = "Category of Request", Value = StrCategory});
                    rows.Add(new ViewingModel(true){ID = 7, Title = "View by", Value = StrViewBy});
                    rows.Add(new ViewingModel(true){ID = 8, Title = "Sort by", Value = StrSortBy});
                    rows.Add(new ViewingModel(true){ID = 9, Title = "Sort type", Value = StrSortType});

                    // The toggle writes IsDefault directly without a rebuild; UpdateQuery reads it
                    // when the query is built.
                    rows.Add(new ViewingModel
                    {
                        ID = 10, Title = "Set as default view", IsSelected = IsDefault,
                        SelectedChanged = selected => { IsDefault = selected; }
                    });
                    
                    // Free-text row for the saved query name; edits go straight into QueryName.
                    rows.Add(new ViewingModel(false, true)
                    {
                        ID = 11, Title = "Save", Value = QueryName,
                        ValueChanged = query => { QueryName = query; }
                    });
                }
                #endregion
            }
            else if (SearchType == WOSearchType.ByFilterParameter)
            {
                #region ParamSearch
                // Supervisors see only approver and worker, matching UpdateQuery, which leaves
                // their status list unchanged.
                if (Role == WORole.WORoleSupervisor)
                {
                    rows.Add(new ViewingModel(true){ID = 12, Title = "Approver", Value = StrApprover});
                    rows.Add(new ViewingModel(true){ID = 13, Title = "Worker", Value = StrWorker});
                }
                else
                {
                    rows.Add(new ViewingModel(true){ID = 1, Title = "Status", Value = StrStatus});
                    rows.Add(new ViewingModel(true){ID = 12, Title = "Approver", Value = StrApprover});
                    // Requesters get no Worker row, just as UpdateQuery sends no worker for them.
                    if (Role != WORole.WORoleRequester)
                        rows.Add(new ViewingModel(true){ID = 13, Title = "Worker", Value = StrWorker});

                    if (Role == WORole.WORoleAdmin || Role == WORole.WORoleRequester)
                    {
                        // ByRange set true here makes the shared case in
                        // ViewingItemSelectedCommand open the date-range list for row 14.
                        rows.Add(new ViewingModel(true){ID = 14, Title = "Date Range", ByRange = true, Value = StrDateRange});
                        if (Role == WORole.WORoleRequester)
                            rows.Add(new ViewingModel(true){ID = 8, Title = "Sort by date submited", Value = StrSortBy});
                        rows.Add(new ViewingModel
                        {
                            ID = 10, Title = "Set as my default view", IsSelected = IsDefault,
                            SelectedChanged = selected => { IsDefault = selected; }
                        });
                    }
                }
                #endregion
            }

            // Added as a batch after every row has been built.
            ViewingParams.AddRange(rows);
        }

        #region String Result
        
        private string _queryName;
        private string QueryName
        {
            get => _queryName;
            set
            {
                // Ordinal comparison, so a change of case alone still counts as a new name.
                if (string.Equals(_queryName, value, StringComparison.Ordinal)) return;
                _queryName = value;
                OnPropertyChanged();
            }
        }
        
        private SearchFilterParam _filterParam;
        /// <summary>
        /// Last filter loaded by SetFilterParam; UpdateQuery builds new objects and does not write
        /// back to it.
        /// </summary>
        private SearchFilterParam FilterParam
        {
            get => _filterParam;
            set
            {
                if (Equals(_filterParam, value)) return;
                _filterParam = value;
                OnPropertyChanged();
            }
        }
        private SearchAdvancedAction _filterAdvanced;
        /// <summary>
        /// Last advanced search loaded by SetEditParam; besides the restore, it is read only for
        /// its IsDefault flag.
        /// </summary>
        private SearchAdvancedAction FilterAdvance
        {
            get => _filterAdvanced;
            set
            {
                if (Equals(_filterAdvanced, value)) return;
                _filterAdvanced = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Shows "All" when every status or none is selected, and otherwise the names joined by
        /// commas. Example: two statuses selected out of the full set give their two names
        /// separated by one comma. It needs WOStatuses to be non-null, which UpdateStatus and
        /// SetDefaultValue ensure.
        /// </summary>
        private string StrStatus
        {
            get
            {
                return ((WOStatuses.Count != WOEnumUtils.WOStatusCount) && !WOStatuses.IsEmpty)
                        ? WOStatuses.Select(arg => arg.GetString()).Joined(",") 
                        : "All";
            }
        }
        /// <summary>
        /// These labels are null while nothing is selected, and the matching rows then show no
        /// value.
        /// </summary>
        private string StrBuilding => SelectedBuilding?.Name;
        private string StrLocation => SelectedLocation?.Name;
        private string StrRequester => SelectedRequester?.FullName;
        private string StrAssigned => SelectedAssigned?.FullName;
        private string StrCategory => SelectedCategoryRequester?.RC_Name;
        private string StrViewBy => ViewedBy?.By?.Text;
        private string StrSortBy => SortedBy?.Text;
        private string StrSortType => SortType?.Text;
        private bool _isDefault;
        /// <summary>
        /// One flag shared by both modes; it is restored in SetFilterParam and SetEditParam,
        /// changed by the row-10 toggle, and read by UpdateQuery.
        /// </summary>
        private bool IsDefault 
        {
            get => _isDefault;
            set
            {
                if (_isDefault == value) 
                    return;
                
                _isDefault = value;
                OnPropertyChanged();
            }
        }
        private string StrApprover => SelectedApprover?.FullName;
        private string StrWorker => SelectedWorker?.FullName;
        private string StrDateRange => DateRange?.Text;
        #endregion
    }
}
