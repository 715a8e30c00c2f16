// Stand-in for Rg.Plugins.Popup (not served): a pop-up page is shown as a modal page of the main page
// (PushModalAsync / PopModalAsync); it is visible while shown, and Popped is raised once it is closed.
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public PopupPage() => IsVisible = false;

        public bool HasSystemPadding { get; set; } = true;
        public bool HasKeyboardOffset { get; set; } = true;
        /// <summary>Kept for the page's look; pages appear at once here.</summary>
        public ScaleAnimation Animation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions { Center }
}

namespace Rg.Plugins.Popup.Animations
{
    public class ScaleAnimation
    {
        public Enums.MoveAnimationOptions PositionIn { get; set; }
        public Enums.MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
        public int DurationIn { get; set; }
        public int DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page) => Page = page;
        public PopupPage Page { get; }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        public event EventHandler<Events.PopupNavigationEventArgs> Popped;

        static INavigation Navigation => Application.Current.MainPage.Navigation;

        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            page.IsVisible = true;
            await Navigation.PushModalAsync(page, animate);
        }

        /// <summary>Closes the top pop-up; does nothing when the top modal page is not one.</summary>
        public async Task PopAsync(bool animate = true)
        {
            if (!(Navigation.ModalStack.LastOrDefault() is PopupPage page))
                return;
            await Navigation.PopModalAsync(animate);
            page.IsVisible = false;
            Popped?.Invoke(this, new Events.PopupNavigationEventArgs(page));
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true) =>
            Services.PopupNavigation.Instance.PushAsync(page, animate);
    }
}
