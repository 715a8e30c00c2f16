/*
 * Builds the root master-detail shell, with a user panel as the master and, as the detail, a
 * navigation stack rooted at the home page and styled from application resources. Size changes
 * track orientation, so the master's callback closes the flyout only in portrait, and tablets
 * split both panes in landscape.
 */
using Xamarin.Forms;

namespace WorkOrder.Views.Main
{
    public class WOMasterPage : MasterDetailPage
    {
        bool isLandscape;

        public WOMasterPage ()
        {
            Master = new WorkOrder.Views.Home.WOUserDetail (() =>
            {
                if (!IsLandscape)
                    IsPresented = false;
            });

			var nav = new jalneRo.Controls.ExtNavPage (new WorkOrder.Views.Home.WOHomePage () {IsInit = true});

			// The casts assume these keys exist in the application resources as Color values; a
			// missing key or a different type throws here.
			nav.BarBackgroundColor = (Color)Application.Current.Resources["navBackgroundColor"];
			nav.BarTextColor = (Color)Application.Current.Resources["navTitleTextColor"];
			nav.BackgroundColor = (Color)Application.Current.Resources ["backgroundColor"];

			Detail = nav;

			if (Device.Idiom == TargetIdiom.Tablet)
					MasterBehavior = MasterBehavior.SplitOnLandscape;

            if (Device.RuntimePlatform == "iOS")
                Xamarin.Forms.PlatformConfiguration.iOSSpecific.MasterDetailPage.SetApplyShadow (this, true);
        }
		bool IsLandscape {
			get { return isLandscape; }
			set
			{ 
				// OnSizeAllocated can fire many times with the same orientation, so unchanged
				// values raise no notification.
				if (isLandscape == value) return;
				isLandscape = value;
				OnPropertyChanged (nameof (IsLandscape));
			}
		}
		protected override void OnSizeAllocated (double width, double height)
		{
			base.OnSizeAllocated (width, height);
            IsLandscape = width > height;
		}
    }
}
