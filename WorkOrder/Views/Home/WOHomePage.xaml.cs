/*
 * Code-behind for the work-order home page: the constructor adds toolbar buttons bound by command
 * name, and OnAppearing handles push-notification setup before any pending list refresh. When FCM
 * is enabled, a pending message body is shown as a toast only while a debugger is attached, and
 * the device is registered until a stored flag says it is done. List events forward real
 * work-order rows to the view model and page in more rows as Reload placeholders scroll into view.
 */
using Acr.UserDialogs;
using System;
using System.Diagnostics;
using WorkOrder.Model;
using WorkOrder.Services;
using WorkOrder.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace WorkOrder.Views.Home
{
    public partial class WOHomePage : BasePage<WOHomePageVM>
    {
        public WOHomePage()
        {
            this.InitializeComponent();

            // The Add button exists only when creation is allowed; its binding path is resolved
            // against the page's binding context at runtime.
            if (VM.AllowCreateWO)
            {
                var addToolbarItem = new ToolbarItem { Text = "Add", IconImageSource = "add_32" };
                addToolbarItem.SetBinding(MenuItem.CommandProperty, nameof(VM.AddCommand));
                this.ToolbarItems.Add(addToolbarItem);
            }

            var searchToolbarItem = new ToolbarItem { Text = "Search", IconImageSource = "search_32" };
            searchToolbarItem.SetBinding(MenuItem.CommandProperty, nameof(VM.SearchCommand));
            this.ToolbarItems.Add(searchToolbarItem);
        }

        /// <summary>
        /// Setting IsInit to true makes the next OnAppearing request one refresh and reset the
        /// flag, so the refresh runs once per set.
        /// </summary>
        private bool init;
        public bool IsInit
        {
            get
            {
                return this.init;
            }
            set
            {
                if (this.init == value)
                {
                    return;
                }
                this.init = value;
                this.OnPropertyChanged();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Constants.FCMEnable)
            {
                var appMessaging = Xamarin.Forms.Application.Current as IAppMessaging;
                // AppData is cleared only inside this branch, so the same body is not toasted
                // again on the next appearance.
                if (appMessaging != null && Debugger.IsAttached && appMessaging.AppData.Count > 0 && appMessaging.AppData.ContainsKey("body"))
                {
                    if (UserDialogs.Instance != null)
                    {
                        UserDialogs.Instance.Toast(new ToastConfig(appMessaging.AppData["body"])
                        {
                            Position = ToastPosition.Bottom,
                            Duration = TimeSpan.FromSeconds(5),
                            MessageTextColor = Xamarin.Forms.Color.White,
                            BackgroundColor = Xamarin.Forms.Color.Black
                        });
                    }

                    appMessaging.AppData?.Clear();
                }

                // While the flag in the "rwo-fcm" preferences store is false, every appearance
                // runs RegisterDevice again with the service's GetToken.
                var isRegistered = Preferences.Get("deviceRegistered", false, "rwo-fcm");
                if (!isRegistered)
                {
                    var service = DependencyService.Get<IFCMServices>();
                    this.VM.RegisterDevice.Execute(service.GetToken);
                }
            }

            if (this.IsInit)
            {
                this.VM.WoRefreshing = true;
                this.IsInit = false;
            }
        }

        private void WoItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var lv = sender as Xamarin.Forms.ListView;
            if (lv != null)
            {
                var wo = lv.SelectedItem as WorkOrder.Model.WorkOrder;
                if (wo != null)
                {
                    if (wo.ItemType == ItemType.WO)
                    {
                        this.VM.SelectedItemCommand.Execute(wo);
                    }

                }
                // Clearing the selection lets the same row be tapped again; the ItemSelected event
                // this raises finds a null item and does nothing.
                lv.SelectedItem = null;
            }
        }

        private void WoItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Placeholder Reload rows request the next page as they scroll into view, but not during
            // a refresh, so paging never overlaps a reload.
            if ((e.Item as WorkOrder.Model.WorkOrder).ItemType == ItemType.Reload && !this.VM.WoRefreshing)
            {
                this.VM.LoadNextWO.Execute(null);
            }
        }

        private void ResetClicked(object sender, EventArgs e)
        {
            this.VM.ResetCommand.Execute(false);
        }
    }
}
