using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WorkOrder.Views.Main
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomePage : BasePage<ViewModel.WelcomPageVM>
    {
        bool loaded;

        public WelcomePage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // LoadDataCommand adds the token hooks with +=, so it runs on the first appearance only.
            if (loaded)
                return;
            loaded = true;
            VM.LoadDataCommand.Execute(null);
        }
    }
}
