/*
 * Drives the login screen: it picks layout sizes for the screen width, points the API clients at
 * the chosen server, and runs username/password or Google sign-in. Setting Server pushes its URL
 * into DataService and RefitService, so it has to be set before LoginCommand runs. Both login
 * paths end in OnLoginSuccess, which stores the session in the local database, saves the username
 * and swaps the main page. Failures go through ReLoginMessage or ShowMessage. The password
 * visibility toggle shares the IsInit, HidePassword and CursorPosition state.
 */
using System;
using System.Windows.Input;
using Acr.UserDialogs;
using ReactiveUI.Fody.Helpers;
using jalneRo.Forms;
using WorkOrder.Model;
using WorkOrder.Services.Refit;
using WorkOrder.Views.Main;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using AppExtensions = jalneRo.AppExtensions;
using System.Linq;
using jalneRo;

namespace WorkOrder.ViewModel {
    public class WOLoginPageVM : WOViewModel {
        public WOLoginPageVM() {
            // Starts with the password masked; IsInit marks that the visibility toggle has not
            // been used yet.
            this.HidePassword = true;
            this.IsInit = true;

            // These defaults match the non-small branch of OnIsSmallScreenChanged: for a parent
            // 400 wide the header gets height 160.
            this.ButtonHeight = 25;
            this.ButtonOrientation = StackOrientation.Horizontal;
            this.HeightConst = Constraint.RelativeToParent(parent => {
                return parent.Width * 0.4;
            });

            // Small means Android with a display width of at most 480 pixels. Assigning true here
            // runs OnIsSmallScreenChanged; on other devices the value stays false, no change
            // fires, and the defaults above remain.
            this.IsSmallScreen = Device.RuntimePlatform == Device.Android && Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Width <= 480;
        }

        private bool _IsInit;
        private ServerModel _Server;
        private bool _IsSmallScreen;
        private string _UserName;
        private string _Password;
        private bool _HidePassword;

        /// <summary>
        /// Notifying ShowPasswordCommand makes bindings re-read its getter, which builds a new
        /// Command each time.
        /// </summary>
        private bool IsInit {
            get { return _IsInit; }
            set {
                if (_IsInit == value)
                    return;

                _IsInit = value;
                this.OnPropertyChanged(nameof(ShowPasswordCommand));
                this.OnPropertyChanged(nameof(IsInit));
            }
        }

        [Reactive] public int ButtonHeight { get; set; }

        [Reactive] public Constraint HeightConst { get; set; }

        [Reactive] public StackOrientation ButtonOrientation { get; set; }

        [Reactive]
        public ServerModel Server {
            get { return _Server; }
            set {
                if (Equals(_Server, value))
                    return;
                _Server = value;
                this.OnServerChanged();
                this.OnPropertyChanged(nameof(Server));
            }
        }

        [Reactive]
        public bool IsSmallScreen {
            get { return _IsSmallScreen; }
            set {
                if (_IsSmallScreen == value)
                    return;
                _IsSmallScreen = value;
                this.OnIsSmallScreenChanged();
                this.OnPropertyChanged(nameof(IsSmallScreen));
            }
        }

        /// <summary>
        /// On small screens the header shrinks to a quarter of the parent width (100 for a width of
        /// 400) and the buttons stack vertically, 50 high except on iOS; otherwise the constructor
        /// defaults are restored.
        /// </summary>
        private void OnIsSmallScreenChanged() {
            if (this.IsSmallScreen) {
                this.HeightConst = Constraint.RelativeToParent(parent => {
                    return parent.Width * 0.25;
                });
                this.ButtonOrientation = StackOrientation.Vertical;
                this.ButtonHeight = Device.RuntimePlatform == Device.iOS ? 25 : 50;
            } else {
                this.HeightConst = Constraint.RelativeToParent(parent => {
                    return parent.Width * 0.4;
                });
                this.ButtonOrientation = StackOrientation.Horizontal;
                this.ButtonHeight = 25;
            }
        }

        /// <summary>
        /// Removes a single trailing slash from the API base URL before giving it to RefitService:
        /// "base/" becomes "base", while "base" is left as is.
        /// </summary>
        private void OnServerChanged() {
            DataService.SetServer(Server);
            RefitService.BaseURL = DataService.API.BaseURL.EndsWith("/") ?
                DataService.API.BaseURL.Substring(0, DataService.API.BaseURL.Length - 1) :
                DataService.API.BaseURL;
        }

        public ICommand ForgotCommand {
            get {
                // Each read of a command property returns a new Command instance.
                return new Command(async () => {
                    await this.PageService.PushAsync(new WOForgotPassword());
                });
            }
        }

        public ICommand LoginCommand {
            get {
                return new Command(async () => {
                    // IsLoading is set before validation, so the empty-field branch has to clear
                    // it again.
                    this.IsLoading = true;

                    if (!AppExtensions.IsEmpty(this.UserName) && !AppExtensions.IsEmpty(this.Password)) {
                        // Constants.UseRefit picks between the Refit client and DataService; both
                        // receive OnLoginSuccess as the success callback.
                        if (Constants.UseRefit) {
                            await RefitService.For<IUserService>()
                                              .Login(UserName, Password, OnLoginSuccess,
                                                     errorMessage => {
                                                         this.IsLoading = false;

                                                         // Errors whose text contains "OFFLINE" only stop the
                                                         // loading state and show no dialog.
                                                         if (!errorMessage.Coalesce().Contains("OFFLINE"))
                                                             ReLoginMessage(errorMessage);
                                                     },
                                                     newToken => {
                                                         // The token callback stores the new token on
                                                         // RefitService and returns true.
                                                         RefitService.GetTokenFromLogin = newToken;
                                                         return true;
                                                     });
                        } else {
                            await DataService.Login(UserName, Password, OnLoginSuccess, ReLoginMessage);
                        }
                    } else {
                        this.IsLoading = false;

                        UserDialogs.Instance.Alert(new AlertConfig {
                            Message = "User and password cannot be empty!",
                            Title = "Warning",
                            OkText = "OK"
                        });
                    }
                });
            }
        }

