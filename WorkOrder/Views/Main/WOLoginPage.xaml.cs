/*
 * Login page code-behind. The constructor hands the optional server to the view model and hides
 * the navigation bar, and the login button runs the view model's login command. Each time the page
 * appears, a one-shot timer waits a platform-dependent delay, then focuses or unfocuses the user
 * name entry by the view model's HideKeyboard flag.
 */
using System;
using System.Timers;
using jalneRo;
using WorkOrder.Model;
using WorkOrder.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WorkOrder.Views.Main
{
    public partial class WOLoginPage : BasePage<WOLoginPageVM>
    {

        void HandleCompleted(object sender, EventArgs e)
        {
            DisplayAlert("Info", "image button", "ok");
        }

        /// <summary>
        /// Logins the clicked.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event Args.</param>
        void LoginClicked(object sender, EventArgs e)
        {
            "LoginClicked".DebugPrint();
            // The command takes no parameter, so null is passed.
            VM.LoginCommand.Execute(null);
        }

        /// <summary>
        /// Handle_ Scrolled
        /// </summary>
        async void Handle_Scrolled (object sender, ScrolledEventArgs e)
        {
            var scrollView = sender as ScrollView;

            $"X: {e.ScrollX}".DebugPrint();
            $"Y: {e.ScrollY}".DebugPrint();
            // At the top of the scroll, it scrolls with animation to a negative Y offset of 20.
            if (e.ScrollY == 0)
                await scrollView.ScrollToAsync(0, -20, true);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:WorkOrder.Views.Main.WOLoginPage"/> class.
        /// </summary>
        /// <param name="server">Server.</param>
        public WOLoginPage(ServerModel server = null)
        {
            this.InitializeComponent();
            // Stays null when the page is built without a server.
            VM.Server = server;
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Raises the appearing event.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // AutoReset false makes the timer fire once, after 100 or 800 ms depending on the
            // platform.
            var t = new Timer(jalneRo.Extensions.OnPlatform(100, 800))
            {
                AutoReset = false,
                Enabled = true
            };


            txtUserName.IsTabStop = true;

            // Elapsed is raised off the UI thread, so focus changes are marshalled to the main
            // thread.
            t.Elapsed += (s, e) => Device.BeginInvokeOnMainThread(() => { if (VM.HideKeyboard) txtUserName.Unfocus(); else txtUserName.Focus(); });
            t.Start();
        }

        /// <summary>
        /// Makes the same focus choice as the timer handler in OnAppearing.
        /// </summary>
        void FocusTimerElapsed(object s, System.Timers.ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => { if (VM.HideKeyboard) txtUserName.Unfocus(); else txtUserName.Focus(); });
        }
    }
}
