/*
 * Base view whose view model must be a WOBaseViewModel; it adds nothing to its parent.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using WorkOrder.ViewModel;
using WorkOrder.Model;

namespace WorkOrder.Views
{
	public abstract class BaseView<T> : jalneRo.Forms.BaseView<T> where T : WOBaseViewModel
	{
		protected BaseView() : base() {}
	}
}
