/*
 * View model for the work-order home screen. It loads work orders page by page from the server
 * into one bound list, either as a plain sorted listing or through the active search query, and
 * ends every page with a marker row. A load starts when WoRefreshing is set to true or LoadNextWO
 * runs: ReloadWO sets Paging.Page, then calls LoadDataCommand or DoSearch, whose callbacks go
 * through AssignLoadWorkOrdersResult and finish in FinishLoading. IsBusy, LoadingNextWO,
 * Paging.Page, CurrentQuery and the LoadMore hook are shared by these steps and decide whether a
 * new request may start. The commands also open the create page, the search page and a detail
 * carousel that writes its edits back into the same list, and they register the device for push
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using ReactiveUI.Fody.Helpers;
using jalneRo;
using WorkOrder.Delegates;
using WorkOrder.Model;
using WorkOrder.Services;
using WorkOrder.Services.Refit;
using WorkOrder.ViewModel;
using WorkOrder.Views.AddOrder;
using WorkOrder.Views.EditWorkOrder;
using WorkOrder.Views.SearchWorkOrder;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace WorkOrder
{
    namespace ViewModel
    {
        /// <summary>
        /// Work order home page vm.
        /// </summary>
        public class WOHomePageVM : WOViewModel
        {
            /// <summary>
            /// The sort order depends on Role at construction time: workers get the status field
            /// ascending, and every other role gets the status id field descending. Page starts at
            /// 1, and ReloadWO later resets or advances it. The collection synchronization
            /// registered here uses a new lock object and CollectionSync, and it applies to this
            /// list instance.
            /// </summary>
            public WOHomePageVM()
            {
                Title = "Work Orders";
                Paging = new WOPaging
                {
                    Page = 1,
                    Limit = APIConfig.LIMIT_VALUE,
                    OrderField = Role == WORole.WORoleWorker ? APIConfig.WO_STATUS : APIConfig.WO_STATUS_ID,
                    OrderType = Role == WORole.WORoleWorker ? APIConfig.ASCENDING : APIConfig.DESCENDING
                };
                WorkOrders = new BindList<Model.WorkOrder>();
                BindingBase.EnableCollectionSynchronization(WorkOrders, new object(), CollectionSync);
            }

            /// <summary>
            /// The work orders.
            /// </summary>
            BindList<Model.WorkOrder> workOrders;
            /// <summary>
            /// Gets or sets the work orders.
            /// </summary>
            /// <value>The work orders.</value>
            [Reactive]
            public BindList<Model.WorkOrder> WorkOrders 
            {
                get => workOrders;
                set
                {
                    if (Equals(WorkOrders, value)) return;
                    workOrders = value;
                    // Notifying here lets bindings pick up a whole new list, which
                    // AssignLoadWorkOrdersResult assigns when the first page comes back empty.
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Backing field for the guard that keeps SelectedItemCommand from opening two
            /// carousels at once.
            /// </summary>
            bool presentingSelectedWO;

            public ICommand AddCommand => new Command(async () =>
            {
                #region Select add type. Regular or recurring
                // Only admins, and supervisors whose user info allows recurring orders, are asked
                // whether to create a regular or a recurring work order.
                if (Role == WORole.WORoleAdmin || (Role == WORole.WORoleSupervisor && Session.UserInfo.AllowCreateRecurringWO))
                {
                    var choice = await PageService.DisplayActionSheet("Create Work Order", "Cancel", null, new string []{"Create Regular Work Order", "Create Recurring Work Order"});

                    // Any other result from the sheet, such as the Cancel button, ends the command
                    // before any navigation.
                    if (choice is "Create Regular Work Order" || choice is "Create Recurring Work Order")
                    {
                        Constants.CreateMode = choice is "Create Recurring Work Order" ? CreateWorkOrderMode.RecurringWO : CreateWorkOrderMode.RegularWO;
                    }

                    else
                    {
                        return;
                    }
                }

                else if (Role != WORole.WORoleAdmin || (Role == WORole.WORoleSupervisor && Session.UserInfo.AllowCreateRecurringWO == false))
                {
                    // Every admin is handled by the first branch, so any role that reaches this
                    // point is not an admin, and workers and supervisors without the recurring
                    // permission always get regular mode.
                    Constants.CreateMode = CreateWorkOrderMode.RegularWO;
                }
                #endregion
                // With legacy navigation the create page is pushed over this screen, and its
                // callback runs ResetCommand with false, which clears the filters and reloads page
                // one. Otherwise the app's main page is replaced by a new navigation page rooted
                // at the create page and coloured from the application resources, and that page's
                // callback does nothing to this list.
                if (Constants.UseLegacyCreateNavigation)
                {
                    await PageService.PushAsync(
                        new WOAddOrder(newWo =>
                        {
                            ResetCommand.Execute(false);
                        }), false, true);
                }
                else
                {
                    ClearSessionUpdated();
                    var createPage = new WOAddOrder(newWo =>
                    {
                        
                    });
                    PageService.ChangeMainPage(new jalneRo.Controls.ExtNavPage(createPage)
                    {
                        BarBackgroundColor = (Color) Xamarin.Forms.Application.Current.Resources["navBackgroundColor"],
                        BarTextColor = (Color)Xamarin.Forms.Application.Current.Resources["navTitleTextColor"],
                        BackgroundColor = (Color) Xamarin.Forms.Application.Current.Resources["backgroundColor"]
                    });
                }
            });

            /// <summary>
            /// Gets or sets a value indicating whether this is presenting WO.
            /// </summary>
            /// <value><c>true</c> if presenting selected WO; otherwise, <c>false</c>.</value>
            private bool PresentingSelectedWO 
            {
                get => presentingSelectedWO;
                set
                {
                    if (presentingSelectedWO == value) return;
                    presentingSelectedWO = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Gets the selected item command.
            /// </summary>
            /// <value>The selected item command.</value>
            public ICommand SelectedItemCommand => new Command<Model.WorkOrder>(async wo =>
            {
                // A second tap while a carousel is still being pushed is ignored. Every exit path
                // below clears the flag again.
                if (PresentingSelectedWO) return;
                
                PresentingSelectedWO = true;
                
                // The result is a pair: Key says whether the device is connected, and Value holds
                // the message shown when it is not.
                var network = await RefitService.IsNetworkConnected();
                
                if (!network.Key)
                {
                    ShowMessage(network.Value);
                    PresentingSelectedWO = false;
                    return;
                }
                
                // The carousel gets this same list object and the start position found by ID. The
                // callbacks below therefore refer to rows by the index the carousel reports.
                var index = WorkOrders.FindIndex(item => item.ID == wo.ID);
                var woDetailPage = new WODetailCarousel(WorkOrders, index) { IsInit = true };
                woDetailPage.ActionCallback += (int woIndex, bool isDelete, Model.WorkOrder workOrder) =>
                {
                    // Changes are made on the main thread. An update deletes the row and inserts
                    // the new work order at the same index, so the row object is replaced instead
                    // of being changed in place.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (isDelete)
                        {
                            WorkOrders.Delete(woIndex);
                        }
                        else
                        {
                            WorkOrders.Delete(woIndex);
                            WorkOrders.Insert(woIndex, workOrder);
                        }
                    });
                };

                woDetailPage.PermitCallback += (woIndex, permit) =>
                {
                    // An index at or past the end is ignored, for example after a refresh has
                    // shortened the list while the carousel was open.
                    if (woIndex < WorkOrders.Count)
                    {
                        WorkOrders[woIndex].FSPermit = permit;
                    }
                };

                woDetailPage.SupplyPartCallback += (woIndex, supply) =>
                {
                    if (woIndex < WorkOrders.Count)
                    {
                        // The supplies are replaced wholesale rather than merged, and
                        // SupplyPartUpdated marks the row as changed.
                        WorkOrders[woIndex].SupplyAndParts.Clear();
                        WorkOrders[woIndex].SupplyAndParts.AddRange(supply, false);
                        WorkOrders[woIndex].SupplyPartUpdated = true;
                    }
                };

                // When the carousel reaches its end, it supplies a callback that receives the next
                // page. The page is then loaded through the same path as scrolling on this screen.
                // The callback is dropped once it has had its page, so a closed carousel is not fed
                // the pages scrolled in later.
                woDetailPage.LoadMore += (res) =>
                {
                    // Assigning a new wrapper replaces any handler set before it, so only the
                    // latest carousel request receives the next page.
                    LoadMore = data => { LoadMore = null; res(data); };
                    // A next page is requested only when the last row is the Reload marker. With
                    // End or Empty there is nothing more to fetch, and the wrapper stays set until
                    // the next load of any kind invokes it.
                    if (WorkOrders.LastOrDefault()?.ItemType == ItemType.Reload)
                        LoadNextWO.Execute(null);
                };

                await PageService.PushAsync(woDetailPage, false, true);
                // The guard is released once the push has completed, so another work order can be
                // opened after returning.
                PresentingSelectedWO = false;
            });

            /// <summary>
            /// The paging.
            /// </summary>
            WOPaging paging;
            /// <summary>
            /// Gets or sets the paging.
            /// </summary>
            /// <value>The paging.</value>
            WOPaging Paging 
            {
                // Paging is changed in place (Page++ or Page = 1), so this setter runs only when
                // the constructor assigns the object.
                get => paging;
                set
                {
                    if (Equals(paging, value)) return;
                    paging = value;
                    OnPropertyChanged();
                }
            }
            
            /// <summary>
            /// Work order refreshing flag
            /// </summary>
            bool woRefreshing;
            [Reactive]
            public bool WoRefreshing
            {
                get => woRefreshing;
                set
                {
                    if (woRefreshing == value)
                        return;

                    // The reload hook runs before the change notification. Because the setter
                    // returns early when the value has not changed, setting true while a refresh
                    // is already flagged does not start a second reload.
                    woRefreshing = value;
                    OnWoRefreshingChanged();
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// The setter does not wait for this method, so it returns before the load finishes.
            /// Setting the flag to false, as FinishLoading does, only raises the notification.
            /// </summary>
            async void OnWoRefreshingChanged()
            {
                if (WoRefreshing)
                {
                    "Reload WO".DebugPrint();
                    await ReloadWO();
                }
            }

            /// <summary>
            /// Loads the data command.
            /// </summary>
            /// <value>The load data command.</value>
            public ICommand LoadDataCommand => new Command(async () =>
            {

                // A busy view model normally ignores this command, but a query that resets to the
                // default view gets past the check. CurrentQuery is read only when IsBusy is true;
                // ReloadWO calls this only when it is not busy.
                if (IsBusy && !CurrentQuery.IsResetToDefaultView)
                {
                    return;
                }
                
                IsBusy = true;

                // During a refresh the last row, normally the previous page's marker, is removed
                // first. A page-one result clears the whole list in AssignLoadWorkOrdersResult
                // anyway.
                if (WoRefreshing == true)
                {
                    if (WorkOrders.IsNotEmpty)
                    {
                        int lastWo = WorkOrders.Count - 1;
                        
                        WorkOrders.RemoveAt(lastWo);
                    }
                }

                // The order field, order type and page come from Paging, as in the searches.
                var pairs = new Dictionary<string, object>
                {
                    { APIConfig.ORDER_FIELD, Paging.OrderField },
                    { APIConfig.LIMIT, Paging.Limit },
                    { APIConfig.PAGE, Paging.Page },
                    { APIConfig.ORDER_TYPE, Paging.OrderType }
                };

                // Constants.UseRefit chooses between the Refit client and DataService. Both
                // callbacks receive a success flag, the rows and a message, and both end the same
                // way.
                if (Constants.UseRefit)
                {
                    var refit = RefitService.For<IWorkOrderServices>();
                    await Services.Refit.WorOrderServices.GetWorkOrders(
                        param: pairs, 
                        refit: refit,
                        callback: (bool success, BindList<Model.WorkOrder> data, string message) =>
                        {
                            if (success)
                            {
                                // An open carousel waiting for more rows receives the page before
                                // this list is updated.
                                LoadMore?.Invoke(data);
                                AssignLoadWorkOrdersResult(data);
                                return;
                            }

                            FinishLoading(message);
                        });
                }
                else
                {
                    // DataService takes string values, so each value is formatted with "{0}"; for
                    // example, a limit of 20 becomes "20".
                    var stringPairs = pairs
                        .ToDictionary(
                            key => key.Key,
                            val => string.Format("{0}", val.Value));

                    await DataService.GetWorkOrders(
                        param: stringPairs,
                        session: Session,
                        callback: (bool isSuccess, BindList<Model.WorkOrder> data, string message) =>
                        {
                            if (isSuccess)
                            {
                                // Same order as the Refit path: the carousel hook first, then the
                                // list.
                                LoadMore?.Invoke(data);
                                AssignLoadWorkOrdersResult(data);
                            }
                            else
                            {
                                FinishLoading(message);
                            }


                        });
                }

            });

            bool showReset;
            [Reactive]
            public bool ShowReset
            {
                get => showReset;
                set
                {
                    if (showReset == value)
                        return;
                    
                    showReset = value;
                    
                    OnPropertyChanged();
                }
            }

            public ICommand ResetCommand => new Command<bool>(async (skipRefresh) =>
            {
                // The stored filter is deleted and the stored queries are deselected, so the next
                // load uses the default listing rather than a search.
                await DBService.DeleteFilterParam();
                await DBService.DeselectAllQuery();
                ShowReset = false;
                
                CurrentQuery = null;
                
                // The list is emptied immediately, and the reload below fills it again from page
                // one.
                WorkOrders.Clear();

                // With skipRefresh false, setting WoRefreshing to true makes its setter start
                // ReloadWO. The true case is used from DoSearch while IsBusy is still set, so
                // IsBusy is cleared first; otherwise ReloadWO would return without loading.
                if (!skipRefresh)
                {
                    WoRefreshing = true;
                }
                else
                {
                    IsBusy = false;
                    await ReloadWO();
                }
            });

            /// <summary>
            /// Chooses the page and the data source for the next request. nextPage true continues
            /// after the last loaded page; false starts again at page one.
            /// </summary>
            async Task ReloadWO(bool nextPage = false)
            {
                // When this returns early, Paging is left unchanged. A LoadingNextWO flag set by
                // LoadNextWO stays set until the load already running calls FinishLoading.
                if (IsBusy)
                    return;
                
                if (nextPage)
                {
                    // The page is advanced before the request is made. If it fails, FinishLoading
                    // steps it back; for example, page 3 is loaded, a scroll asks for page 4, and
                    // a failure returns Page to 3.
                    Paging.Page++;
                }
                else
                {
                    Paging.Page = 1;
                }

                if (CurrentQuery != null)
                {
                    // The reset option is shown for any active query, except one that resets to
                    // the default view.
                    ShowReset = !CurrentQuery.IsResetToDefaultView;

                    await DoSearch();
                }
                else
                {
                    ShowReset = false;

                    // The command sets IsBusy itself, and the call is not awaited.
                    LoadDataCommand.Execute(null);
                }
            }
            /// <summary>
            /// The loading next w.
            /// </summary>
            bool loadingNextWO;
            /// <summary>
            /// Gets or sets a value indicating whether this <see cref="WOHomePageVM"/> loading next w.
            /// </summary>
            /// <value><c>true</c> if loading next w; otherwise, <c>false</c>.</value>
            private bool LoadingNextWO 
            {
                get => loadingNextWO;
                set
                {
                    if (loadingNextWO == value) return;
                    loadingNextWO = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// The load more action.
            /// </summary>
            Action<BindList<Model.WorkOrder>> loadMore;

            /// <summary>
            /// Action used to append loadmore data to workorder detail page
            /// </summary>
            /// <value>The load more.</value>
            Action<BindList<Model.WorkOrder>> LoadMore 
            {
                get => loadMore;
                set
                {
                    if (Equals(LoadMore, value)) return;
                    loadMore = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Gets the load next work orders.
            /// </summary>
            /// <value>The load next work orders.</value>
            public ICommand LoadNextWO => new Command(async () =>
            {
                // The flag stays true until FinishLoading clears it, so repeated scroll triggers
                // during a page load are dropped.
                if (LoadingNextWO) return;

                LoadingNextWO = true;

                await ReloadWO(true);

            });

            WoSearchModel currentQuery;
            WoSearchModel CurrentQuery
            {
                get => currentQuery;
                set
                {
                    if (Equals(currentQuery, value))
                        return;
                    
                    currentQuery = value;
                    
                    OnPropertyChanged();
                }
            }

            public ICommand SearchCommand => new Command(async () =>
            {
                // The search page starts from the active query, and its callback decides what to
                // save and then reloads the list.
                var searchPage = new WOSearchNewPage();

                searchPage.SetData(CurrentQuery);

                searchPage.SetActionCallback(async (
                    model,
                    fromViewedQuery) =>
                {
                    // The query is stored before the null check, so a null result clears the
                    // active search but leaves the list as it is.
                    CurrentQuery = model;
                    
                    if(CurrentQuery == null)
                        return;

                    // Saving is skipped only when the query has a filter parameter, resets to the
                    // default view and came from a viewed query. Every other combination may save
                    // something.
                    if ((CurrentQuery.SearchFilterParam == null || !CurrentQuery.IsResetToDefaultView) || !fromViewedQuery)
                    {
                        // A named saved query that is not a reset is saved whole; otherwise only
                        // its advanced action is stored as a filter.
                        if (CurrentQuery.SearchSavedQuery != null)
                        {
                            if (CurrentQuery.SearchSavedQuery.QueryName.IsNotEmpty() &&
                                !CurrentQuery.IsResetToDefaultView)
                            {
                                await DBService.SaveQuery(CurrentQuery, false);
                            }
                            else if (CurrentQuery.SearchAdvancedAction != null && !CurrentQuery.IsResetToDefaultView)
                            {
                                await DBService.SaveAdvanceFilter(CurrentQuery.SearchAdvancedAction);
                            }
                        }
                        else if (CurrentQuery.SearchKeyword != null)
                        {
                            // A non-empty keyword saves the whole query; without one, only the
                            // advanced action is stored.
                            if (CurrentQuery.SearchKeyword.Keyword.IsNotEmpty())
                            {
                                await DBService.SaveQuery(CurrentQuery, false);
                            }
                            else if (CurrentQuery.SearchAdvancedAction != null)
                            {
                                await DBService.SaveAdvanceFilter(CurrentQuery.SearchAdvancedAction);
                            }
                        }
                        else if (CurrentQuery.SearchAdvancedAction != null)
                        {
                            await DBService.SaveAdvanceFilter(CurrentQuery.SearchAdvancedAction);
                        }
                    }

                    // Clearing the list and setting WoRefreshing to true run on the main thread.
                    // The setter starts ReloadWO, which resets to page one and, since CurrentQuery
                    // is set, calls DoSearch.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        WorkOrders.Clear();
                        ShowReset = !CurrentQuery.IsResetToDefaultView;
                        WoRefreshing = true;
                    });
                });

                await PageService.PushAsync(searchPage, false, true);
            });

            string queryName;
            [Reactive]
            public string QueryName 
            {
                get => queryName; 
                set
                {
                    if (value == queryName)
                        return;
                    
                    queryName = value;
                    
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Runs the current search query.
            /// </summary>
            async Task DoSearch()
            {
                // IsBusy is cleared later by FinishLoading, either through
                // AssignLoadWorkOrdersResult or on a failure.
                if (IsBusy) return;
                IsBusy = true;

                var refit = RefitService.For<ISearchServices>();
                
                // Each of the three handled search types has a Refit and a DataService variant. A
                // successful response feeds LoadMore and then AssignLoadWorkOrdersResult, and a
                // failure goes to FinishLoading with the message.
                switch (CurrentQuery.SearchType)
                {
                    case WOSearchType.ByFilterParameter:
                        QueryName = "Advance Search";

                        if (Constants.UseRefit)
                        {
                            await Services.Refit.SearchServices.SearchByFilterParameter(
                                refit, Paging, CurrentQuery.SearchFilterParam,
                                (success, data, message) =>
                                {
                                    if (!success)
                                    {
                                        FinishLoading(message);
                                        return;
                                    }

                                    LoadMore?.Invoke(data);
                                    AssignLoadWorkOrdersResult(data);
                                },
                                Session);
                        }
                        else
                        {
                            await DataService.SearchByFilterParameter(
                                Paging, CurrentQuery.SearchFilterParam,
                                (success, data, message) =>
                                {
                                    if (!success)
                                    {
                                        FinishLoading(message);
                                        return;
                                    }

                                    LoadMore?.Invoke(data);
                                    AssignLoadWorkOrdersResult(data);
                                },
                                Session);
                        }

                        break;
                    case WOSearchType.BySearchKeyword:
                        // The keyword search takes the name of its saved query when there is one,
                        // and falls back to "Advance Search".
                        QueryName = CurrentQuery.SearchKeyword?.SavedQuery?.QueryName ?? "Advance Search";
                        
                        if (Constants.UseRefit)
                        {
                            await Services.Refit.SearchServices.SearchByKeyword(
                                refit, Paging, CurrentQuery.SearchKeyword,
                                (success, data, message) =>
                                {
                                    if (!success)
                                    {
                                        FinishLoading(message);
                                        return;
                                    }

                                    LoadMore?.Invoke(data);
                                    AssignLoadWorkOrdersResult(data);
                                },
                                Session);
                        }
                        else
                        {
                            await DataService.SearchByKeyword(
                                Paging, CurrentQuery.SearchKeyword,
                                (success, data, message) =>
                                {
                                    if (!success)
                                    {
                                        FinishLoading(message);
                                        return;
                                    }

                                    LoadMore?.Invoke(data);
                                    AssignLoadWorkOrdersResult(data);
                                },
                                Session);
                        }
                        break;
                    case WOSearchType.ByAdvanceSearch:
                        QueryName = CurrentQuery?.SearchAdvancedAction?.QueryName.Coalesce("Advance Search");

                        if (Constants.UseRefit)
                        {
                            // Resetting to the default view is handled only on the Refit path. If
                            // the user has a default query, it is deleted on the server first.
                            if (CurrentQuery.IsResetToDefaultView)
                            {
                                if (Session.UserInfo.DefaultQuery != null)
                                {
                                    await Services.Refit.SearchServices.DeleteSavedQuery(refit, Session.UserInfo.DefaultQuery.QueryID,
                                        async (success, data, message) =>
                                        {
                                            if (!success)
                                            {
                                                // Assigning an empty list adds the Empty marker and
                                                // calls FinishLoading, which clears IsBusy after the
                                                // error message.
                                                IsLoading = false;
                                                ShowMessage("Error occurred while deleting saved query.", "Error");
                                                AssignLoadWorkOrdersResult(new BindList<Model.WorkOrder>());
                                                return;
                                            }

                                            // When the server reports success in Flag, the query
                                            // is saved locally and the default is cleared both in
                                            // the stored session and in this view model.
                                            var result = JsonConvert.DeserializeObject<DeleteQueryResult>(data);
                                            if (result.Flag)
                                            {
                                                await DBService.SaveQuery(CurrentQuery, false);
                                                Session.UserInfo.DefaultQuery = null;
                                                await Session.UpdateSession(Session);
                                                UpdateSession(Session);
                                            }

                                            // ResetCommand runs whether or not Flag was set. It
                                            // clears the filters and CurrentQuery, drops IsBusy
                                            // and reloads the default listing through
                                            // LoadDataCommand.
                                            ResetCommand.Execute(true);
                                        });
                                }
                                else
                                {
                                    ResetCommand.Execute(true);
                                }
                            }
                            else
                            {
                                await Services.Refit.SearchServices.SearchAdvance(
                                    refit, Paging, CurrentQuery.SearchAdvancedAction,
                                    async (success, data, message) =>
                                    {
                                        if (!success)
                                        {
                                            FinishLoading(message);
                                            return;
                                        }

                                        // On sites that are not the test site, applying a default
                                        // advanced query looks up its server id by name and stores
                                        // it as the user's default profile before the rows are
                                        // shown.
                                        if (CurrentQuery.SearchAdvancedAction.IsDefault && !Constants.IsTestSite)
                                        {
                                            var savedQuery = await refit.GetSavedQueryByName(CurrentQuery.SearchAdvancedAction.QueryName);
                                            Session.UserInfo.DefaultQuery = new DefaultProfile
                                            {
                                                QueryName = CurrentQuery.SearchAdvancedAction.QueryName,
                                                QueryID = savedQuery["query_id"]
                                            };
                                            await Session.UpdateSession(Session);
                                            UpdateSession(Session);
                                        }

                                        LoadMore?.Invoke(data);
                                        AssignLoadWorkOrdersResult(data);
                                    },
                                    Session, true);
                            }
                        }
                        else
                        {
                            // This variant has no reset-to-default handling and passes the same
                            // trailing true as the Refit call.
                            await DataService.SearchAdvance(
                                Paging, CurrentQuery.SearchAdvancedAction,
                                (success, data, message) =>
                                {
                                    if (!success)
                                    {
                                        FinishLoading(message);
                                        return;
                                    }
                                    
                                    LoadMore?.Invoke(data);
                                    AssignLoadWorkOrdersResult(data);
                                },
                                Session, true);
                        }

                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// Assigns the load work orders result.
            /// </summary>
            /// <param name="newOrders">Orders.</param>
            void AssignLoadWorkOrdersResult(BindList<Model.WorkOrder> newOrders)
            {
                // Every page gets one trailing marker row: Empty when the first page came back
                // empty, End when fewer than Paging.Limit rows arrived, and Reload
                // otherwise. For example, with a limit of 20, a page of 12 becomes 13 rows ending in
                // End, while a full page of 20 becomes 21 rows ending in Reload.
                if (newOrders.IsEmpty && Paging.Page == 1)
                {
                    newOrders.Add(new Model.WorkOrder{ ItemType = ItemType.Empty });
                }
                else if (newOrders.Count < Paging.Limit)
                {
                    newOrders.Add(new Model.WorkOrder{ ItemType = ItemType.End });
                }
                else
                {
                    newOrders.Add(new Model.WorkOrder{ ItemType = ItemType.Reload });
                }
                
                
                // Without a list to fill there is nothing to assign, and the flags are still
                // cleared.
                if (WorkOrders == null)
                {
                    FinishLoading();
                    return;
                }

                // Page one replaces what is shown, and later pages are appended after the existing
                // rows.
                if (Paging.Page == 1)
                {
                    WorkOrders.Clear();
                }

                // The Reload marker left by the previous page is dropped so that it never ends
                // up between two pages of real rows. End and Empty markers are not
                // removed here.
                if (WorkOrders.IsNotEmpty)
                {
                    var workOrderCount = WorkOrders.Count;

                    if (workOrderCount > 0)
                    {
                        int lastWo = WorkOrders.Count - 1;

                        if (WorkOrders[lastWo].ItemType == ItemType.Reload)
                        {
                            WorkOrders.RemoveAt(lastWo);
                        }
                    }
                } 

                // A count of 1 or less on the first page means only the Empty marker is present.
                // The whole list is then replaced with a single Empty row; an empty later page
                // only appends its End marker to the rows already shown.
                if (newOrders.Count <= 1 && Paging.Page == 1)
                {
                    var empty = new BindList<Model.WorkOrder>();
                    empty.Add(new Model.WorkOrder{ ItemType = ItemType.Empty });
                        // The first-page empty case assigns a new list object through the
                        // WorkOrders setter instead of changing the current one.
                        WorkOrders = empty;
                }
                else
                {
                    // The append is posted to the main thread, so FinishLoading below can run
                    // before the new rows appear.
                    Device.BeginInvokeOnMainThread(() =>
                        WorkOrders.AddRange(new BindList<Model.WorkOrder>(newOrders), false));
                }

                // Every successful path ends here and clears IsBusy, LoadingNextWO and
                // WoRefreshing.
                FinishLoading();
            }
            
            /// <summary>
            /// Finishes the loading.
            /// </summary>
            void FinishLoading(string errorMessage = null)
            {
                // A next page that failed is asked for again on the next scroll, not skipped.
                if (errorMessage != null && LoadingNextWO && Paging.Page > 1)
                    Paging.Page--;
                // Clearing LoadingNextWO lets LoadNextWO run again, and clearing IsBusy lets
                // ReloadWO and DoSearch start. Setting WoRefreshing to false does not trigger a
                // reload.
                LoadingNextWO = false;
                WoRefreshing = false;
                IsBusy = false;
                
                // An empty or null message shows nothing, and a message containing "OFFLINE" is
                // not shown either; for example, an offline error passes silently while a server
                // error text is displayed.
                if(errorMessage.IsNotEmpty() && !errorMessage.Coalesce("").Contains("OFFLINE"))
                    ShowMessage(errorMessage);
            }

            public ICommand RegisterDevice => new Command<string>(async token =>
            {
                // The user name is read from the rwo-fcm preference store, with an empty string
                // when it is absent.
                var username = Preferences.Get("rwo-username", "", "rwo-fcm");
                var result = await DataService.RegisterDevice(
                    uid: Session.UserInfo.UserID,
                    userName: username.Coalesce(Session.UserInfo.FirstName),
                    token: token);
                
                // Only a successful Status stores the deviceRegistered flag, in the same store. A
                // failure leaves it unset, and nothing here retries.
                if (result.Status)
                {
                    Preferences.Set("deviceRegistered", true, "rwo-fcm");
                    $"Device: {token} registered.".DebugPrint("FCM");
                }
                
            });
        }
    }
}