        private bool _hideKeyboard;

        public bool HideKeyboard {
            get { return _hideKeyboard; }
            private set {
                if (_hideKeyboard == value) return;

                _hideKeyboard = value;
                this.OnPropertyChanged(nameof(HideKeyboard));
            }
        }

        public ICommand GoogleCommand {
            get {
                return new Command(async () => {
                    this.HideKeyboard = true;
                    // The account is signed out before SignIn is called; a null account returns at
                    // once, leaving HideKeyboard true and IsLoading unchanged.
                    WorkOrder.GoogleSignIn.SignOut(true);

                    var acc = await WorkOrder.GoogleSignIn.SignIn(true);

                    if (acc == null) return;

                    this.IsLoading = true;

                    var loginResult = await RefitService.For<IUserService>()
                                                        .GoogleAuth(acc.IdToken, acc.AccessToken,
                                                                    token => {
                                                                        RefitService.GetTokenFromLogin = token;
                                                                        return true;
                                                                    });

                    // A failed result restores the keyboard and shows its message, or a default
                    // text when the message is empty.
                    if (!loginResult.IsSuccess) {
                        this.HideKeyboard = false;
                        this.ShowMessage(AppExtensions.IsEmpty(loginResult.Message) ? "Error occured when sign in." : loginResult.Message);
                    } else {
                        this.OnLoginSuccess(loginResult.Session);
                    }

                    // OnLoginSuccess is async void, so this line runs once that method reaches its
                    // first await, possibly before the session is stored.
                    this.IsLoading = false;
                });
            }
        }

        /// <summary>
        /// Async void: callers cannot await it or catch its exceptions. It changes the main page
        /// only if the session was stored in the database; otherwise the login error is shown.
        /// </summary>
        private async void OnLoginSuccess(SessionModel user) {
            if (user != null) {
                // SetSession returns the stored record; a null result is treated as a failed
                // login.
                var sess_db = await base.DBService.SetSession(user);

                if (sess_db != null) {
                    base.SetSession(sess_db);

                    // The username is saved in the "rwo-fcm" preferences store under
                    // "rwo-username", and IsLoading is cleared before the main page changes.
                    Xamarin.Essentials.Preferences.Set("rwo-username", UserName, "rwo-fcm");
                    IsLoading = false;

                    PageService.ChangeMainPage(new WOMasterPage());
                } else {
                    this.ReLoginMessage();
                }
            } else {
                this.IsLoading = false;
                this.ReLoginMessage();
            }
        }

        /// <summary>
        /// A null or empty message falls back to a generic retry text.
        /// </summary>
        private void ReLoginMessage(string message = null) {
            this.IsLoading = false;
            this.ShowMessage(AppExtensions.IsEmpty(message) ? "Error occurred while logging in, please try again." : message);
        }

        public ICommand ResetCommand {
            get {
                return new Command(async () => {
                    // Wipes the local database, then places the server selection page before the
                    // current page.
                    await this.DBService.ClearDB();
                    await this.PageService.PushBeforeCurrent(new WOServerPage());
                });
            }
        }

        [Reactive]
        public string UserName {
            get { return _UserName; }
            set {
                if (string.Equals(this._UserName, value))
                    return;

                this._UserName = value;
                this.OnPropertyChanged(nameof(UserName));
            }
        }

        [Reactive]
        public string Password {
            get { return _Password; }
            set {
                if (string.Equals(_Password, value))
                    return;

                _Password = value;
                // Password changes re-raise ShowPasswordCommand so bindings fetch a fresh command.
                this.OnPropertyChanged(nameof(ShowPasswordCommand));
                this.OnPropertyChanged(nameof(Password));
            }
        }

        [Reactive]
        public bool HidePassword { 
            get { return _HidePassword; }
            set {
                if (_HidePassword == value)
                    return;

                _HidePassword = value;
                this.OnPropertyChanged(nameof(ShowPasswordCommand));
                this.OnPropertyChanged(nameof(HidePassword));
            }
        }

        public ICommand ShowPasswordCommand {
            get {
                return new Command(() => {
                    // The first toggle only flips HidePassword and clears IsInit, leaving the
                    // cursor alone.
                    if (this.IsInit) {
                        this.HidePassword = !HidePassword;
                        this.IsInit = false;
                        return;
                    }

                    // Later toggles move the cursor to 0 and then to the end, so an 8-character
                    // password leaves it at 8 and a null one at 0; the step through 0 makes the
                    // final value differ from the current one so a change is raised.
                    CursorPosition = 0;
                    HidePassword = !HidePassword;
                    CursorPosition = Password?.Length ?? 0;
                });
            }
        }

        [Reactive]
        public int CursorPosition { get; set; }
    }
}
