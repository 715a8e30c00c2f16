/*
 * Holds the login session as static state shared by all view models and raises a static event
 * whenever a session is set. It also resolves the app's services, refreshes form options into the
 * session, and handles logout: an optional dialog, clearing stored data, dropping the session and
 * returning to the login page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using jalneRo;
using jalneRo.Forms;
using jalneRo.Services;
using WorkOrder.Model;
using WorkOrder.Services;
using WorkOrder.Services.Refit;
using WorkOrder.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace WorkOrder.ViewModel
{
    public abstract class WOBaseViewModel : rViewModel
    {
        #region Session stuff
        /// <summary>
        /// The setter is private, so only SetSession, UpdateSession and DestroySession write this
        /// value. Every instance reads the same value.
        /// </summary>
        protected static SessionModel? Session { get; private set; }
        #endregion

        private string Beta => Constants.IsTestSite ? " - Beta" : "";
        /// <summary>
        /// For example, version name 2.1 and code 14 give "Version 2.1 (14)", with " - Beta" added
        /// only when Constants.IsTestSite is true.
        /// </summary>
        public string AppVersion => string.Format("Version {0} ({1}){2}", AppService.AppInfo.VersionName, AppService.AppInfo.VersionCode, Beta);

        #region Session Expired
        public void SetSession(SessionModel session)
        {
            Session = session ?? throw new ArgumentNullException(nameof(session), "Session cannot be null");
            "session added".DebugPrint();
            OnSessionUpdated?.Invoke();
        }

        /// <summary>
        /// The event is static, so handlers added through any instance stay subscribed until
        /// ClearSessionUpdated removes all of them at once.
        /// </summary>
        protected static event Action? OnSessionUpdated;

        public static void ClearSessionUpdated() => OnSessionUpdated = null;

        public static void UpdateSession(SessionModel session)
        {
            Session = session ?? throw new ArgumentNullException(nameof(session), "Session cannot be null");
            "session updated".DebugPrint();
            OnSessionUpdated?.Invoke();
        }

        #region Service
        protected IRefitServices RefitService { get; }

        protected IDataService DataService { get; }

        protected IDBServices DBService { get; }

        /// <summary>
        /// DependencyService is tried first for each service, with the application's IWOServices as
        /// fallback. If Application.Current is not IWOServices, all three services stay null.
        /// </summary>
        protected WOBaseViewModel()
        {
            if (Application.Current is IWOServices services)
            {
                DataService = DependencyService.Get<IDataService>() ?? services.DataService;
                DBService = DependencyService.Get<IDBServices>() ?? services.DBService;
                RefitService = DependencyService.Get<IRefitServices>() ?? services.RefitService;
            }
        }
        #endregion

        /// <summary>
        /// A new Command is built on every read. A null reply leaves the session untouched.
        /// Otherwise the options are copied in, saved through the session's own UpdateSession, and
        /// then announced through OnSessionUpdated.
        /// </summary>
        public System.Windows.Input.ICommand LoadPermissionCommand => new Command(async () =>
        {
            var r = await DataService.GetFormOptions(Session!);
            if (r is null) return;

            Session!.FormOptions = r.Opts;
            Session.ShowCompletion = r.ShowCompletion;

            await Session.UpdateSession(Session);
            UpdateSession(Session);
        });

        protected abstract void ClearCache();

        protected abstract void ClearGoogleAccount();
        #endregion

        #region Permission Checker
        public WORole Role => Session?.UserInfo?.UserType ?? WORole.WORoleRequester;

        public bool AllowCreateWO => Session?.UserInfo?.AllowCreateWO == true;
        #endregion

        #region Logout
        /// <summary>
        /// Only a string obj shows a dialog, and confirm decides whether the user can cancel. Any
        /// other obj destroys the session at once.
        /// </summary>
        protected virtual async Task Logout(object? obj = null, bool confirm = false)
        {
            var server = await DBService.GetServer();

            if (obj is string message)
            {
                if (confirm) ShowConfirm(message, async () => await DestroySession(server), null, "Logout", null, "Cancel");
                else ShowMessage(message, null, async () => await DestroySession(server));
            }
            else await DestroySession(server);
        }

        private async Task DestroySession(ServerModel? server)
        {
            var tasks = new List<Task>
            {
                DBService.RemoveSession(),
                DBService.ClearUserData(),
            };

            if (Constants.FCMEnable)
            {
                var fcm = DependencyService.Get<IFCMServices>();
                tasks.Add(DataService.UnregisterDevice(fcm!.GetToken));

                Preferences.Set(Constants.FCMPrefRegistered, false, Constants.FCMPref);
            }

            Preferences.Set(Constants.FCMPrefUsername, "", Constants.FCMPref);

            ClearGoogleAccount();

            // Session is cleared before navigation and before the storage tasks finish, so every
            // view model sees no session from here on.
            Session = null;
            if (PageService is WOPageService wop) Device.BeginInvokeOnMainThread(() => wop.PushToLoginPage(server));
            // ContinueWith runs once all tasks end, even if one faulted, and r is not inspected.
            // As a result, the filter reset and ClearCache still run when removal or unregistering
            // fails.
            await Task.WhenAll(tasks).ContinueWith(r =>
            {
                "session destroyed".DebugPrint();
                Utils.Utils.SetPreferences("FilterParamDefault", "0");
                ClearCache();
            });
        }
        #endregion
    }
}
