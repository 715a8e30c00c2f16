// Shared by the stand-ins in this folder (no library of its own): the page a person sees now. What the
// stand-ins ask (alerts, choices, paths, e-mails) is shown on it through Xamarin.Forms' own dialogs, which
// the device's screen shows and answers.
using System.Linq;
using Xamarin.Forms;

namespace Stubs
{
    static class Screen
    {
        /// <summary>The top modal page if any, else the main page; then the Detail of a flyout and the CurrentPage of a navigation page.</summary>
        public static Page Top
        {
            get
            {
                var page = Application.Current.MainPage;
                page = page.Navigation.ModalStack.LastOrDefault() ?? page;
                while (true)
                {
                    if (page is FlyoutPage flyout) page = flyout.Detail;
                    else if (page is NavigationPage nav && nav.CurrentPage != null) page = nav.CurrentPage;
                    else return page;
                }
            }
        }

        /// <summary>Asks for a line of text on the top page; null when the person cancels or answers nothing.</summary>
        public static async System.Threading.Tasks.Task<string> Ask(string title, string message)
        {
            var text = await Device.InvokeOnMainThreadAsync(() => Top.DisplayPromptAsync(title, message));
            return string.IsNullOrWhiteSpace(text) ? null : text.Trim();
        }
    }
}
