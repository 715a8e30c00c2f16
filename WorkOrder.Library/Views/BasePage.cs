/*
 * Base page for the app's screens: it applies the backgroundColor resource and registers itself as
 * its view model's current page.
 */
using Xamarin.Forms;
using WorkOrder.ViewModel;
using WorkOrder.Model;

namespace WorkOrder.Views
{
	public abstract class BasePage<T> : jalneRo.Forms.BasePage<T> where T : WOBaseViewModel
	{
		public BasePage() : base()
		{
			BackgroundColor = (Color)Application.Current.Resources["backgroundColor"];
			VM.CurrentPage = this;
		}
	}
}
