/*
 * The Xamarin.Forms application object also serves as its own service locator. Its service
 * properties build a new implementation object on every read, and the constructor registers those
 * same types with DependencyService. The constructor then starts clearing saved filter parameters
 * and shows a welcome page inside a styled navigation page. The start and resume handlers log, and
 * when a username is stored in the "rwo-fcm" preferences they call ClearSessionUpdated. The
 * redirect to the master page depends on RedirectToHomeAfterWakeUp, which returns false.
 */
using System;
using System.Collections.Generic;
using WorkOrder.Services;
using WorkOrder.Services.Refit;
using WorkOrder.ViewModel;
using WorkOrder.Views.Main;
using Xamarin.Essentials;
using Xamarin.Forms;
using jalneRo;
using jalneRo.Controls;
using jalneRo.Services;

[assembly: Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]

namespace WorkOrder
{
    public partial class App : Application, IWOServices, IServices, IDisposable, IAppMessaging
    {
        readonly Dictionary<string, string> _appData;

        /// <summary>
        /// When the constructor received null, each read returns a different empty dictionary, so
        /// anything added to it is not kept.
        /// </summary>
        public Dictionary<string, string> AppData =>
            _appData ?? new Dictionary<string, string>();

        #region Dependency Service

        /// <summary>
        /// Two reads of the same property give two separate objects, so they share no state.
        /// AppService instead returns MockService from jalneRo.Services.AppService.
        /// </summary>
        public IPageService PageService => new WOPageServiceImpl();

        public IDataService DataService => new DataService();

        public IDBServices DBService => new DBServices();

        public IAppServices AppService => jalneRo.Services.AppService.MockService;

        public IRefitServices RefitService => new RefitServices();

        #endregion

        public App(Dictionary<string, string> appData = null)
        {
            _appData = appData;

            // Messages passed to the callback are shown as an alert on MainPage through ok.
            GoogleSignIn.Init((msg) => { ok(msg); });

            InitializeComponent();

            WOBaseViewModel.ClearSessionUpdated();

            DependencyService.Register<WOPageServiceImpl>();
            DependencyService.Register<DataService>();
            DependencyService.Register<DBServices>();

            DependencyService.Register<RefitServices>();

            // ClearFilter is async void, so the constructor does not wait for the delete to finish
            // before building the page.
            ClearFilter();

            ExtNavPage navigationPage = new ExtNavPage(new WelcomePage());
            navigationPage.BarBackgroundColor = AppUtils.NavbarBackgroundColor;
            navigationPage.BarTextColor = AppUtils.NavbarTextColor;
            navigationPage.BackgroundColor = AppUtils.BackgroundColor;

            MainPage = navigationPage;
        }

        private bool RedirectToHomeAfterWakeUp
        {
            get
            {
                return false;
            }
        }

        protected override void OnStart()
        {
            var val = Preferences.Get("rwo-username", "", "rwo-fcm");

            DependencyService.Get<IAppServices>()?.Log("App starting....", "RWO-AppStart");
            "App starting....".DebugPrint("RWO-AppStart");

            if (val.IsNotEmpty())
            {
                WOBaseViewModel.ClearSessionUpdated();

                // APP_STATE is checked first, but the condition also needs
                // RedirectToHomeAfterWakeUp, which is false, so ChangeMainPage is not reached.
                if (Preferences.Get("APP_STATE", "BACKGROUND", "APP_LIFE") == "BACKGROUND" && RedirectToHomeAfterWakeUp)
                    Device.BeginInvokeOnMainThread(() =>
                        PageService.ChangeMainPage(new WOMasterPage()));
            }
        }

        protected override void OnSleep()
        {
            DependencyService.Get<IAppServices>()?.Log("Entering background....", "RWO-AppSleep");
            "Entering background....".DebugPrint("RWO-AppSleep");
        }

        protected override void OnResume()
        {
            var val = Preferences.Get("rwo-username", "", "rwo-fcm");

            DependencyService.Get<IAppServices>()?.Log(val.Coalesce("logged out"), "RWO-AppResume");
            val.Coalesce("logged out").DebugPrint("RWO-AppResume");
            if (val.IsNotEmpty())
            {
                WOBaseViewModel.ClearSessionUpdated();
                if (Preferences.Get("APP_STATE", "BACKGROUND", "APP_LIFE") == "BACKGROUND" && RedirectToHomeAfterWakeUp)
                    Device.BeginInvokeOnMainThread(() =>
                        PageService.ChangeMainPage(new WOMasterPage()));
            }
        }

        async void ClearFilter()
        {
            await DBService.DeleteFilterParam();

            "Filter cleared".DebugPrint(null);
        }

        /// <summary>
        /// The filter delete is started but not awaited, so it may still be running when Dispose
        /// returns.
        /// </summary>
        public void Dispose()
        {
            ClearFilter();
            "App Disposed".DebugPrint(null);
        }

        /// <summary>
        /// Shows msg with an empty title and a single OK button on the current MainPage.
        /// </summary>
        async void ok(string msg)
        {
            await MainPage.DisplayAlert("", msg, "OK");
        }
    }
}
