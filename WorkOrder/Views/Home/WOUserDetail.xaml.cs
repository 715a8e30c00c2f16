/*
 * Page code-behind that passes logout and about taps to view model commands, calling the host's
 * callback before about, and runs the load command each time it appears.
 */
using WorkOrder.ViewModel.Home;

namespace WorkOrder.Views.Home
{
	public partial class WOUserDetail : BasePage<WOUserDetailVM>
	{
		void LogoutTapped(object sender, System.EventArgs e) => VM.LogoutCommand?.Execute(null);
		void AboutTapped(object sender, System.EventArgs e)
		{
			OnMenuSelected?.Invoke();
			VM.AboutCommand?.Execute(null);
		}
		System.Action OnMenuSelected { get; }
		public WOUserDetail(System.Action onMenuSelected)
		{
			OnMenuSelected = onMenuSelected;
			InitializeComponent();
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Unlike the tap handlers, this call has no null check, so the view model must provide
			// LoadCommand.
			VM.LoadCommand.Execute(null);
		}
	}
}
