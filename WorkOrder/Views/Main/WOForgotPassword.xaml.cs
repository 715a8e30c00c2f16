/*
 * Forgot-password page whose navigation-bar back button is hidden and whose device back press is
 * ignored, so back navigation is blocked.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WorkOrder.Views.Main
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WOForgotPassword : BasePage<ViewModel.WOForgotPasswordVM>
    {
        public WOForgotPassword()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the default back navigation does not
            // run.
            return true;
        }
    }
}
