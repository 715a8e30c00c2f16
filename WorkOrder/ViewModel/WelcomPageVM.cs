/*
 * Runs app startup. It prepares the local database, wires token lookup, token refresh, login and
 * offline callbacks into the Refit and data services, then loads the saved server and sets the API
 * base address. After a one-shot 1.5 second timer it routes by what is stored: a saved session
 * opens the master page, a server without a session opens the login page, and no server opens the
 * server page. IsStarting is true during this run and is set back to false in each branch.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI.Fody.Helpers;
using jalneRo;
using WorkOrder.Model;
using WorkOrder.Services;
using WorkOrder.Services.Refit;
using WorkOrder.Views.Main;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace WorkOrder.ViewModel
{
    public class WelcomPageVM : WOViewModel
    {
        [Reactive] public bool IsStarting { get; set; } = false;

        /// <summary>
        /// Prints a debug line that depends on whether IsStarting is true or false.
        /// </summary>
        private void OnIsStartingChanged()
        {
            if (this.IsStarting)
            {
                "AppStarting...".DebugPrint();
            }
            else
            {
                "AppStarting finished.".DebugPrint();
            }
        }

        public ICommand LoadDataCommand => new Command(async () =>
        {
            this.IsStarting = true;
            
            // The database name depends on the platform: "rwo" on iOS and "rwo.db" elsewhere. Init
            // must come before InitTable and before the later GetServer and GetSession reads.
            this.DBService.Init(Device.RuntimePlatform == Device.iOS ? "rwo" : "rwo.db", "DATABASE_ENCRYPT_KEY_PLACEHOLDER");
            await this.DBService.InitTable();

            this.RefitService.DebugWithRefit = Constants.UseRefit;

            // The Refit service gets its token by reading the stored session on a background task.
            this.RefitService.DoGetToken += () => Task.Run(async () => await DBService.GetSession());
            // Refreshes using the given session, or the shared session when it is null. The new
            // token is stored on RefitService. A null result gives a "FAILED" result, and any
            // exception gives a failure result carrying its message.
            this.RefitService.DoRefreshToken += session => Task.Run(async () =>
            {
                var service = RefitService.For<IUserService>();
                try
                {
                    var newSession = await service.RefreshToken((session ?? WOBaseViewModel.Session), newToken =>
                        {
                            RefitService.GetTokenFromLogin = newToken;
                            return true;
                        }, RefitService);

                    if (newSession == null)
                    {
                        return new RefreshResult("FAILED");
                    }

                    // Updates the current session object and then the shared session. The result
                    // returns the session reread from the database with the success flag set.
                    await WOBaseViewModel.Session.UpdateSession(newSession);

                    WOBaseViewModel.UpdateSession(newSession);

                    return new RefreshResult(await this.DBService.GetSession(), true, null);
                }
                catch (Exception ex)
                {
                    ex.PrintStackTrace();
                    return new RefreshResult(ex.Message);
                }
            });
            this.RefitService.OnRefreshFailed += this.OnRefreshFailed;
            this.RefitService.OnNetworkOffline += this.OnNetworkOffline;
            // The data service's login goes through DoLoginRefit, and its refresh requests are
            // forwarded to RefitService.InvokeRefreshToken on a background task.
            this.DataService.LoginRefit = async (user, pass, onSuccess, onError) => await this.DoLoginRefit(user, pass, onSuccess, onError);
            this.DataService.RefreshTokenRefit += async (session) => await Task.Run(async () => await this.RefitService.InvokeRefreshToken(session));
            // A failed refresh in the data service logs out with the supplied message and false.
            this.DataService.OnRefreshTokenFailure = new Command<string>(async (o) => await Logout(o, false));
            this.DataService.OnOffline = new Command(this.OnDataServiceOffline);
            this.ClearCache();

            var server = await this.DBService.GetServer();
            this.DataService.SetServer(server);
            // Removes a single trailing slash, so "abc/" becomes "abc" while "abc" stays
            // unchanged.
            this.RefitService.BaseURL =
                this.DataService.API.BaseURL.EndsWith("/")
                    ? this.DataService
                        .API
                        .BaseURL
                        .Substring(0, this.DataService.API.BaseURL.Length - 1)
                    : this.DataService.API.BaseURL;

            // Captured by the timer callback; without a server, no session lookup is made.
            var hasServer = server != null;

            // Runs on a timer thread, so each navigation is passed to the main thread through
            // BeginInvokeOnMainThread.
            async void OnElapsed(object sender, System.Timers.ElapsedEventArgs e)
            {
                var session = hasServer ? await this.DBService.GetSession() : null;
                if (session != null)
                {
                    this.SetSession(session);
                    Device.BeginInvokeOnMainThread(this.GotoMainPage);
                    if (Constants.FCMEnable)
                    {
                        // The push-token registration callback is assigned only after a session
                        // exists.
                        DependencyService.Get<IFCMServices>().RegisterDevice = this.RegisterDevice;
                    }

                    if (this.IsStarting)
                    {
                        this.IsStarting = false;
                    }
                }
                else if (hasServer)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await this.PageService.PushBeforeCurrent(new WOLoginPage(server));
                    });
                    if (this.IsStarting)
                    {
                        this.IsStarting = false;
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(this.PushServerPage);
                    if (this.IsStarting)
                    {
                        this.IsStarting = false;
                    }
                }
            }

            // AutoReset false makes the timer fire once after 1500 ms.
            var splashTimer = new System.Timers.Timer
            {
                Interval = 1500,
                AutoReset = false
            };

            splashTimer.Elapsed += OnElapsed;
            splashTimer.Start();
        });

        /// <summary>
        /// Login refitly
        /// </summary>
        private async Task DoLoginRefit(string user, string pass, Action<SessionModel> onSuccess,
            Action<string> onError)
        {
            await Task.Run(async () =>
            {
                // A token returned during login is stored on RefitService for later requests; the
                // callback returns true.
                await RefitService.For<IUserService>().Login(user, pass, onSuccess, onError, newToken =>
                {
                    this.RefitService.GetTokenFromLogin = newToken;
                    return true;
                });
            });
        }

        private void OnNetworkOffline()
        {
            this.ShowMessage("Make sure your device is connected to the internet.", "Offline");
        }

        private async void OnRefreshFailed()
        {
            await this.Logout("Token expired. Please re-login to get new access token.", false);
        }

        private void OnDataServiceOffline()
        {
            this.ShowMessage("Make sure your device is connected to the internet.", "Offline");
        }

        private void GotoMainPage()
        {
            this.PageService.ChangeMainPage(new WOMasterPage());
        }

        private async void RegisterDevice(string token)
        {
            // Without a session there is no user ID to register, so the token is ignored.
            if (WOBaseViewModel.Session == null)
            {
                return;
            }

            var username = Preferences.Get("rwo-username", "", "rwo-fcm");
            // Falls back to the user's first name when no saved username exists.
            var regResult = await this.DataService.RegisterDevice(WOBaseViewModel.Session.UserInfo.UserID,
                username.Coalesce(WOBaseViewModel.Session.UserInfo.FirstName), token);
            // The deviceRegistered flag is written only when registration reports success; a
            // failure leaves it unchanged.
            if (regResult.Status)
            {
                Preferences.Set("deviceRegistered", true, "rwo-fcm");
            }
        }

        private async void PushServerPage()
        {
            // Opens the server setup page when no server has been saved.
            await this.PageService.PushBeforeCurrent(new WOServerPage());
        }
    }
}
