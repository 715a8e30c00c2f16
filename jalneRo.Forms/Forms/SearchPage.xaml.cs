/*
 * A Xamarin.Forms page that shows a searchable, selectable list whose state and commands live in
 * the SearchPageVM exposed as VM. The constructor copies its flags into VM and wires the VM
 * events. Callers then configure the page through a SetData overload or the chainable setters,
 * which register a data getter, a title, a selection handler and an optional delete handler. List
 * events such as search text, selection and delete are forwarded to VM commands. On Android with
 * context actions enabled, VM's action mode hides the back button, adds a Delete toolbar item and
 * holds back presses until VM reports ActionModeEnded.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using jalneRo.Controls;
using jalneRo.Delegates;
using jalneRo.Model;
using jalneRo.ViewModel;
using Xamarin.Forms;

namespace jalneRo.Forms
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class SearchPage : BasePage<SearchPageVM>
    {
        /// <summary>
        /// Set once in the constructor and read by the cell and action-mode handlers to decide
        /// whether per-row context actions are kept.
        /// </summary>
        private bool UseContextAction {get;}

        public SearchPage(
            bool sortByName = true,
            bool useSearchBar = true,
            bool useContextAction = false,
            bool enablePullRefresh = true,
            bool enableSorting = true)
        {
            // This must run before SearchList is touched below, because it creates the controls
            // declared in XAML.
            InitializeComponent();
            UseContextAction = useContextAction;
            // The cast expects the application resources to hold a Color under this key.
            BackgroundColor = (Color)Application.Current.Resources["backgroundColor"];
            VM.SortByName = sortByName;
            VM.UseSearchBar = useSearchBar;
            VM.UseContextAction = useContextAction;
            VM.EnablePullRefresh = enablePullRefresh;
            VM.EnableSorting = enableSorting;
            VM.OnActionModeStarted += ActionModeStarted;
            // The handler reacts only when ActionModeEnded changes to true; a change to false is
            // ignored.
            VM.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(VM.ActionModeEnded) && VM.ActionModeEnded) Device.BeginInvokeOnMainThread(OnActionModeEnded); };

            if(useSearchBar)
            {
                // Built in code only when a search bar is requested, then set as the list header
                // so it scrolls with the rows.
                var searchBar = new ExtSearchBar
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                searchBar.TextChanged += SearchTextChanged;
                SearchList.Header = searchBar;
            }
        }

        /// <summary>
        /// True only from an Android action-mode start until OnActionModeEnded resets it.
        /// </summary>
        private bool DisableBackbutton {get; set;}
        protected override bool OnBackButtonPressed()
        {
            // During action mode, a back press ends the mode instead of leaving the page.
            if(DisableBackbutton)
            {
                VM.EndActionMode.Execute(null);
            }
            
            // Returning true marks the press as handled, so the page stays; otherwise the default
            // navigation runs.
            return DisableBackbutton || base.OnBackButtonPressed();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This is set on every appearance, including a return from a pushed page, not only on
            // the first display.
            VM.IsRefreshing = true;
        }

        private void ViewCellBindingContextChanged(object sender, System.EventArgs e)
        {
            if(sender is ViewCell viewCell)
            {
                // Row context actions are removed when they are disabled, and always on Android,
                // where the Delete toolbar item added in ActionModeStarted is used instead.
                if(!UseContextAction || Device.RuntimePlatform == "Android")
                {
                    viewCell.ContextActions.Clear();
                }
            }
        }

        private void SearchTextChanged(object sender, TextChangedEventArgs e)
        {
            VM.SearchTextChangedCommand.Execute(e.NewTextValue);
        }

        private void SelectionItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var listView = sender as ListView;
            // Clearing the selection afterwards lets the same row be tapped again; the clear
            // raises this handler once more with a null item, which this check skips.
            if(listView.SelectedItem != null)
            {
                VM.SelectedItemCommand.Execute(listView.SelectedItem);
            }
            listView.SelectedItem = null;
        }

        private async void DeleteClicked(object sender, System.EventArgs e)
        {
            var res = await DisplayAlert("Warning", "Are you sure want to delete this query?", "Yes", "No");
            if(res)
            {
                // On iOS the sender is a row context action, so its BindingContext is the row's
                // item; elsewhere the sender is the toolbar item, and null is passed.
                if(Device.RuntimePlatform == "iOS")
                {
                    VM.OnDeleteCommand.Execute((sender as BindableObject).BindingContext);
                }
                else
                {
                    VM.OnDeleteCommand.Execute(null);
                }
            }
        }

        public void SetData(string title, Action<SelectionModel> callback, Func<bool, BindList<SelectionModel>> getData,
            Action<SelectionModel> onDelete = null)
        {
            // The synchronous getter is wrapped in the async form VM.SetData takes; the awaited
            // task is already complete, so getData runs at once on the calling thread.
            VM.SetData(async reload =>
            {
                await Task.FromResult("");
                return getData(reload);
            });
            VM.Title = title;
            // The handler is added with +=, so each configuring call adds another handler instead
            // of replacing an earlier one.
            VM.Callbacks += (arg) =>
            {
                callback?.Invoke(arg);
                // Back with no page is returned after the caller's action runs.
                return new KeyValuePair<SelectionItemAction, ISearchPageCallback>(SelectionItemAction.Back, null);
            };

            if (onDelete != null) VM.OnDelete += onDelete;
        }
		
		public void SetData(string title, Action<SelectionModel> callback, 
            Func<bool, Task<BindList<SelectionModel>>> getData, Action<SelectionModel> onDelete = null)
        {
            // The getter is already asynchronous, so it goes to VM unchanged.
            VM.SetData(getData);
            VM.Title = title;
            VM.Callbacks += (arg) =>
            {
                callback?.Invoke(arg);
                return new KeyValuePair<SelectionItemAction, ISearchPageCallback>(SelectionItemAction.Back, null);
            };

            if (onDelete != null) VM.OnDelete += onDelete;
        }
		
		/// <summary>
		/// T must be a Page that also implements ISearchPageCallback, so the page built from the
		/// selected item can be pushed.
		/// </summary>
		public void SetData<T>(string title, Func<SelectionModel, T> callback, Func<bool, BindList<SelectionModel>> getData,
            Action<SelectionModel> onDelete = null) where T : Page, ISearchPageCallback
        {
            VM.SetData(async reload =>
            {
                await Task.FromResult("");
                return getData(reload);
            });
            VM.Title = title;
            VM.Callbacks += (arg) =>
            {
                var page = callback(arg);
                // Push is paired with the page the callback built; callback is called without a
                // null check here, unlike the Back variants.
                return new KeyValuePair<SelectionItemAction, ISearchPageCallback>(SelectionItemAction.Push, page);
            };
            
            if (onDelete != null) VM.OnDelete += onDelete;
        }

        private void ActionModeStarted()
        {
            // Only Android with context actions enabled reacts, so on other platforms
            // DisableBackbutton never becomes true.
            if(Device.RuntimePlatform == "Android" && UseContextAction)
            {
                DisableBackbutton = true;
                Device.BeginInvokeOnMainThread(() =>
                {
                    NavigationPage.SetHasBackButton(this, false);
                });
                var deleteItem = new ToolbarItem
                {
                    Text = "Delete",
                    IsDestructive = true
                };
                deleteItem.Clicked += DeleteClicked;
                // A new Delete item is added on each start; OnActionModeEnded removes it by
                // clearing every toolbar item on the page.
                ToolbarItems.Add(deleteItem);
            }
        }

		private void OnActionModeEnded()
        {
            // Reset at once rather than on the main-thread callback, so back presses navigate
            // normally even before the toolbar is restored.
            DisableBackbutton = false;
            Device.BeginInvokeOnMainThread(() =>
            {
                NavigationPage.SetHasBackButton(this, true);
                // Clear removes all toolbar items, not only the Delete item added during action
                // mode.
                ToolbarItems.Clear();
            });
        }

        /// <summary>
        /// Set title property
        /// </summary>
        /// <param name="title">Page title</param>
        /// <returns>Page itself for chaining</returns>
        public SearchPage SetTitle(string title)
        {
            VM.Title = title;
            return this;
        }

        /// <summary>
        /// Set delete action for deleting button is enabled
        /// </summary>
        /// <param name="onDelete">On delete item callback</param>
        /// <returns>Page itself for chaining</returns>
        public SearchPage SetOnDelete(Action<SelectionModel> onDelete)
        {
            // A null handler is ignored; non-null handlers accumulate across calls.
            if (onDelete != null) VM.OnDelete += onDelete;
            return this;
        }

        /// <summary>
        /// Set selected item callback function
        /// </summary>
        /// <param name="callback">Selected item callback</param>
        /// <returns>Page itself for chaining</returns>
        public SearchPage SetCallback(Action<SelectionModel> callback) {
            // Each call adds a handler; a null callback is allowed and still yields Back.
            VM.Callbacks += (arg) =>
            {
                callback?.Invoke(arg);
                return new KeyValuePair<SelectionItemAction, ISearchPageCallback>(SelectionItemAction.Back, null);
            };
            return this;
        }

        /// <summary>
        /// Set selected item callback function that opens the returned page
        /// </summary>
        /// <param name="callback">Selected item callback</param>
        /// <typeparam name="T">Page type have to inherit `ISearchPageCallback`</typeparam>
        /// <returns>Page itself for chaining</returns>
        public SearchPage SetRedirect<T>(Func<SelectionModel, T> callback) where T : Page, ISearchPageCallback {
            // The selected item is turned into a page that is returned with Push, and the handler
            // is added next to any others already registered.
            VM.Callbacks += (arg) =>
            {
                var page = callback(arg);
                return new KeyValuePair<SelectionItemAction, ISearchPageCallback>(SelectionItemAction.Push, page);
            };
            return this;
        }

        /// <summary>
        /// Set function for getting data
        /// </summary>
        /// <param name="getData">All the data getter</param>
        /// <returns>Page itself for chaining</returns>
        public SearchPage SetData(SearchPageDelegate getData)
        {
            // Only the getter is set; the title and handlers come from the other chained setters.
            VM.SetData(getData);
            return this;
        }

        /// <summary>
        /// Set default arguments method
        /// </summary>
        /// <param name="title">The page title</param>
        /// <param name="callback">Selected item callback</param>
        /// <param name="getData">All the data getter</param>
        /// <param name="onDelete">On delete item callback</param>
        /// <returns>Page itself for chaining</returns>
        public SearchPage SetData(string title, Action<SelectionModel> callback, SearchPageDelegate getData,
            Action<SelectionModel> onDelete = null)
        {
            // This form differs from the Func overloads above only in taking the getter as a
            // SearchPageDelegate and in returning the page for chaining.
            VM.SetData(getData);
            VM.Title = title;
            VM.Callbacks += (arg) =>
            {
                callback?.Invoke(arg);
                return new KeyValuePair<SelectionItemAction, ISearchPageCallback>(SelectionItemAction.Back, null);
            };

            if (onDelete != null) VM.OnDelete += onDelete;
            return this;
        }

        /// <summary>
        /// Set default arguments method with the possibility to open new page by itself
        /// </summary>
        /// <param name="title">The page title</param>
        /// <param name="callback">Selected item callback</param>
        /// <param name="getData">All the data getter</param>
        /// <param name="onDelete">On delete item callback</param>
        /// <typeparam name="T">Page type have to inherit `ISearchPageCallback`</typeparam>
        /// <returns>Page itself for chaining</returns>
        public SearchPage SetData<T>(string title, Func<SelectionModel, T> callback, SearchPageDelegate getData,
            Action<SelectionModel> onDelete = null) where T : Page, ISearchPageCallback
        {
            // The getter and title are set in the same way as the Back form, but the result is
            // paired with Push and the built page.
            VM.SetData(getData);
            VM.Title = title;
            VM.Callbacks += (arg) =>
            {
                var page = callback(arg);
                return new KeyValuePair<SelectionItemAction, ISearchPageCallback>(SelectionItemAction.Push, page);
            };

            if (onDelete != null) VM.OnDelete += onDelete;
            return this;
        }
    }
}
